/*
 * Skins a ListView by setting its BackColor and ForeColor properties to palette colours rather
 * than painting its client area, and draws its frame with the renderer. The column header child
 * window is looked up when skinning starts and again when the list reports a child creation. Its
 * handle is announced through ChildHandleCreated and exposed as ChildHandle. Each colour change is
 * followed by a posted WM_SYSCOLORCHANGE so the native list reloads its colours.
 */
namespace TelsaNex.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using TelsaNex.Drawing;
	using TelsaNex.UI.Interop;
	using TelsaNex.VisualStyles;

	internal sealed class ListViewExtender : ScrollableControlExtender, IChildHandle, IPaletteControl
	{
		#region Events

		public event ChildHandleCreatedEventHandler ChildHandleCreated;

		#endregion

		#region Fields

		private IListViewRenderer _renderer;
		private ListView _control;
		private IntPtr _headerHWND;
		/// <summary>
		/// Original colours from construction. Mapping always starts from these, so repeated
		/// updates do not compound, and restoring puts them back.
		/// </summary>
		private Color _backColor;
		private Color _foreColor;

		#endregion

		#region Constructor

		public ListViewExtender(ListView control): base(control, new ScrollableControlLayout())
		{
			_control	= control;
			_backColor	= _control.BackColor;
			_foreColor	= _control.ForeColor;
		}

		#endregion

		#region Hooks

		protected override void WndProc(ref Message m)
		{
			if (DesignMode)
			{
				switch (m.Msg)
				{
					case NativeMethods.WM_LBUTTONDOWN:
					break;
					case NativeMethods.WM_NCMOUSEMOVE:
					case NativeMethods.WM_NCLBUTTONDOWN:
					case NativeMethods.WM_NCLBUTTONUP:
					case NativeMethods.WM_NCLBUTTONDBLCLK:
					case NativeMethods.WM_NCRBUTTONDOWN:
					case NativeMethods.WM_NCRBUTTONUP:
					case NativeMethods.WM_MOUSEMOVE:
					case NativeMethods.WM_LBUTTONUP:
					DefWndProc(ref m);
					return;
				}
			}

			switch (m.Msg)
			{
				case NativeMethods.WM_PARENTNOTIFY:   WmParentNotify(ref m);          break;
				// The reflected custom-draw notification always gets the same fixed result, and no
				// drawing is done here.
				case (int)UserMessages.SM_REFLECTNMCUSTOMDRAW: SmReflectNmCustomDraw(ref m);   break;
				default:
				base.WndProc(ref m);
				break;
			}
		}

		private void SmReflectNmCustomDraw(ref Message m)
		{
			m.Result = (IntPtr) 0x1000000;
		}

		private void WmParentNotify(ref Message m)
		{
			// Default processing runs first. A header search follows only when a child creation is
			// reported and no header is known yet.
			base.WndProc(ref m);

			// validate the event
			if (NativeHelper.LOWORD(m.WParam) == NativeMethods.WM_CREATE)
			{
				if (_headerHWND == IntPtr.Zero)
				{
					// Takes the first SysHeader32 child window, and the event fires only when one
					// is found.
					_headerHWND = NativeMethods.FindWindowExW(m.HWnd, IntPtr.Zero, "SysHeader32", IntPtr.Zero);
					if (_headerHWND != IntPtr.Zero)
						OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_headerHWND));
				}
			}
		}

		#endregion

		#region Public Properties

		public override object Renderer
		{
			get {return _renderer;}
			set
			{
				_renderer = (IListViewRenderer) value;
				base.Renderer = value;
			}
		}

		public IntPtr ChildHandle
		{
			get {return _headerHWND;}
		}

		#endregion

		#region Public Methods

		public override void Refresh()
		{
			base.Refresh();

			if (IsExtended)
			{
				UpdateControlColors();
				// Posted rather than sent, so the list handles it after the current call returns.
				NativeMethods.PostMessageW(Handle, NativeMethods.WM_SYSCOLORCHANGE, 0, 0);
			}
		}

		#endregion

		#region IPaletteControl Implementation

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		#endregion

		#region Destructor

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!IsDisposed)
				{
					ChildHandleCreated	= null;
					_control		= null;
					_renderer		= null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region ISkinWindow Implementation

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			// The header may already exist when skinning starts, so it is searched for here as
			// well as in WmParentNotify.
			_headerHWND = NativeMethods.FindWindowExW(handle, IntPtr.Zero, "SysHeader32", IntPtr.Zero);
			if (_headerHWND != IntPtr.Zero)
				OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_headerHWND));

			UpdateNCMetrics();
			UpdateControlColors();
			NativeMethods.PostMessageW(handle, NativeMethods.WM_SYSCOLORCHANGE, 0, 0);
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			UpdateNCMetrics();
			RestoreControlColors();
			NativeMethods.PostMessageW(handle, NativeMethods.WM_SYSCOLORCHANGE, 0, 0);
			Invalidate();
		}

		#endregion

		#region Private Methods

		private void UpdateControlColors()
		{
			// Does nothing before the handle exists. Window and WindowText map to the renderer's
			// own colours, other system colours map through the palette, and custom colours are
			// left as set.
			if (IsHandleCreated)
			{
				GDIColor backColor = new GDIColor(_backColor);
				if (backColor.ColorIndex == KnownColor.Window)
					_control.BackColor = _renderer.BackColor.ToColor();
				else if (backColor.IsSystemColor)
					_control.BackColor = ((IRendererContext) _renderer).GetSystemColor(backColor.ColorIndex).ToColor();

				GDIColor foreColor = new GDIColor(_foreColor);
				if (foreColor.ColorIndex == KnownColor.WindowText)
					_control.ForeColor = _renderer.TextColor.ToColor();
				else if (foreColor.IsSystemColor)
					_control.ForeColor = ((IRendererContext) _renderer).GetSystemColor(foreColor.ColorIndex).ToColor();
			}
		}

		private void RestoreControlColors()
		{
			// Before the handle exists, nothing is restored.
			if (IsHandleCreated)
			{
				_control.BackColor = _backColor;
				_control.ForeColor = _foreColor;
			}
		}

		#endregion

		#region Overridable Methods

		private void OnChildHandleCreated(object sender, ChildHandleCreatedEventArgs e)
		{
			if (ChildHandleCreated != null)
				ChildHandleCreated(sender, e);
		}

		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout (layout);

			if (_control.BorderStyle == BorderStyle.Fixed3D)
				layout.BorderWidth = _renderer.BorderSize;
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
				layout.BorderWidth = 1; // override SystemInformation.BorderSize.Width;
			else
				layout.BorderWidth = 0;
		}

		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			if (_control.BorderStyle == BorderStyle.Fixed3D)
			{
				_renderer.DrawBorder(surface, bounds, ListViewStates.Normal);
			}
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				surface.DrawRectangle(bounds, GDIColor.Black);
			}

			base.OnNcPaint(surface, bounds, region);
		}

		#endregion
	}
}
