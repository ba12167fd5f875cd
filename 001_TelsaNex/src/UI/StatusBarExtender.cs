/*
 * Takes over painting of a Windows Forms StatusBar through its window procedure. Paint,
 * print-client and erase messages all lead into one OnPaint routine. OnPaint uses the assigned
 * renderer to draw the background, either the simple text or the panels, and the size grip onto a
 * surface, which is then copied or drawn into the target device context. Text sent by SB_SETTEXTW
 * is captured so the simple-text mode can redraw it. A GDI font follows the control's font
 * whenever that font differs from the default. The Renderer must be assigned before any paint
 * message arrives, since every paint path calls into it.
 */
namespace TelsaNex.UI {
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Drawing;
	using Interop;
	using VisualStyles;
	using Drawing;

	internal sealed class StatusBarExtender : WinFormsExtenderControl {
		private const int STATUSBAR_TOP_BORDER = 1;
		private const int STATUSBAR_BOTTOM_BORDER = 1;
		private const int ICON_SPACING = 3;
		private const int ICON_WIDTH = 16;
		private const int ICON_HEIGHT = 16;

		private StatusBar _control;
		private IStatusBarRenderer _renderer;
		private GDIFont _font;
		/// <summary>
		/// Text shown when ShowPanels is false; it is seeded from the control's Text at
		/// initialization and replaced on every SB_SETTEXTW.
		/// </summary>
		private string _simpleText;

		public StatusBarExtender(StatusBar control) : base(control) {
			_control = control;

			// register event to track font changes
			_control.FontChanged += new EventHandler(control_FontChanged);
		}

		/// <summary>
		/// Only these four messages are intercepted; everything else reaches the base procedure
		/// unchanged.
		/// </summary>
		protected override void WndProc(ref Message m) {
			switch(m.Msg) {
				case NativeConstants.WM_PAINT:
					WmPaint(ref m);
					break;
				case NativeConstants.WM_ERASEBKGND:
					WmEraseBkgrd(ref m);
					break;
				case NativeConstants.WM_PRINTCLIENT:
					WmPrintClient(ref m);
					break;
				case NativeConstants.SB_SETTEXTW:
					WmSbSetTextW(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// A nonzero wParam is taken as a device context to paint into; otherwise the update region
		/// from BeginPaint is painted off-screen and copied to the screen DC in one step.
		/// </summary>
		private void WmPaint(ref Message m) {
			// paint background/foreground
			if(m.WParam != IntPtr.Zero)
				WmPaint(m.WParam);
			else {
				// Let the default procedure paint first if we are handling custom painting.
				if(CustomPaint) {
					DefWndProc(ref m);
				}
				// When wParam is NULL, the application must call the BeginPaint or GetDC function
				// to retrieve the HDC.
				NativeMethods.PAINTSTRUCT ps;
				IntPtr dc = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX dirty = ps.rcPaint.ToRectangle();
				// An empty update region skips painting, but EndPaint still runs so it stays
				// paired with BeginPaint.
				if(dirty.IsValid) {
					// This path sizes the surface from NativeHelper.GetClientRect, like the
					// wParam and WM_PRINTCLIENT paths.
					RectangleX rect = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = _renderer.GetSurface(rect.Size);

					// select clip rectangle
					surface.SelectClip(dirty);

					// paint ourselves
					OnPaint(surface, rect, dirty);

					// paint results to the actual surface
					surface.BitBlt(dc);
				}
				// Notify Windows that application has finished painting
				NativeMethods.EndPaint(m.HWnd, ref ps);
			}

			// Message is processed
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// WM_PRINTCLIENT passes the DC in wParam; the surface is attached to it, so OnPaint draws
		/// directly into the caller's DC, and a zero wParam paints nothing.
		/// </summary>
		private void WmPrintClient(ref Message m) {
			if(m.WParam != IntPtr.Zero) {
				// determine paint area
				RectangleX client = NativeHelper.GetClientRect(base.Handle);

				// go after off-screen area
				GDISurface surface = _renderer.GetSurface(client.Size);
				surface.Attach(m.WParam);

				// paint!
				OnPaint(surface, client, client);

				// detach
				surface.Detach(m.WParam);
			}
			// Message is processed
			m.Result = IntPtr.Zero;
		}

		private void WmPaint(IntPtr hDC) {
			// determine paint area
			RectangleX client = NativeHelper.GetClientRect(base.Handle);

			// go after off-screen area
			GDISurface surface = _renderer.GetSurface(client.Size);

			// paint!
			OnPaint(surface, client, client);

			// paint results into DC
			surface.BitBlt(hDC, client);
		}

		/// <summary>
		/// A nonzero result tells Windows the background is already erased, so it is not filled
		/// before WM_PAINT.
		/// </summary>
		private void WmEraseBkgrd(ref Message m) {
			// We cover the background in WmPaint()
			// Message is processed
			m.Result = new IntPtr(1);
		}

		private void WmSbSetTextW(ref Message m) {
			// let the control process the text
			base.WndProc(ref m);

			// With panels shown, OnPaint draws panel text instead, so only simple mode stores the
			// string that lParam points to.
			if(!_control.ShowPanels) {
				// draw simple text ourselves
				_simpleText = Marshal.PtrToStringUni(m.LParam);
				Redraw();
			}
		}

		public override object Renderer {
			get { return _renderer; }
			set {
				// The cast throws if the value is not an IStatusBarRenderer; keeping a typed copy
				// avoids a cast on every paint.
				_renderer = (IStatusBarRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing && !IsDisposed) {
				if(_font != null)
					_font.Dispose();

				// A new delegate with the same target and method removes the handler added in the
				// constructor.
				_control.FontChanged -= new EventHandler(control_FontChanged);

				_renderer = null;
				_control = null;
			}

			base.Dispose(disposing);
		}

		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip) {
			_renderer.DrawBackground(surface, client, StatusBarStates.Normal);
			// The background above already covered the full client area; text, panels and grip use
			// this rectangle, shifted 2 pixels on the left and one border pixel at top and bottom.
			client = new RectangleX(client.Left + 2, client.Top + STATUSBAR_TOP_BORDER, client.Right, client.Bottom - STATUSBAR_BOTTOM_BORDER);

			if(!_control.ShowPanels) {
				uint format = DrawTextFlags.DT_SINGLELINE | DrawTextFlags.DT_VCENTER | DrawTextFlags.DT_NOCLIP | DrawTextFlags.DT_END_ELLIPSIS;
				_renderer.DrawText(surface, _simpleText, client, _font, format);
			}
			else {
				// X advances by each panel's Width whether or not the panel was drawn, so later
				// panels keep their positions.
				RectangleX paint = client;

				for(int i = 0; i < _control.Panels.Count; i++) {
					StatusBarPanel panel = _control.Panels[i];
					uint format = DrawTextFlags.DT_SINGLELINE | DrawTextFlags.DT_VCENTER | DrawTextFlags.DT_NOCLIP | DrawTextFlags.DT_END_ELLIPSIS;

					if(panel.Alignment == HorizontalAlignment.Center)
						format |= DrawTextFlags.DT_CENTER;
					else if(panel.Alignment == HorizontalAlignment.Right)
						format |= DrawTextFlags.DT_RIGHT;
					else
						format |= DrawTextFlags.DT_LEFT;

					paint.Width = panel.Width;

					// Panels outside the clip, or 1 pixel or less wide or high, are skipped; a
					// panel of width 1 draws nothing but still moves X by 1.
					if(paint.IntersectsWith(clip) && paint.Width > 1 && paint.Height > 1) {
						_renderer.DrawStatusBar(surface, paint, StatusBarParts.Pane, StatusBarStates.Normal);

						RectangleX content = paint;
						content.Inflate(-1, -1, -ICON_SPACING, -1);

						if(panel.Icon != null) {
							// The icon is centered vertically: with a pane height of 20, its top
							// is paint.Top + (20 - 16) / 2, that is paint.Top + 2.
							RectangleX icon = new RectangleX(paint.Left, paint.Top + (paint.Height - ICON_HEIGHT) / 2, new Size(ICON_WIDTH, ICON_HEIGHT));
							content.Left += icon.Width + ICON_SPACING;
							_renderer.DrawText(surface, _control.Panels[i].Text, content, _font, format);
							// The text is drawn first with room reserved for the icon, then the
							// icon is placed ICON_SPACING pixels before the measured text
							// rectangle, so it follows centered or right-aligned text.
							content = surface.MeasureText(_control.Panels[i].Text, content, _font, format);
							icon.X = content.X - icon.Width - ICON_SPACING;
							surface.DrawIcon(panel.Icon.Handle, icon.X, icon.Y, ICON_WIDTH, ICON_HEIGHT);
						}
						else {
							_renderer.DrawText(surface, _control.Panels[i].Text, content, _font, format);
						}
					}

					paint.X += paint.Width;
				}
			}

			if(_control.SizingGrip) {
				_renderer.DrawGripper(surface, client, StatusBarGripperStyle.RightAlign);
			}
		}

		/// <summary>
		/// The old GDI font is released first; a new one is made only for a non-default font,
		/// otherwise DrawText receives a null _font.
		/// </summary>
		private void control_FontChanged(object sender, EventArgs e) {
			if(_font != null) {
				_font.Dispose();
				_font = null;
			}

			if(_control.Font != Control.DefaultFont) {
				_font = new GDIFont(_control.Font);
			}
		}

		/// <summary>
		/// Builds the font the same way as control_FontChanged, takes the current text, and
		/// invalidates so the themed paint replaces the native one.
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);

			if(_font != null) {
				_font.Dispose();
				_font = null;
			}

			if(_control.Font != Control.DefaultFont) {
				_font = new GDIFont(_control.Font);
			}

			// save simple text
			_simpleText = _control.Text;

			Invalidate();
		}

		/// <summary>
		/// Releases the GDI font when the handle is given back and invalidates so the control
		/// repaints.
		/// </summary>
		protected override void RestoreControl(IntPtr handle) {
			base.RestoreControl(handle);

			if(_font != null) {
				_font.Dispose();
				_font = null;
			}

			Invalidate();
		}
	}
}
