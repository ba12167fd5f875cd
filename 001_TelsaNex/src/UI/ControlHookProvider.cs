/*
 * Keeps one table that maps each hooked control or native window handle to the extender an
 * IControlHook target returns for it, and keeps that table in step with the control tree. Hooking
 * a control subscribes to its ControlAdded and Disposed events, asks the target for an extender,
 * and recurses into the children, so controls added later are hooked through Control_Added. When
 * an extender exposes a child handle, that handle is hooked too, either at once or when
 * ChildHandleCreated fires. Unhooking, disposal of a control, destruction of a handle and
 * RemoveHooks each take the entry out of the table and dispose its extender.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Hooks controls and window handles and keeps track of their extenders.
	/// </summary>
	internal sealed class ControlHookProvider : IDisposable
	{
		private const int MAX_CLASSNAME = 512;

		private ControlObjectCollection _controls;
		private ControlEventHandler _controlAdded;
		private ChildHandleCreatedEventHandler _childHandleCreated;
		private EventHandler _controlDisposed;
		private EventHandler _handleDestroyed;
		private IControlHook _hookTarget;
		/// <summary>
		/// Reused by every GetClassName call instead of allocating a buffer per handle.
		/// </summary>
		private char[] _className;

		private bool _disposed;

		public ControlHookProvider(IControlHook target)
		{
			_hookTarget			= target;
			// Control keys and handle keys share this one table.
			_controls			= new ControlObjectCollection(1553);
			_className			= new char[MAX_CLASSNAME];
			// Each handler is created once, so the same delegate instance is used for every
			// subscription and removal.
			_handleDestroyed	= new System.EventHandler(this.Handle_Destroyed);
			_controlDisposed	= new System.EventHandler(this.Control_Disposed);
			_controlAdded		= new System.Windows.Forms.ControlEventHandler(this.Control_Added);
			_childHandleCreated	+= new ChildHandleCreatedEventHandler(this.Control_ChildHandleCreated);
		}

		~ControlHookProvider()
		{
			Dispose(false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// RemoveHooks(true) disposes every extender without calling Extend(false) first.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			if (disposing && !_disposed)
			{
				RemoveHooks(true);
				_controls			= null;
				_hookTarget			= null;
				_handleDestroyed	= null;
				_controlAdded		= null;
				_controlDisposed	= null;
				_childHandleCreated	= null;
				_disposed			= true;
			}
		}
		#endregion

		
		public void HookForm(Form form)
		{
			HookControl(form, true);
		}


		public void UnHookForm(Form form)
		{
			UnHookControl(form, true);
		}

		public void HookControl(Control control, bool childControls)
		{
			// Removing before adding keeps a single subscription when a control is hooked again,
			// e.g. by Control_Added after the recursive hook has already reached it.
			control.ControlAdded -= _controlAdded;
			control.ControlAdded += _controlAdded;
			
			control.Disposed -= _controlDisposed;
			control.Disposed += _controlDisposed;

			// A control already in the table is not handed to the target again, but the recursion
			// below still runs so that new children get hooked.
			if (!_controls.Contains(control))
			{
				Object extender;
				if (control is Form)
				{
					extender = _hookTarget.HookForm((Form)control);
				}
				else
				{
					extender = _hookTarget.HookControl(control);
				}
				// A null extender means the control is not recorded, but the event subscriptions
				// made above stay in place.
				if (extender != null)
				{
					_controls.Add(control, extender);
					if (extender is IChildHandle)
					{
						IChildHandle childhandle = (IChildHandle)extender;
						childhandle.ChildHandleCreated += _childHandleCreated;
						// A handle that already exists is hooked now; one created later arrives
						// through ChildHandleCreated.
						if (childhandle.ChildHandle != IntPtr.Zero)
						{
							HookHandle(childhandle.ChildHandle);
						}
					}
				}
			}

			if (childControls && control.Controls.Count > 0) 
			{
				Control.ControlCollection childControlsCol = control.Controls;

				for (int k=0; k < childControlsCol.Count; k++)
				{
					HookControl(childControlsCol[k], true);
				}
			}
		}

		public void UnHookControl(Control control, bool childControls)
		{
			// An absent key gives null from the Hashtable, so untracked controls are skipped while
			// their children are still visited.
			IExtenderControl extender = _controls[control] as IExtenderControl;
			if (extender != null)
			{
				control.ControlAdded -= _controlAdded;
				control.Disposed -= _controlDisposed;
				if (extender is IChildHandle)
				{
					IChildHandle childhandle = (IChildHandle)extender;
					childhandle.ChildHandleCreated -= _childHandleCreated;
					if (childhandle.ChildHandle != IntPtr.Zero)
					{
						UnHookHandle(childhandle.ChildHandle);
					}
				}
				// The order is to detach events and the child handle first, then revert the
				// styling, drop the entry, and finally dispose the extender.
				extender.Extend(false);
				_controls.Remove(control);
				extender.Dispose();
			}

			if (childControls && control.Controls.Count > 0) 
			{
				Control.ControlCollection childControlsCol = control.Controls;

				for (int k=0; k < childControlsCol.Count; k++)
				{
					UnHookControl(childControlsCol[k], true);
				}
			}
		}

		/// <summary>
		/// Hooks all sub-controls not current hooked.
		/// </summary>
		public void HookChildControls(Control control)
		{
            // Unlike HookControl, the parent itself is neither hooked nor subscribed.
            if (control.Controls.Count > 0)
            {
                Control.ControlCollection childControlsCol = control.Controls;

                for (int k = 0; k < childControlsCol.Count; k++)
                {
                    HookControl(childControlsCol[k], true);
                }
            }
		}

        /// <summary>
        /// Unhooks all hooked sub-controls
        /// </summary>
        public void UnHookChildControls(Control control)
        {
            if (control.Controls.Count > 0)
            {
                Control.ControlCollection childControlsCol = control.Controls;

                for (int k = 0; k < childControlsCol.Count; k++)
                {
                    UnHookControl(childControlsCol[k], true);
                }
            }
        }

		public void HookHandle(IntPtr handle)
		{
			// Handles that are already tracked are ignored, so a repeated ChildHandleCreated does
			// not hook twice.
			if (!_controls.Contains(handle))
			{
				string className = GetClassName(handle);

				// An empty name means the Win32 call failed, and such handles are never hooked.
				if (className.Length > 0) 
				{
					WindowStyles styles = new WindowStyles(handle);
					IExtenderControl extender = _hookTarget.HookWindow(handle, className, styles) as IExtenderControl;
					if (extender != null)
					{
						_controls.Add(handle, extender);
						// Lets Handle_Destroyed remove the entry when the window goes away.
						extender.HandleDestroyed += _handleDestroyed;
					}
				}
			}
		}

		public void UnHookHandle(IntPtr handle)
		{
			IExtenderControl extender = _controls[handle] as IExtenderControl;
			if (extender != null)
			{
				extender.HandleDestroyed -= _handleDestroyed;
				extender.Extend(false);
				_controls.Remove(handle);
				extender.Dispose();
			}
		}

		public void RemoveHooks(bool disposing)
		{
			// The loop runs over a copy of the values, and the table is cleared only once at the
			// end.
			Object[] hooks = new Object[_controls.Count];
			_controls.CopyTo(hooks, 0);

			for (int k=0; k < hooks.Length; k++)
			{
				// The cast requires every stored value to be an IExtenderControl.
				IExtenderControl extender = (IExtenderControl)hooks[k];
				if (extender.Control != null)
				{
					extender.Control.ControlAdded	-= _controlAdded;
					extender.Control.Disposed		-= _controlDisposed;
				}
				if (extender is IChildHandle)
				{
					IChildHandle childhandle = (IChildHandle)extender;
					childhandle.ChildHandleCreated	-= _childHandleCreated;
					extender.HandleDestroyed		-= _handleDestroyed;
				}
				// When disposing is true, the styling is not reverted before the extender is
				// disposed.
				if (!disposing)
				{
					extender.Extend(false);
				}
				extender.Dispose();
			}
			_controls.Clear();
		}

		private string GetClassName(IntPtr hWnd)
		{
			String className = "";
			// GetClassNameW returns the number of characters copied without the terminator, or 0
			// on failure, e.g. "Edit" gives 4 and a 4-character string.
			int len = NativeMethods.GetClassNameW(hWnd, _className, MAX_CLASSNAME-1);

			if (len > 0)
			{
				className = new string(_className, 0, len);
			}

			return className;
		}

		private void Control_Added(Object sender, ControlEventArgs e)
		{
			HookControl(e.Control, true);
		}

		private void Control_ChildHandleCreated (Object sender, ChildHandleCreatedEventArgs e)
		{
			HookHandle(e.Handle);
		}
		

		private void Control_Disposed(Object sender, EventArgs e)
		{
			Control control	= (Control)sender;

			control.Disposed -= _controlDisposed;
			control.ControlAdded -= _controlAdded;

			// The target is notified while the entry is still in the table, so it can still look
			// it up through Controls.
			_hookTarget.OnControlDisposed(control);

			IExtenderControl extender = _controls[control] as IExtenderControl;
			if (extender != null)
			{
				// Unlike UnHookControl, this path does not call Extend(false), because the control
				// is already going away.
				_controls.Remove(control);
				extender.Dispose();
			}
		}

		private void Handle_Destroyed(Object sender, EventArgs e)
		{
			// The sender is the extender itself, and its Handle is the key it was stored under.
			IExtenderControl extender = (IExtenderControl)sender;

			extender.HandleDestroyed -= _handleDestroyed;
			_controls.Remove(extender.Handle);
			extender.Dispose();
		}


		public ControlObjectCollection Controls
		{
			get { return _controls; }
		}

		#region ControlObjectCollection
		/// <summary>
		/// Thin wrapper over a Hashtable whose keys are Controls or window handles and whose values
		/// are extenders; looking up a missing key gives null.
		/// </summary>
		public sealed class ControlObjectCollection : ICollection, IDisposable
		{
			private Hashtable _hashTable;
			
			private bool _disposed;

			public ControlObjectCollection(int capacity)
			{
				_hashTable = new Hashtable(capacity);
			}

			~ControlObjectCollection()
			{
				Dispose(false);
			}


			public bool IsSynchronized
			{
				get { return false;	}
			}

			public int Count
			{
				get	{ return _hashTable.Count;}
			}
		
			public void CopyTo(Array array, int index) 
			{
				_hashTable.Values.CopyTo(array, index);
			}

			public Object SyncRoot
			{
				get	{return null;}
			}


			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				// Enumerates DictionaryEntry pairs, whereas CopyTo copies only the values.
				return _hashTable.GetEnumerator();
			}


			#region IDisposable Members

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Disposes every stored value and then drops the table, so the collection is unusable
			/// afterwards.
			/// </summary>
			internal void Dispose(bool disposing)
			{
				if (disposing && !_disposed)
				{
					ICollection objectCollection = _hashTable.Values;
					foreach (IDisposable extender in objectCollection)
					{
						if (extender != null)
						{
							extender.Dispose();
						}
					}
					_hashTable.Clear();
					_hashTable		= null;
					_disposed		= true;
				}
			}
			#endregion

			public Object this[Control control]
			{
				get
				{ 
					return _hashTable[control];
				}
			}

			public Object this[nint handle]
			{
				get
				{ 
					return _hashTable[handle];
				}
			}

			public bool IsReadOnly
			{
				get
				{
					return false; 
				}
			}


			public void Add(Control control, Object Value)
			{
				// Hashtable.Add throws ArgumentException on a duplicate key, which is why the hook
				// methods check Contains first.
				_hashTable.Add(control, Value);
			}

			public void Add(nint handle, Object Value)
			{
				_hashTable.Add(handle, Value);
			}

			public void Remove(Control control)
			{
				_hashTable.Remove(control);
			}

			public void Remove(nint handle)
			{
				_hashTable.Remove(handle);
			}

			public bool Contains(Control control)
			{
				return _hashTable.ContainsKey(control);
			}

			public bool Contains(nint handle)
			{
				return _hashTable.ContainsKey(handle);
			}

			public void Clear()
			{
				_hashTable.Clear();
			}

			/// <summary>
			/// Holds a mix of Control objects and boxed handles.
			/// </summary>
			public ICollection Controls
			{
				get {return _hashTable.Keys;}
			}

			public ICollection Values
			{
				get {return _hashTable.Values;}
			}

			public bool IsFixedSize
			{
				get { return false;}
			}

			public bool IsDisposed
			{
				get { return _disposed; }
			}

		}
		#endregion
	}
}
