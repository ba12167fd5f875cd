/*
 * Subclasses a Windows Forms StatusBar so a skin renderer paints it instead of the system. Paint
 * and print messages all lead to OnPaint. OnPaint draws onto an offscreen GDISurface taken from
 * the renderer, and the result is either copied to the target DC or drawn into it through Attach.
 * OnPaint draws the background first, then either the simple text or each panel from left to
 * right, then the sizing grip. Text set through the Unicode set-text message is cached in
 * _simpleText, because simple mode draws from that cache. A GDIFont is kept only while the
 * control's font differs from StatusBar.DefaultFont. Renderer must be assigned before any paint
 * arrives.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal sealed class StatusBarExtender : WinFormsExtenderControl
	{
		private const int STATUSBAR_TOP_BORDER = 1;
		private const int STATUSBAR_BOTTOM_BORDER = 1;
		private const int ICON_SPACING = 3;
		private const int ICON_WIDTH = 16;
		private const int ICON_HEIGHT = 16;

		StatusBar _control;
		IStatusBarRenderer _renderer;
		/// <summary>
		/// Null while the control uses StatusBar.DefaultFont, so DrawText then receives null.
		/// </summary>
		GDIFont _font;
		/// <summary>
		/// Holds the text shown when ShowPanels is false. It is seeded from Control.Text when the
		/// control is initialized and updated by each set-text message.
		/// </summary>
		string _simpleText;

		//==========================================================================
		public StatusBarExtender(StatusBar control)
			:base(control)
		{
			_control = control;
			_control.FontChanged += new EventHandler(control_FontChanged);
		}

		#region Message Handlers
		//==========================================================================
		protected override void WndProc(ref Message m)
		{
			// Only the paint, erase, print-client and Unicode set-text messages are intercepted;
			// every other message keeps its default handling.
			switch (m.Msg)
			{
				case 15: WmPaint(ref m); break;
				case 20: WmEraseBkgrd(ref m); break;
				case 792: WmPrintClient(ref m); break;
				case 1035: WmSbSetTextW(ref m); break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		//==========================================================================
		private void WmPaint(ref Message m)
		{
			// A nonzero WParam carries a DC to draw into, so the BeginPaint path and its update
			// region are bypassed and the whole client area is drawn.
			if (m.WParam != IntPtr.Zero)
			{
				WmPaint(m.WParam); // Vista
			}
			else
			{
				// pass paint messages to system renderer
				// otherwise we won't get blank statusbar painted
				if (CustomPaint) DefWndProc(ref m);

				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX clip = NativeHelper.ToRectangle(ps.rcPaint);

				if (clip.IsValid)
				{
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
					// The clip limits drawing to the update rectangle, and the finished frame is
					// then blitted from the surface to the window DC.
					surface.SelectClip(clip);
					OnPaint(surface, client, clip);
					surface.BitBlt(hDC);
				}
				// EndPaint runs whether or not anything was drawn, so the BeginPaint call above
				// always stays paired.
				NativeMethods.EndPaint(m.HWnd, ref ps);
			}

			m.Result = IntPtr.Zero;
		}

		//==========================================================================
		private void WmPrintClient(ref Message m)
		{
			IntPtr hDC = m.WParam;
			if (hDC != IntPtr.Zero)
			{
				RectangleX client = NativeHelper.GetClientRect(Handle);
				GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
				// Attach lets OnPaint draw straight into the caller's DC with no blit, and Detach
				// follows before the DC is handed back.
				surface.Attach(hDC);
				OnPaint(surface, client, client);
				surface.Detach(hDC);
			}

			m.Result = IntPtr.Zero;
		}

		//==========================================================================
		private void WmPaint(IntPtr hDC)
		{
			RectangleX client = NativeHelper.GetClientRect(Handle);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(client.Size);
			OnPaint(surface, client, client);
			surface.BitBlt(hDC, client);
		}

		//==========================================================================
		private void WmEraseBkgrd(ref Message m)
		{
			// Returning 1 reports the background as erased, so Windows skips its own erase;
			// OnPaint always begins by filling the background itself.
			m.Result = new IntPtr(1);
		}

		//==========================================================================
		private void WmSbSetTextW(ref Message m)
		{
			// let the control handle it first
			base.WndProc(ref m);

			// Only simple mode draws from the cache, since in panel mode the text comes from the
			// Panels collection.
			if (!_control.ShowPanels)
			{
				// LParam is read as a null-terminated UTF-16 string, after the native control has
				// already processed the message.
				_simpleText = Marshal.PtrToStringUni(m.LParam);
				Redraw();
			}
		}

		#endregion

		#region Public Interface
		//==========================================================================
		public override object Renderer
		{
			get {  return _renderer; }
			set
			{
				// The cast throws InvalidCastException for a renderer that does not implement
				// IStatusBarRenderer.
				_renderer = (IStatusBarRenderer)value;
				base.Renderer = value;
			}
		}
		#endregion

		// cleanup
		//==========================================================================
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				if (_font!=null) _font.Dispose();
				// A new delegate over the same instance and method compares equal, so this removes
				// the handler added in the constructor.
				_control.FontChanged -= new EventHandler(control_FontChanged);
				_renderer = null; _control = null;
			}
			base.Dispose(disposing);
		}

		#region Paint
		//==========================================================================
		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			// The background covers the full client area before the insets below are applied.
			_renderer.DrawBackground(surface, client, StatusBarStates.Normal);

			// Insets the area by 2 pixels on the left and by the border constants at top and
			// bottom. For example, a client of 0,0,300,22 becomes left 2, top 1, right 300, bottom
			// 21.
			client = new RectangleX(client.Left + 2, client.Top + STATUSBAR_TOP_BORDER, client.Right, client.Bottom - STATUSBAR_BOTTOM_BORDER);

			if (!_control.ShowPanels)
			{
				uint options = 0x8124; // DT_VCENTER | DT_SINGLELINE | DT_NOCLIP | DT_END_ELLIPSIS
				_renderer.DrawText(surface, _simpleText, client, _font, options);
			}
			else
			{
				// panel starts at the inset client area and is reused: each pass sets its width,
				// and the step at the end of the loop moves it right.
				RectangleX panel = client;
				StatusBar.StatusBarPanelCollection panels = _control.Panels;

				for (int i = 0; i < panels.Count; ++i)
				{
					StatusBarPanel pane = panels[i];

					// horizontal text alignment
					uint options = 0x8124; // DT_VCENTER | DT_SINGLELINE | DT_NOCLIP | DT_END_ELLIPSIS
					if (pane.Alignment == System.Windows.Forms.HorizontalAlignment.Center)
						options |= 1/*DT_CENTER*/;
					else if (pane.Alignment == System.Windows.Forms.HorizontalAlignment.Right)
						options |= 2/*DT_RIGHT*/;

					panel.Width = pane.Width;

					// Panels outside the clip, or one pixel or less in either dimension, are not
					// drawn, but they still advance the position below.
					if (panel.IntersectsWith(clip) && panel.Width > 1 && panel.Height > 1)
					{
						// paint panel
						_renderer.DrawStatusBar(surface, panel, StatusBarParts.Pane, StatusBarStates.Normal);

						// paint text
						RectangleX text = panel;
						text.Inflate(-1, -1, -3, -1);

						// calculate text pos
						if (pane.Icon != null)
						{
							// draw icon
							RectangleX iconRect = new RectangleX(
								panel.Left,
								panel.Top + (panel.Height - ICON_HEIGHT) / 2,
								new Size(ICON_WIDTH, ICON_HEIGHT));

							// Reserves ICON_WIDTH plus ICON_SPACING on the left for the icon
							// before the text is drawn.
							text.Left += iconRect.Width + ICON_SPACING;
							_renderer.DrawText(surface, panels[i].Text, text, _font, options);

							// calc text pos
							text = surface.MeasureText(panels[i].Text, text, _font, options);
							iconRect.X = text.X - iconRect.Width - ICON_SPACING;

							surface.DrawIcon(pane.Icon.Handle,
								iconRect.X, iconRect.Y,
								ICON_WIDTH, ICON_HEIGHT);
						}
						else
						{
							_renderer.DrawText(surface, panels[i].Text, text, _font, options);
						}
					}

					// Panels abut with no gap, so each panel's left edge is the previous panel's
					// right edge.
					panel.X += panel.Width;
				}
			}

			if (_control.SizingGrip)
			{
				// The gripper is drawn last over the inset area, so it lies on top of the
				// rightmost panel.
				_renderer.DrawGripper(surface, client, StatusBarGripperStyle.RightAlign);
			}
		}
		#endregion

		#region Event Handlers
		//==========================================================================
		private void control_FontChanged(object sender, EventArgs e)
		{
			// The old font is released first, so at most one GDIFont is held at a time.
			if (_font!=null) { _font.Dispose(); _font = null; }

			// No GDIFont is built for the default font, so _font stays null in that case.
			if (_control.Font != StatusBar.DefaultFont)
			{
				_font = new GDIFont(_control.Font);
			}
		}
		#endregion

		#region Window Extender
		//==========================================================================
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			// create font
			if (_font!=null) { _font.Dispose(); _font = null; }
			if (_control.Font != StatusBar.DefaultFont)
			{
				_font = new GDIFont(_control.Font);
			}

			// store text
			_simpleText = _control.Text;
			// Queues a repaint through the skinned path now that the font and text are in place.
			Invalidate();
		}

		//==========================================================================
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			// The GDIFont is dropped along with the skinned state, and InitializeControl builds it
			// again on the next attach.
			if (_font!=null) { _font.Dispose(); _font = null; }

			Invalidate();
		}
		#endregion
	}
}
