/*
 * Hooks a Windows Forms control by replacing its WindowTarget with this object, so every window
 * message passes through WndProc before being forwarded to the previous target. Extend switches
 * the hook on or off, and OnHandleChange records each new handle and calls InitializeControl while
 * extended, so derived classes can apply and later undo their styling. Custom-draw notifications
 * and control-colour messages are passed on to the child window that sent them, but only when that
 * child answers SM_QUERYCUSTOMPAINT with the SM_CUSTOM_EXTENDER marker. A State32 bit set holds
 * the extended, subclassed, design-mode and painting options, and helper methods invalidate,
 * redraw, track the mouse or paint the parent's background for transparent children.
 */
using System;
using System.Runtime.InteropServices;

using System.Drawing.Design;
using System.Windows.Forms;
using Microsoft.Win32;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal abstract class WinFormsExtenderControl : IExtenderControl, IDisposable, IWindowTarget
	{
		#region BaseExtenderControl States

		/// <summary>
		/// Each flag is a distinct bit, so several can be held in _states at once.
		/// </summary>
		private const int stateNone				 = 0x0000;
		private const int stateExtended			 = 0x0001;
		private const int stateDestroying		 = 0x0002;
		private const int stateSubclassed		 = 0x0004;
		private const int stateDesignMode		 = 0x0008;
		private const int stateEraseBkgrd		 = 0x0010;

		private const int stateCustomPaint		 = 0x0020;
		private const int stateOverrideVS		 = 0x0040;

		#endregion //BaseExtenderControl States

		#region Messages

		private const int NM_CUSTOMDRAW				 = -12;
		private const int OCM_BASE					 = 0x9000;
		private const int SM_QUERYCUSTOMPAINT		 = 0x3904;
		/// <summary>
		/// Sent to a marked child to let it handle a custom-draw notification itself.
		/// </summary>
		private const int SM_CUSTOMCOMMAND			 = 0x9400;
		/// <summary>
		/// Returned by SmQueryExtender and compared in WmNotify; a window that answers with this
		/// value is treated as hooked by an extender.
		/// </summary>
		private const int SM_CUSTOM_EXTENDER		 = 848007449;
		/// <summary>
		/// A child returns this from SM_CUSTOMCOMMAND when the default handling should still run
		/// after it.
		/// </summary>
		private const int SMC_COMMAND_CONTINUE		 = 0x1000000;
		private const int WM_PAINTPARENTBKGRD		 = 0x3900;

		#endregion //Messages

		#region Events

		public event EventHandler HandleDestroyed;

		#endregion //Events

		#region Fields

		private Control						_control;
		/// <summary>
		/// Captured in SubclassControl; unhandled messages are forwarded to it, and it is put back
		/// when the hook is removed.
		/// </summary>
		private IWindowTarget				_prevWindowTarget;
		private DesignerOverlay			_designOverlay;

		/// <summary>
		/// Cached window handle, zero until a handle is seen; while it is zero the drawing helpers
		/// do nothing.
		/// </summary>
		private IntPtr						_handle;

		private object						_renderer;
		private State32						_states;

		private bool						_disposed;
		#endregion

		#region Constructors

		public WinFormsExtenderControl(Control control)
		{
			_control						 = control;
			_states						 = new State32(stateNone);

			// Design mode is taken from whether the control is sited at construction time.
			_states[stateDesignMode]  = (control.Site != null);
			_states[stateEraseBkgrd]  = true;
			_states[stateOverrideVS]  = true;
		}

		/// <summary>
		/// Dispose(false) releases nothing, because all cleanup runs only when disposing is true.
		/// </summary>
		~WinFormsExtenderControl()
		{
			Dispose(false);
		}

		#endregion //Constructors

		#region IWindowTarget Members

		/// <summary>
		/// Handled messages still reach the previous target through DefWndProc inside their
		/// handlers, except SM_QUERYCUSTOMPAINT, which is answered here and never forwarded.
		/// </summary>
		protected virtual void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
			//Control Messages
			case WinMessages.WM_NOTIFY:
				WmNotify(ref m);
				break;
			case WinMessages.WM_CTLCOLOREDIT:
			case WinMessages.WM_CTLCOLORLISTBOX:
			case WinMessages.WM_CTLCOLORSTATIC:
				WmCtlColor(ref m);
				break;
			//TelsaNex Messages
			case SM_QUERYCUSTOMPAINT:
				SmQueryExtender(ref m);
				break;
			default:
				if(_prevWindowTarget != null)
					_prevWindowTarget.OnMessage(ref m);
				break;
			}
		}

		private void WmCtlColor(ref Message m)
		{
			// Default processing runs first so m.Result holds the control's own brush. If the child
			// named in LParam answers the query with the marker, it then gets the message at
			// m.Msg + OCM_BASE (for example 0x0138 becomes 0x9138), and a zero reply keeps the
			// default brush.
			DefWndProc(ref m);
			if(	(m.LParam != IntPtr.Zero) && 
				(NativeMethods.SendMessageW(m.LParam, (uint)SM_QUERYCUSTOMPAINT, 0,0) == SM_CUSTOM_EXTENDER) )
			{
				IntPtr brush = NativeMethods.SendMessageW(m.LParam, (uint)(m.Msg + OCM_BASE), m.WParam, m.LParam);
				if(brush != IntPtr.Zero)
					m.Result = brush;
			}
		}

		private void WmNotify(ref Message m)
		{
			NativeMethods.NMHDR nmhdr = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
			// Only custom-draw notifications from a non-null window that answers the query with
			// the marker are handed to that window; all others go straight to default handling.
			if(	(nmhdr.code == NM_CUSTOMDRAW) && 
				(nmhdr.hwndFrom != IntPtr.Zero) && 
				(NativeMethods.SendMessageW(nmhdr.hwndFrom, (uint)SM_QUERYCUSTOMPAINT, 0,0) == SM_CUSTOM_EXTENDER) )
			{
				m.Result = NativeMethods.SendMessageW(nmhdr.hwndFrom, (uint)SM_CUSTOMCOMMAND, m.WParam, m.LParam);
				// The child's result stands and default handling is skipped, unless the child
				// returned SMC_COMMAND_CONTINUE, in which case DefWndProc runs and may overwrite
				// m.Result.
				if(NativeHelper.TOINT32(m.Result) != SMC_COMMAND_CONTINUE)
					return;
			}

			DefWndProc(ref m);
		}

		private void SmQueryExtender(ref Message m)
		{
			m.Result = new IntPtr(SM_CUSTOM_EXTENDER);
		}

		protected void DefWndProc(ref Message m)
		{
			if(this._prevWindowTarget != null)
				_prevWindowTarget.OnMessage (ref m);
		}

		#endregion //IWindowTarget Members

		#region IExtenderControl Members

		/// <summary>
		/// Does nothing when the state is unchanged. Enabling subclasses first and initialises at
		/// once only if the handle exists; otherwise initialisation waits for OnHandleChange.
		/// Disabling restores the control using the cached handle.
		/// </summary>
		public void Extend(bool extended)
		{
			if(_states[stateExtended] != extended)
			{
				_states[stateExtended] = extended;
				if(_states[stateExtended])
				{
					SubclassControl(_control);
					if(_control.IsHandleCreated)
					{
						_handle = _control.Handle;
						InitializeControl(_handle);
					}
				}
				else
				{
					UnSubclassControl(_control);
					if(_control.IsHandleCreated)
						RestoreControl(_handle);
				}
			}
		}

		public bool IsExtended
		{
			get{return _states[stateExtended];}
		}

		public bool DesignMode
		{
			get{return _states[stateDesignMode];}
			set{_states[stateDesignMode] = value;}
		}

		public bool IsDisposed
		{
			get{return _disposed;}
		}

		#endregion //IExtenderControl Members

		#region Public Members

		public virtual void Refresh()
		{
			Invalidate();
		}

		#endregion //Public Members

		#region Properties Members

		public Control Control
		{
			get{return _control;}
		}

		/// <summary>
		/// Only sets the flag read through IsDestroying.
		/// </summary>
		public virtual void Destroy()
		{
			_states[stateDestroying] = true;
		}

		public virtual object Renderer
		{
			get{return _renderer;}
			set
			{
				if(value == null)
					throw new ArgumentNullException("Renderer", "WinFormsExtenderControl");
				_renderer = value;
			}
		}

		public IntPtr Handle
		{
			get{return _handle;}
		}

		public virtual bool IsCompositeControl
		{
			get{return false;}
		}

		public bool IsHandleCreated
		{
			get{return _control.IsHandleCreated;}
		}

		public virtual bool IsToolStrip
		{
			get{return false;}
		}

		public virtual bool IsForm 
		{
			get{return false;}
		}

		/// <summary>
		/// The previous target is notified first. A zero handle leaves _handle unchanged and skips
		/// OnHandleCreated.
		/// </summary>
		public void OnHandleChange(IntPtr newHandle)
		{
			if(this._prevWindowTarget != null)
				_prevWindowTarget.OnHandleChange(newHandle);
			if(newHandle != IntPtr.Zero)
			{
				_handle = newHandle;
				if(_states[stateExtended])
					InitializeControl(newHandle);
				OnHandleCreated();
			}
		}

		public void OnMessage(ref Message m)
		{
			WndProc(ref m);
		}
		#endregion //Properties Members

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Only the first Dispose(true) does any work. Unsubclassing must come before _control is
		/// cleared, because it writes to the control.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing && !_disposed)
			{
				UnSubclassControl(_control);
				_prevWindowTarget			= null;
				_renderer					= null;
				_control						= null;
				_states[stateExtended]	= false;
				_disposed					= true;
					
				_handle						= IntPtr.Zero;
				_designOverlay				= null;
			}
		}

		#endregion //Methods

		#region Methods

		/// <summary>
		/// The flag stops a second call from capturing this object as its own previous target,
		/// which would loop messages back into WndProc. When CanSubClass is false, both methods do
		/// nothing.
		/// </summary>
		protected void SubclassControl(Control control)
		{
			if(this.CanSubClass && !_states[stateSubclassed])
			{
				_prevWindowTarget = control.WindowTarget;
				control.WindowTarget = this;
				_states[stateSubclassed] = true;
			}
		}

		protected void UnSubclassControl(Control control)
		{
			if(this.CanSubClass && _states[stateSubclassed])
			{
				// The original target is put back only if one was captured.
				if(_prevWindowTarget != null)
					control.WindowTarget = _prevWindowTarget;
				_states[stateSubclassed] = false;
			}
		}

		protected virtual void OnHandleCreated()
		{
		}

		protected virtual void OnHandleDestroyed()
		{
			if(HandleDestroyed != null)
				HandleDestroyed(this, EventArgs.Empty);
		}
		
		protected virtual void InitializeControl(IntPtr handle)
		{
		}

		protected virtual void RestoreControl(IntPtr handle)
		{
		}

		#endregion //Methods

		#region IControlPainter

		/// <summary>
		/// Passing true for the erase argument makes Windows send WM_ERASEBKGND before the next
		/// paint.
		/// </summary>
		public void Invalidate()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.InvalidateRect(_handle, IntPtr.Zero, true);
		}

		/// <summary>
		/// RDW_UPDATENOW paints at once instead of waiting, and child windows are left alone.
		/// </summary>
		public void Redraw()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.RedrawWindow(_handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_ERASE | NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_UPDATENOW | NativeMethods.RDW_NOCHILDREN);
		}

		public void InvalidateFrame()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.RedrawWindow(_handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_NOCHILDREN | NativeMethods.RDW_FRAME);
		}

		public void RedrawFrame()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.RedrawWindow(_handle, IntPtr.Zero, IntPtr.Zero, NativeMethods.RDW_INVALIDATE | NativeMethods.RDW_NOCHILDREN | NativeMethods.RDW_FRAME | NativeMethods.RDW_UPDATENOW);
		}

		/// <summary>
		/// SWP_NOMOVE and SWP_NOSIZE keep the position and size, so the call only makes Windows
		/// recalculate and redraw the non-client frame.
		/// </summary>
		public void UpdateNCMetrics()
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.SetWindowPos(_handle, 
														IntPtr.Zero, 0, 0, 0, 0, 
														NativeMethods.SWP_NOZORDER|NativeMethods.SWP_NOMOVE|NativeMethods.SWP_NOSIZE|
														NativeMethods.SWP_NOACTIVATE|NativeMethods.SWP_NOOWNERZORDER|NativeMethods.SWP_NOCOPYBITS|
														NativeMethods.SWP_DRAWFRAME);
		}
		/// <summary>
		/// Applies the given bounds and refreshes the frame in a single call.
		/// </summary>
		public void UpdateNCMetrics(RectangleX bounds)
		{
			if(_handle != IntPtr.Zero)
				NativeMethods.SetWindowPos(_handle, 
														IntPtr.Zero, bounds.X, bounds.Y, bounds.Width, bounds.Height, 
														NativeMethods.SWP_NOZORDER|NativeMethods.SWP_NOACTIVATE|
														NativeMethods.SWP_NOCOPYBITS|NativeMethods.SWP_DRAWFRAME);
		}

		/// <summary>
		/// Tracks the cached handle, so it has no target until _handle is set.
		/// </summary>
		protected void TrackMouseEvent(uint mouseEvent)
		{
			NativeMethods.TRACKMOUSEEVENT tme = new NativeMethods.TRACKMOUSEEVENT();
			tme.cbSize			= (uint)Marshal.SizeOf(typeof(NativeMethods.TRACKMOUSEEVENT));
			tme.hwndTrack		= _handle;
			tme.dwFlags			= mouseEvent;
			tme.dwHoverTime	= 0;
			NativeMethods.TrackMouseEvent(ref tme);
		}

		/// <summary>
		/// An empty application name with a null id list brings back the default theme. Empty
		/// strings for both turn visual styles off for the window. This runs only on XP or later
		/// and only while OverrideVisualStyles is true.
		/// </summary>
		protected void UpdateVisualStyles(bool enable)
		{
			if(Platform.IsWinXPPlus && _states[stateOverrideVS])
			{
				if(enable)
					NativeMethods.SetWindowTheme(_handle, string.Empty, null);
				else
					NativeMethods.SetWindowTheme(_handle, string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// WM_SETREDRAW with 0 stops redrawing. EndUpdate must be paired with it, and it does not
		/// invalidate, so callers should repaint afterwards.
		/// </summary>
		protected void BeginUpdate()
		{
			if(_handle != IntPtr.Zero)
			{
				const int WM_SETREDRAW = 0x00B;
				NativeMethods.SendMessageW(_handle, WM_SETREDRAW, 0, 0); 
			}
		}

		protected void EndUpdate()
		{
			if(_handle != IntPtr.Zero)
			{
				const int WM_SETREDRAW = 0x00B;
				NativeMethods.SendMessageW(_handle, WM_SETREDRAW, 1, 0); 
			}
		}

		/// <summary>
		/// Maps the child's client origin into parent client coordinates. For example, a child at
		/// (10,20) gives an offset of (10,20). The clip is shifted by that amount and the surface
		/// is translated by (-10,-20), so the parent paints in its own coordinates. If the parent
		/// does not handle WM_PAINTPARENTBKGRD, WM_PRINTCLIENT is used instead. Exceptions are
		/// swallowed.
		/// </summary>
		protected void DrawParentBackground(GDISurface surface, Control parent, RectangleX bounds, RectangleX clip)
		{
			if(parent == null)
				return;

			NativeMethods.POINT pt = new NativeMethods.POINT();
			NativeMethods.ClientToScreen(_control.Handle,ref pt);
			NativeMethods.ScreenToClient(parent.Handle, ref pt);
			
			PointX	offset = new PointX(pt.X, pt.Y);
			clip.Offset(offset.X, offset.Y);

			surface.TranslateTransform(-offset.X, -offset.Y);
			PaintParentBkgrdEventArgs pe = new PaintParentBkgrdEventArgs(surface, _control, clip);
			// The handle lets the managed event args travel through LParam as an IntPtr. It must
			// be freed in finally on every path.
			GCHandle handle = GCHandle.Alloc(pe, GCHandleType.Normal);
			try
			{
				IntPtr result = NativeMethods.SendMessageW(parent.Handle, (uint)WM_PAINTPARENTBKGRD, IntPtr.Zero, (IntPtr)handle);
				if (result == IntPtr.Zero)
				{
					const uint WM_PRINTCLIENT = 0x0318;
					const int PRF_CLIENT = 0x0004;
					NativeMethods.SendMessageW(parent.Handle, WM_PRINTCLIENT, surface.Handle, new IntPtr(PRF_CLIENT));
				}
			}
			catch
			{
			}
			finally
			{	handle.Free();
				// Undoes the translation so the caller gets back the surface unchanged.
				surface.TranslateTransform(offset.X, offset.Y);
			}
		}
		#endregion //Drawing

		#region Properties

		/// <summary>
		/// Returns null outside design mode. Otherwise the overlay is created lazily, once, while
		/// the control is sited.
		/// </summary>
		protected DesignerOverlay DesignOverlay
		{
			get	
			{
				if(!_states[stateDesignMode])
					return null;
				if(_designOverlay == null && _control.Site != null)
					_designOverlay = new DesignerOverlay(_control);
				return _designOverlay;
			}
		}

		public virtual bool CanSubClass 
		{
			get{return true;}
		}

		public bool EraseBackground
		{
			get{return _states[stateEraseBkgrd];}
			set{_states[stateEraseBkgrd] = value;}
		}

		public bool OverrideVisualStyles
		{
			get{return _states[stateOverrideVS];}
			set{_states[stateOverrideVS] = value;}
		}

		public bool CustomPaint
		{
			get{return _states[stateCustomPaint];}
			set{_states[stateCustomPaint] = value;}
		}

		#endregion //Properties
	
		#region Protected Properties

		protected bool IsDestroying
		{
			get{return _states[stateDestroying];}
		}
		#endregion

	}
}
