/*
 * Skins a native tree view known only by its window handle. Styles are cached at initialization,
 * and a posted private message then sets the tree's background, text and line colours from the
 * renderer once hooking is complete. The cached styles decide border width in OnNcCalcLayout and
 * border drawing in OnNcPaint. OnScroll toggles the scroll bar style bits and refreshes bounds,
 * and a reflected custom-draw message gets a fixed answer instead of reaching the base handler.
 */
using System;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
	internal sealed class TreeView32Extender : ScrollableControl32Extender {

		private const int SM_INITEXTENDER = 0x3908;
		private const int SM_REFLECTNMCUSTOMDRAW = 0x9400;

		public TreeView32Extender(IntPtr hWnd)
			: base(hWnd, new ScrollableControlLayout()) {
		}

		#region Win32ExtenderControl Members

		protected override void WndProc(ref Win32ExtenderControl.Message m) 
		{
			switch(m.Msg) {
				case SM_INITEXTENDER:
					SmInitExtender(ref m);
					break;

				case SM_REFLECTNMCUSTOMDRAW:
					SmReflectNmCustomDraw(ref m);
					break;

				default:
					base.WndProc (ref m);
					break;
			}
		}

		#endregion

		#region IRenderable Members

		public override object Renderer {
			get {
				return (_renderer);
			}
			set {
				_renderer = (ITreeViewRenderer)value;
				base.Renderer = value;
			}
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing) {
			if (disposing && ! IsDisposed) {
				_renderer = null;         
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Control-specific

		/// <summary>
		/// Sets the background, text and line colours from the renderer's Window, WindowText and
		/// DkShadow3D system colours. Because this runs from a posted message, the renderer must
		/// already be assigned when the message arrives.
		/// </summary>
		private void SmInitExtender(ref Win32ExtenderControl.Message m) {
			// We cannot rely on WM_INITDIALOG message for this control
			// because it has attached by the user. Therefore we need to 
			// post ourself to the specific window
			NativeMethods.SendMessageW(Handle, (uint)TVMsg.TVM_SETBKCOLOR, 0,
				((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.Window).Value);

			NativeMethods.SendMessageW(Handle, (uint)TVMsg.TVM_SETTEXTCOLOR, 0,
				((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.WindowText).Value);

			NativeMethods.SendMessageW(Handle, (uint)TVMsg.TVM_SETLINECOLOR, 0,
				((IRendererContext)_renderer).GetSystemColor(SystemColorIndex.DkShadow3D).Value);
		}

		private void SmReflectNmCustomDraw(ref Win32ExtenderControl.Message m) {
			// Answers every reflected custom-draw notification with the same fixed value and never
			// passes it to the base handler.
			m.Result = (IntPtr)0x1000000;
		}


		/// <summary>
		/// Style bits are read only here, so border width and border drawing ignore later style
		/// changes. PostMessage queues the colour setup to run after this call returns.
		/// </summary>
		protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl (handle);

			// Get the style and exstyle
			_style = NativeHelper.GetWindowLongInt(handle, GetStyleIndex);
			_exStyle = NativeHelper.GetWindowLongInt(handle, GetExtendedStyleIndex);

			UpdateBounds();

			// We need to tell ourself to init control because we are subclassed
			// mid course. At this point, commctl's TreeView is initialized.
			NativeMethods.PostMessageW(handle, (uint)SM_INITEXTENDER, 0, 0u);
		}

		/// <summary>
		/// Either edge extended style takes the renderer's BorderSize. Otherwise WS_BORDER gives 1
		/// and no border gives 0.
		/// </summary>
		protected override void OnNcCalcLayout(IScrollableControlLayout layout) {
			base.OnNcCalcLayout(layout);

			// Calculate border width
			if ((_exStyle & (ExtendedStyle.WS_EX_STATICEDGE | ExtendedStyle.WS_EX_CLIENTEDGE)) != 0) {
				layout.BorderWidth = _renderer.BorderSize;
			} else {
				if ((_style & Style.WS_BORDER) != 0) {
					layout.BorderWidth = 1;
				} else {
					layout.BorderWidth = 0;
				}
			}
		}

		/// <summary>
		/// Edge styles use the renderer's border in the Normal state whatever the control's enabled
		/// or focus state.
		/// </summary>
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region) {
			if ((_exStyle & (ExtendedStyle.WS_EX_STATICEDGE | ExtendedStyle.WS_EX_CLIENTEDGE)) != 0) {
				_renderer.DrawBorder(surface, bounds, TreeViewStates.Normal);
			} else if ((_style & Style.WS_BORDER) != 0) {
				// Notes: According to visual styles, there is no definition for WS_BOARDER
				// border style. So we must draw it manually.
				surface.DrawRectangle(bounds, GDIColor.Black);
			}
			base.OnNcPaint (surface, bounds, region);
		}

		protected override void OnScroll(IScrollBarLayout scrollBar) {
			if (! IsScrolling) {
				int style = NativeHelper.GetWindowLongInt(Handle, GetStyleIndex);
				// Unlike the user control, any PagePos below Maximum shows the bar: 80 with
				// Maximum 100 shows it, 100 with 100 hides it. Only a change toggles the style bit
				// and calls UpdateBounds.
				bool visible = (scrollBar.PagePos < scrollBar.Maximum);
				if (visible != scrollBar.Visible) {
					// Set visibility of the scroll when necessary
					scrollBar.Visible = visible;
					int scrollStyle = (scrollBar.Type == ScrollBarType.Vertical ? ScrollStyle.WS_VSCROLL : ScrollStyle.WS_HSCROLL);
					if (visible)
						style |= scrollStyle;
					else
						style &= ~scrollStyle;
					NativeHelper.SetWindowLong(Handle, GetStyleIndex, style);
					// Since we are showing/hiding scroll bar, we need to refresh its layout
					UpdateBounds();
				}
			}
		}

		private int _style;
		private int _exStyle;
		#endregion

		#region Fields

		private ITreeViewRenderer _renderer;

		#endregion
	}
}
