/*
 * Themes a Windows Forms panel by taking over its window messages. Background erase, client
 * printing and a private parent-background request all go through OnPaintBackground, which fills
 * an off-screen surface from the renderer and copies it to the target device context. A
 * transparent panel draws its parent, or a visible background control, beneath it instead of a
 * fill. When the renderer does not erase backgrounds itself, a system back colour is swapped for
 * the theme's equivalent and restored later. The border style and scroll styles feed the
 * non-client layout, and the border is painted by the renderer.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TelsaNex.VisualStyler.Hook;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	using WM = NativeMethods.WM;

	sealed class PanelExtender : ScrollableControlExtender, ITransparentControl, IPaletteControl
	{
		/// <summary>
		/// Private message handled by SmPaintParentBkgrd; its LParam carries a GCHandle whose
		/// target is expected to be a PaintParentBkgrdEventArgs.
		/// </summary>
		const int SM_PAINTPARENTBKGRD = 0x3900;

		Panel _control;
		Control _bkgrdControl;
		IPanelRenderer _renderer;
		/// <summary>
		/// Back colour captured at construction; RestoreControlColors puts this value back, and
		/// UpdateControlColors only themes it when it is a system colour.
		/// </summary>
		Color _backColor;

		public PanelExtender(Panel control) : base(control, new ScrollableControlLayout())
		{
			_control = control;
			_backColor = _control.BackColor;
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM.ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case WM.PRINTCLIENT:
					WmPrintClient(ref m);
					break;
				case SM_PAINTPARENTBKGRD:
					SmPaintParentBkgrd(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		void SmPaintParentBkgrd(ref Message m)
		{
			GCHandle handle = (GCHandle)m.LParam;
			PaintParentBkgrdEventArgs e = handle.Target as PaintParentBkgrdEventArgs;
			if (e != null)
				OnPaintParentBackground(e);
			// The result is 1 even when the handle's target is not the expected event args, so the
			// sender always sees the message as handled.
			m.Result = new IntPtr(1);
		}

		void WmPrintClient(ref Message m)
		{
			// Printing is taken over only when the theme paints this background and a DC was
			// supplied; here the whole client area is drawn, unlike the clipped erase path.
			if (_renderer.EraseControlBackground && EraseBackground && m.WParam != IntPtr.Zero)
			{
				WmPaint(m.WParam);
				m.Result = IntPtr.Zero;
			}
			else
				base.WndProc(ref m);
		}

		void WmPaint(IntPtr hDC)
		{
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = _renderer.GetSurface(client.Size);
			OnPaintBackground(surface, client, client);
			surface.BitBlt(hDC, client);
		}

		void WmEraseBkgrd(ref Message m)
		{
			if (_renderer.EraseControlBackground && EraseBackground && m.WParam != IntPtr.Zero)
			{
				IntPtr hDC = m.WParam;
				NativeMethods.RECT clipRect;
				// Only the region the erase needs is painted: the surface is sized to the whole
				// client so coordinates match, drawing is clipped, and only the clip box is copied
				// back.
				NativeMethods.GetClipBox(hDC, out clipRect);
				RectangleX clip = NativeHelper.ToRectangle(clipRect);
				if (clip.IsValid)
				{
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = _renderer.GetSurface(client.Size);
					surface.SelectClip(clip);
					OnPaintBackground(surface, client, clip);
					surface.BitBlt(hDC, clip);
				}
				// Nonzero tells Windows the background is erased, even when the clip box was empty
				// and nothing was drawn.
				m.Result = new IntPtr(1);
			}
			else
				base.WndProc(ref m);
		}

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IPanelRenderer)value;
				base.Renderer = value;
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			if (IsExtended)
				UpdateControlColors();
		}

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		Control ITransparentControl.BackgroundControl
		{
			get { return _bkgrdControl; }
			set { _bkgrdControl = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_control = null;
				_bkgrdControl = null;
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GDIColor backColor = new GDIColor(_control.BackColor);
			// Fill choice, in order: transparent draws what lies beneath; KnownColor.Control uses
			// the theme's background brush; other system colours map to the theme's brush for that
			// colour; any other colour is filled as it is.
			if (backColor.IsTransparent)
			{
				Control parentControl = _control.Parent;
				// The assigned background control replaces the parent only while its window exists
				// and is visible.
				if (_bkgrdControl != null && _bkgrdControl.IsHandleCreated && NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
					parentControl = _bkgrdControl;

				DrawParentBackground(surface, parentControl, client, clip);
			}
			else if (backColor.ColorIndex == KnownColor.Control)
				surface.FillRectangle(clip, _renderer.BkgrdBrush);
			else if (backColor.IsSystemColor)
				surface.FillRectangle(clip, _renderer.GetSystemBrush(backColor.ColorIndex));
			else
				surface.FillRectangle(clip, backColor);

			if (_control.BackgroundImage != null)
			{
				// Draw backgroung image
				RectangleX rect = _control.DisplayRectangle;
				// The image is laid out over DisplayRectangle, with that rectangle's location as
				// its origin.
				SystemPaint.DrawBackgroundImage(surface, _control, rect, clip, rect.Location);
			}
		}

		internal void OnPaintParentBackground(PaintParentBkgrdEventArgs e)
		{
			// When the theme does not paint this panel, the panel is asked to print its own client
			// area into the caller's surface instead.
			if (_renderer.EraseControlBackground && EraseBackground)
			{
				RectangleX client = NativeHelper.GetClientRect(Handle);
				OnPaintBackground(e.Surface, client, e.Clip);
			}
			else
				NativeMethods.SendMessageW(Handle, WM.PRINTCLIENT, e.Surface.Handle, (IntPtr)NativeMethods.PRF_CLIENT);
		}

		void UpdateControlColors()
		{
			try
			{
				// Colours are overridden only when background erasing is left to the control;
				// otherwise OnPaintBackground already paints themed colours.
				if (!_renderer.EraseControlBackground || !EraseBackground)
				{
					if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
						_control.BackColor = ((IRendererContext)_renderer).GetSystemColor(_backColor.ToKnownColor()).ToColor();
				}
			}
			catch
			{ }
		}

		void RestoreControlColors()
		{
			try
			{
				if (!_renderer.EraseControlBackground || !EraseBackground)
				{
					if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
						_control.BackColor = _backColor;
				}
			}
			catch
			{ }
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			// Themes the colours and recomputes non-client metrics once the handle is attached;
			// RestoreControl undoes both in the same order.
			UpdateControlColors();
			UpdateNCMetrics();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			RestoreControlColors();
			UpdateNCMetrics();
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);
			// Scroll bar visibility mirrors the window's current WS_VSCROLL and WS_HSCROLL style
			// bits.
			int style = NativeHelper.GetWindowLongInt(Handle, GWL.STYLE);
			layout.VScrollBar.Visible = (style & WindowStyle.WS_VSCROLL) != 0;
			layout.HScrollBar.Visible = (style & WindowStyle.WS_HSCROLL) != 0;
			// Border width uses the system metric for single or 3D borders; None leaves no
			// non-client border.
			if (_control.BorderStyle == BorderStyle.FixedSingle)
				layout.BorderWidth = SystemInformation.BorderSize.Width;
			else if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = SystemInformation.Border3DSize.Width;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle != BorderStyle.None)
				_renderer.DrawBorder(surface, bounds, _control.BorderStyle, PanelStates.Normal);
			base.OnNcPaint(surface, bounds, region);
		}
	}
}
