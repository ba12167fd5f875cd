/*
 * Repaints a standard or checked list box with the theme renderer: its border, its text and
 * background colours, and its scroll bar states. For checked list boxes, painting, print-client,
 * reflected item drawing and left-button presses run inside HookManager drawing hooks. Background and text colours are supplied
 * through the reflected control-colour message. Border width is worked out in OnNcCalcLayout and
 * drawn in OnNcPaint. OnScroll keeps scroll bar visibility in step with the window's scroll
 * styles. The first paint posts a frame update, so the non-client metrics still get computed for a
 * list box that was hidden when it was first extended.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Implements the ListBox extender control.
	/// </summary>
	internal sealed class ListBoxExtender : ScrollableControlExtender
	{
		/// <summary>
		/// Used to reflect WM_DRAWITEM to the control.
		/// </summary>
		private const int WM_REFLECTDRAWITEM = 0x2000 + 0x002B;

		/// <summary>
		/// Posted to the control to update its nonclient frame.
		/// </summary>
		private const int SM_UPDATEFRAME = 14598;

		/// <summary>
		/// Reflected WM_CTLCOLORLISTBOX message.
		/// </summary>
		private const int SM_REFLECT_CTLCOLORLISTBOX = 37172;

		/// <summary>
		/// The renderer object used by the extender control.
		/// </summary>
		private IListBoxRenderer _renderer;

		/// <summary>
		/// Custom background brush object.
		/// </summary>
		private GDIBrush _customBkgrdBrush;

		/// <summary>
		/// The ListBox control object.
		/// </summary>
		private ListBox _control;

		/// <summary>
		/// Gets a value indicating whether the extender control hosts a CheckedListBox.
		/// </summary>
		private bool _checkedListBox;

		/// <summary>
		/// A flag indicating whether to show disabled rendering.
		/// </summary>
		private bool _showDisabled;

		/// <summary>
		/// A flag indicating whether the control has been initialized on first painting.
		/// </summary>
		private bool _initialized;

		/// <summary>
		/// Initializes a new instance of the ListBoxExtender class.
		/// </summary>
		/// <param name="control">Specifies the ListBox control to extend.</param>
		public ListBoxExtender(ListBox control) : base(control, new ScrollableControlLayout())
		{
			// The checked flag is fixed here, so every later choice between plain and hooked
			// drawing uses the control's type at construction.
			_control = control;

			// checked?
			if (control is CheckedListBox)
				_checkedListBox = true;
		}

		#region WinFormsExtenderControl Members

		/// <summary>
		/// Processes the client and non-client window messages.
		/// </summary>
		/// <param name="m">Specifies the message to process.</param>
		protected override void WndProc(ref Message m)
		{
			// In the designer, mouse messages bypass all extender handling and go to the default
			// window procedure; every other message still takes the normal path below.
			if (DesignMode)
			{
				switch(m.Msg)
				{
					case NativeConstants.WM_NCMOUSEMOVE:
					case NativeConstants.WM_NCLBUTTONDOWN:
					case NativeConstants.WM_NCLBUTTONUP:
					case NativeConstants.WM_NCLBUTTONDBLCLK:
					case NativeConstants.WM_NCRBUTTONDOWN:
					case NativeConstants.WM_NCRBUTTONUP:
					case NativeConstants.WM_MOUSEMOVE:
					case NativeConstants.WM_LBUTTONUP:
						DefWndProc(ref m);
						return;

					default:
						break;
				}
			}

			switch (m.Msg)
			{
				case WM_REFLECTDRAWITEM:
					this.WmReflectDrawItem(ref m);
					break;

				case NativeConstants.WM_PAINT:
					this.WmPaint(ref m);
					break;

				case NativeConstants.WM_PRINTCLIENT:
					this.WmPrintClient(ref m);
					break;

				case NativeConstants.WM_LBUTTONDOWN:
					this.WmLButtonDown(ref m);
					break;

				case NativeConstants.WM_LBUTTONUP:
					this.WmLButtonUp(ref m);
					break;

				case SM_UPDATEFRAME:
					this.SmUpdateFrame(ref m);
					break;

				case SM_REFLECT_CTLCOLORLISTBOX:
					this.SmReflectCtlColorListBox(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Performs the window message processing with the system hooks enabled.
		/// </summary>
		/// <param name="m">Specifies the message to process.</param>
		private void WndProcHookedDrawing(ref Message m)
		{
			// HookManager.EnableSystemHooks returns a value that is passed back to
			// RestoreSystemHooks in the finally block. The hooks are therefore restored even if
			// base processing throws.
			HookApiFlags apiFlags = HookApiFlags.NONE;

			try
			{
				apiFlags = HookManager.EnableSystemHooks(HookApiFlags.ALLDRAWING, true);
				base.WndProc(ref m);
			}
			finally
			{
				HookManager.RestoreSystemHooks(apiFlags);
			}
		}

		/// <summary>
		/// Called when WM_PAINT message is received.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmPaint(ref Message m)
		{
			// Only a CheckedListBox is painted with the drawing hooks on; a plain list box gets
			// ordinary base processing.
			if (!_checkedListBox)
				base.WndProc(ref m);
			else
				this.WndProcHookedDrawing(ref m);

			// The frame update is posted once, on the first paint, and runs from the queue after
			// painting finishes.
			if (!_initialized)
			{
				NativeMethods.PostMessageW(Handle, SM_UPDATEFRAME, 0, 0);
				_initialized = true;
			}
		}

		/// <summary>
		/// Called when WM_PRINTCLIENT message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmPrintClient(ref Message m)
		{
			if (!_checkedListBox)
				base.WndProc(ref m);
			else
				this.WndProcHookedDrawing(ref m);
		}

		/// <summary>
		/// Called when WM_DRAWITEM message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmReflectDrawItem(ref Message m)
		{
			if (!_checkedListBox)
				base.WndProc(ref m);
			else
				this.WndProcHookedDrawing(ref m);
		}

		/// <summary>
		/// Called when WM_LBUTTONDOWN message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmLButtonDown(ref Message m)
		{
			if (!_checkedListBox)
				base.WndProc(ref m);
			else
				this.WndProcHookedDrawing(ref m);
		}

		/// <summary>
		/// Called when WM_LBUTTONUP message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmLButtonUp(ref Message m)
		{
			if (!_checkedListBox)
				base.WndProc(ref m);
			else
				this.WndProcHookedDrawing(ref m);
		}

		/// <summary>
		/// Called when SM_UPDATEFRAME message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void SmUpdateFrame(ref Message m)
		{
			// update the frame
			if (Layout.Bounds.IsEmpty)
				this.UpdateNCMetrics();

			// handled
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Called when SM_REFLECT_CTLCOLOR_LISTBOX message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void SmReflectCtlColorListBox(ref Message m)
		{
			// cache param and color
			IntPtr hDC = m.WParam;
			// The three-way colour choice below decides what goes into the list box's DC. The
			// brush handle placed in m.Result paints the background, and SetBkColor and
			// SetTextColor set the colours used behind and in the item text.
			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);
			IRendererContext context = (IRendererContext)_renderer;

			// Forced disabled rendering wins over everything else and always uses the renderer's
			// disabled background and the system GrayText colour, whatever colours the control
			// has.
			if (_showDisabled)
			{
				NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
				NativeMethods.SetTextColor(hDC, context.GetSystemColor(SystemColorIndex.GrayText).Value);
				m.Result = _renderer.DisabledBkgrdBrush.Handle;
				return;
			}
			else if (!_control.Enabled)
			{
				// For a control that is really disabled, only the background is chosen. The
				// default Window colour becomes the renderer's disabled colour, other system
				// colours come from the renderer context, and a custom colour such as an RGB value
				// uses the cached custom brush.
				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				else if (backColor.IsSystemColor)
				{
					NativeMethods.SetBkColor(hDC, context.GetSystemColor(backColor.ColorIndex).Value);
					m.Result = context.GetSystemBrush(backColor.ColorIndex).Handle;
				}
				else
				{
					NativeMethods.SetBkColor(hDC, backColor.Value);
					m.Result = this.GetCustomBkgrdBrush(backColor).Handle;
				}
				return;
			}

			// get the current fore color
			if (foreColor.ColorIndex == KnownColor.WindowText)
				NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
			else if (foreColor.IsSystemColor)
				NativeMethods.SetTextColor(hDC, context.GetSystemColor(foreColor.ColorIndex).Value);
			else
				NativeMethods.SetTextColor(hDC, foreColor.Value);

			// override the background color
			if (backColor.ColorIndex == KnownColor.Window)
			{
				// Background follows the same scheme. Window maps to the renderer's background,
				// another system colour such as Control comes from the context, and a custom
				// colour gets the cached brush.
				NativeMethods.SetBkColor(hDC, _renderer.BackColor.Value);
				m.Result = _renderer.BkgrdBrush.Handle;
			}
			else if (backColor.IsSystemColor)
			{
				NativeMethods.SetBkColor(hDC, context.GetSystemColor(backColor.ColorIndex).Value);
				m.Result = context.GetSystemBrush(backColor.ColorIndex).Handle;
			}
			else
			{
				NativeMethods.SetBkColor(hDC, backColor.Value);
				m.Result = this.GetCustomBkgrdBrush(backColor).Handle;
			}
		}

		#endregion

		#region WinFormsControlExtender Members

		/// <summary>
		/// Gets or sets the renderer object used by the extender control.
		/// </summary>
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				// The value must implement IListBoxRenderer or the cast throws; the typed copy is
				// kept for the drawing code and the base keeps the object.
				_renderer = (IListBoxRenderer)value;
				base.Renderer = value;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the object and optionally releases
		/// the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				// The custom brush is created and owned by this extender, so it is disposed here;
				// brushes that come from the renderer are left alone.
				if (_customBkgrdBrush != null) _customBkgrdBrush.Dispose();
				_control = null;
				_renderer = null;
				_customBkgrdBrush = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the control that is being extended.
		/// </summary>
		/// <param name="handle">Handle to the control being extended.</param>
		protected override void InitializeControl(IntPtr handle)
		{
			// default behavior
			base.InitializeControl(handle);

			// Any exception in these adjustments is swallowed, so the control stays extended even
			// if they fail.
			try
			{
				// 3D check boxes
				if (_checkedListBox && !Platform.IsAppThemed)
					(_control as CheckedListBox).ThreeDCheckBoxes = true;

				// update the metrics
				if (NativeMethods.IsWindowVisible(handle))
					this.UpdateNCMetrics();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Restores the control to its original state.
		/// </summary>
		/// <param name="handle">A handle to the control that is being restored.</param>
		protected override void RestoreControl(IntPtr handle)
		{
			// default behavior
			base.RestoreControl(handle);
			// Restoring recomputes the non-client metrics so the frame goes back to the control's
			// own border and scroll bar sizes.
			this.UpdateNCMetrics();
		}

		#endregion

		#region ScrollableControlExtender Members

		/// <summary>
		/// Called when a handler needs to be invoked in response to NC related messages.
		/// </summary>
		/// <param name="layout">A ScrollableControlLayout Structure that represents the control's nonclient area metrics.</param>
		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			// default behavior
			base.OnNcCalcLayout(layout);

			// Border width follows BorderStyle: the renderer's BorderSize for Fixed3D, 1 pixel for
			// FixedSingle and 0 for None.
			if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = _renderer.BorderSize;
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
				layout.BorderWidth = 1;
			else
				layout.BorderWidth = 0;
		}

		/// <summary>
		/// Called when the nonclient area of a window needs to be painted.
		/// </summary>
		/// <param name="surface">The GDISurface specifying the Windows surface used for painting.</param>
		/// <param name="bounds">A RectangleX structure that specifies the control's client rectangle.</param>
		/// <param name="region">A Region structure identifying the region to paint.</param>
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			// draw the border
			if (_control.BorderStyle == BorderStyle.Fixed3D)
			{
				// When the border is wider than one pixel, the whole non-client band is first
				// filled with the renderer's background brush, and the themed border is then drawn
				// over it.
				if (this.Layout.BorderWidth > 1)
					this.EraseNcBackground(surface, bounds, _renderer.BkgrdBrush);

				_renderer.DrawBorder(surface, bounds, ListBoxStates.Normal);
			}
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				surface.DrawRectangle(bounds, GDIColor.Black);
			}

			// update the scrollbars?
			if (_control.ScrollAlwaysVisible)
			{
				// With ScrollAlwaysVisible the bars stay shown even when there is nothing to
				// scroll. A bar is therefore disabled when its thumb rectangle is empty and
				// otherwise follows the control's Enabled state.
				if (this.VScrollBar.Visible)
				{
					// enable/disable the vert scroll
					RectangleX rectThumb = this.VScrollBar.Thumb;
					if (rectThumb.IsEmpty)
						this.VScrollBar.Enabled = false;
					else
						this.VScrollBar.Enabled = _control.Enabled;
				}

				if (this.HScrollBar.Visible)
				{
					// enable/disable the horz scroll
					if (this.HScrollBar.Thumb.IsEmpty)
						this.HScrollBar.Enabled = false;
					else
						this.HScrollBar.Enabled = _control.Enabled;
				}
			}

			// default behavior
			base.OnNcPaint(surface, bounds, region);
		}

		/// <summary>
		/// Called when handler needs to be invoked in response to scroll events.
		/// </summary>
		/// <param name="scrollBar">A reference to the IScrollBarLayout.</param>
		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			// Visibility is not changed while a scroll is in progress.
			if (!this.IsScrolling)
			{
				// A bar is visible when PagePos lies in the range 1 to Maximum, or when
				// ScrollAlwaysVisible is set. For example, PagePos 5 with Maximum 20 shows it, and
				// PagePos 0 hides it unless it is always visible.
				bool visible = (scrollBar.PagePos > 0 && scrollBar.PagePos <= scrollBar.Maximum ||
								_control.ScrollAlwaysVisible) ? true : false;
				if (visible != scrollBar.Visible)
				{
					scrollBar.Visible = visible;

					// setup the new window styles
					int add;
					if (scrollBar.Type == ScrollBarType.Vertical)
						add = NativeConstants.WS_VSCROLL;
					else
						add = NativeConstants.WS_HSCROLL;
					// The WS_VSCROLL or WS_HSCROLL window style is switched to match, so the
					// window's styles agree with the layout's visibility; UpdateNCMetrics then
					// resizes the non-client area for the added or removed bar.
					int style = NativeHelper.GetWindowLongInt(this.Handle, NativeConstants.GWL_STYLE);
					if (visible)
						style |= add;
					else
						style &= ~add;
					NativeHelper.SetWindowLong(this.Handle, NativeConstants.GWL_STYLE, style);

					if (_showDisabled)
						scrollBar.Enabled = false;

					// update the metrics
					this.UpdateNCMetrics();
				}
			}
		}

		#endregion

		#region Public Methods / Properties

		/// <summary>
		/// Gets a custom background brush based on the color specified.
		/// </summary>
		/// <param name="backColor">Specifies the color of the brush.</param>
		/// <returns></returns>
		public GDIBrush GetCustomBkgrdBrush(GDIColor backColor)
		{
			// One custom brush is cached. An empty colour returns null, and a colour different
			// from the cached one disposes the old brush and creates a new one. Callers must not
			// dispose the returned brush, because this extender owns it.
			if (backColor.IsEmpty)
			{
				return null;
			}
			else if (_customBkgrdBrush == null)
			{
				// create the brush
				_customBkgrdBrush = new GDIBrush(backColor);
			}
			else if (backColor != _customBkgrdBrush.Color)
			{
				_customBkgrdBrush.Dispose();
				_customBkgrdBrush = new GDIBrush(backColor);
			}
			return _customBkgrdBrush;
		}

		/// <summary>
		/// Gets or sets whether to show disabled rendering.
		/// </summary>
		internal bool ShowDisabled
		{
			get { return _showDisabled; }
			set { _showDisabled = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this control reflects mouse & keyboard 
		/// messages to child controls.
		/// </summary>
		protected override bool ReflectMouseKeys
		{
			// Mouse and keyboard messages are not reflected to child controls for list boxes.
			get { return false; }
		}

		#endregion
	}
}
