/*
 * Paints a WinForms PictureBox through a renderer instead of its own painting, covering
 * background, background image, padding, image and border. WM_PAINT, WM_PRINTCLIENT and a WM_PAINT
 * that carries a DC all end up in OnPaint, drawing into an off-screen surface that is then copied
 * to the target DC. OnPaint copies the parent's background for transparent or Control-coloured
 * backgrounds, or the background of a control set through ITransparentControl. It fills other
 * colours directly, then draws the image at a place chosen from SizeMode. Border width for
 * non-client layout comes from system metrics, and OnNcPaint draws the border with the renderer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class PictureBoxExtender : ScrollableControlExtender, ITransparentControl
	{
		// Fields
		private PictureBox _control;
		/// <summary>
		/// When set and visible, this control replaces the parent as the source of the copied
		/// background.
		/// </summary>
		private Control _bkgrdControl;
		private IPictureBoxRenderer _renderer;


		// Constructor
		public PictureBoxExtender(PictureBox control) : base(control, new ScrollableControlLayout())
		{
			_control = control;
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_PAINT:
					WmPaint(ref m);
					break;
				case NativeMethods.WM_MOVE:
					WmMove(ref m);
					break;
				case NativeMethods.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case NativeMethods.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		
		// Wndproc messages
		private void WmPaint(ref Message m)
		{
			// A nonzero wParam is a DC supplied by the sender, so the whole client is painted into
			// it and BeginPaint is not used.
			if (m.WParam != IntPtr.Zero)
			{
				WmPaint(m.WParam);
				m.Result = IntPtr.Zero;
				return;
			}

			if (this.CustomPaint)
				this.DefWndProc(ref m);

			NativeMethods.PAINTSTRUCT ps;
			IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
			RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);
			if (clip.IsValid)
			{
				RectangleX client = NativeHelper.GetClientRect(m.HWnd);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
				surface.SelectClip(clip);
				this.OnPaint(surface, client, clip);
				surface.BitBlt(hDC, clip);
			}
			NativeMethods.EndPaint(m.HWnd, ref ps);

			// Overlays are invalidated after EndPaint for the area just painted, so they are drawn
			// again on top of it.
			if (this.DesignOverlay != null)
				this.DesignOverlay.InvalidateOverlays(clip);

			m.Result = IntPtr.Zero;
		}

		private void WmPrintClient(ref Message m)
		{
			// Only the client area is painted, and only when a DC is given.
			IntPtr hDC = m.WParam;
			if (hDC != IntPtr.Zero)
				WmPaint(hDC);
			m.Result = IntPtr.Zero;
		}

		private void WmPaint(IntPtr hDC)
		{
			RectangleX client = NativeHelper.GetClientRect(this.Handle);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
			// The clip equals the whole client, so nothing is skipped.
			this.OnPaint(surface, client, client);
			surface.BitBlt(hDC, client);
		}

		private void WmEraseBkgrd(ref Message m)
		{
			m.Result = new IntPtr(1);
		}

		private void WmNcPaint(ref Message m)
		{
			if (_control.BorderStyle != BorderStyle.None)
			{
				IntPtr hDC = NativeMethods.GetDCEx(
					m.HWnd, IntPtr.Zero,
					NativeMethods.DCX_WINDOW | NativeMethods.DCX_CACHE);

				RectangleX windowRect = NativeHelper.GetWindowRect(m.HWnd);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(windowRect.Size);
				surface.Attach(hDC);
				_renderer.DrawBorder(surface, windowRect, _control.BorderStyle, PictureBoxStates.Normal);
				surface.Detach(hDC);

				NativeMethods.ReleaseDC(m.HWnd, hDC);

				m.Result = IntPtr.Zero;
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		private void WmMove(ref Message m)
		{
			base.WndProc(ref m);
			if (_control.BorderStyle == BorderStyle.None)
				this.Invalidate();
		}



		private RectangleX CalculateImageRectangle(RectangleX bounds)
		{
			switch (_control.SizeMode)
			{
				case PictureBoxSizeMode.Normal:
				case PictureBoxSizeMode.AutoSize:
					// Normal and AutoSize keep the bounds' top-left corner and use the image's own
					// size.
					bounds.Size = _control.Image.Size;
					return bounds;
				case PictureBoxSizeMode.StretchImage:
					return bounds;
				case PictureBoxSizeMode.CenterImage:
					// Centering example: bounds 100x80 with a 40x20 image gives X += 30 and Y +=
					// 30.
					bounds.X += (bounds.Width - _control.Image.Width) / 2;
					bounds.Y += (bounds.Height - _control.Image.Height) / 2;
					bounds.Size = _control.Image.Size;
					return bounds;
				case PictureBoxSizeMode.Zoom:
					// Zoom keeps the aspect ratio using the smaller scale and centers within the
					// control's client rectangle, replacing the bounds' origin; a 200x100 client
					// with a 400x100 image gives scale 0.5, a 200x50 image, X 0 and Y 25.
					Size size = _control.Image.Size;
					float scalex = (float)_control.ClientRectangle.Width / (float)size.Width;
					float scaley = (float)_control.ClientRectangle.Height / (float)size.Height;
					float scale = Math.Min(scalex, scaley);
					bounds.Width = (int)(size.Width * scale);
					bounds.Height = (int)(size.Height * scale);
					bounds.X = (_control.ClientRectangle.Width - bounds.Width) / 2;
					bounds.Y = (_control.ClientRectangle.Height - bounds.Height) / 2;
					return bounds;
			}
			// Any other SizeMode value returns the bounds unchanged.
			return bounds;
		}
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			this.UpdateNCMetrics();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			this.UpdateNCMetrics();
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);
			if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				layout.BorderWidth = SystemInformation.BorderSize.Width;
			}
			else if (_control.BorderStyle == BorderStyle.Fixed3D)
			{
				layout.BorderWidth = SystemInformation.Border3DSize.Width;
			}
			else
			{
				layout.BorderWidth = 0;
			}
		}

		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GDIColor bkColor = new GDIColor(_control.BackColor);
			// Transparent and Control-coloured backgrounds both copy the background behind the
			// picture box instead of filling a colour.
			if (bkColor.IsTransparent ||
				bkColor.ColorIndex == KnownColor.Control)
			{
				Control parent = _control.Parent;
				// The background control is used only when its handle exists and its window is
				// visible; otherwise the parent is used.
				if (_bkgrdControl != null &&
					_bkgrdControl.IsHandleCreated &&
					NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
				{
					parent = _bkgrdControl;
				}
				DrawParentBackground(surface, parent, client, clip);
			}
			else if (bkColor.IsSystemColor)
			{
				surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(bkColor.ColorIndex));
			}
			else
			{
				surface.FillRectangle(clip, bkColor);
			}

			if (_control.BackgroundImage != null)
			{
				SystemPaint.DrawBackgroundImage(surface, _control, client, clip, PointX.Empty);
			}

			Padding padding = _control.Padding;
			// Padding.All is -1 when the sides differ, so a positive value deflates evenly and a
			// negative one deflates each side separately.
			if (padding.All != 0)
			{
				if (padding.All > 0)
				{
					client.Deflate(padding.All);
				}
				else
				{
					client.Deflate(padding.Left, padding.Top, padding.Right, padding.Bottom);
				}
			}

			if (_control.Image != null)
			{
				// The image is drawn with GDI+ through a Graphics created on the surface, disposed
				// right after the draw.
				using (Graphics graphics = surface.CreateGraphics(true))
				{
					RectangleX imageRectangle = CalculateImageRectangle(client);
					graphics.DrawImage(_control.Image, (Rectangle)imageRectangle);
				}
			}
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle != BorderStyle.None)
				_renderer.DrawBorder(surface, bounds, _control.BorderStyle, PictureBoxStates.Normal);
			base.OnNcPaint(surface, bounds, region);
		}

		
		// Properties
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IPictureBoxRenderer)value;
				base.Renderer = value;
			}
		}
		Control ITransparentControl.BackgroundControl
		{
			get { return _bkgrdControl; }
			set { _bkgrdControl = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.IsDisposed)
			{
				_control = null;
				_renderer = null;
				_bkgrdControl = null;
			}
			base.Dispose(disposing);
		}
	}
}
