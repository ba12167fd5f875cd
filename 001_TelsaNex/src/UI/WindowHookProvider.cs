/*
 * Tracks the current thread's windows and attaches extender objects to them through an IWindowHook
 * target, keyed by window handle in a HandleObjectCollection. In Automatic mode a CallWndProc hook
 * sends WM_CREATE, WM_DESTROY and WM_INITDIALOG to handlers, while HookWindow and HookWindows
 * attach windows that already exist by running the same creation logic directly. OnWmCreate picks
 * which target callback gets a window: forms, other WinForms controls, "#32770" dialogs, native
 * windows inside the active dialog, children of tracked windows, or "ComboLBox" windows.
 * OnWmDestroy, UnHookWindow(s) and Dispose remove entries and dispose their extenders, and
 * _dialogHwnd records the single active top-level dialog.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class WindowHookProvider : IDisposable
    {
		/// <summary>
		/// Keys a Hashtable by handle.ToInt32(), so every lookup with the same IntPtr value reaches
		/// the same entry.
		/// </summary>
		internal sealed class HandleObjectCollection : ICollection, IEnumerable, IDisposable
		{
            public HandleObjectCollection(int capacity)
            {
                _hashTable = new Hashtable(capacity);
            }

            ~HandleObjectCollection()
            {
                Dispose(false);
            }

            /// <summary>
            /// Hashtable returns null for an absent key, so an untracked handle yields null here;
            /// callers rely on that with "as" casts and "is" tests.
            /// </summary>
            public object this[IntPtr handle]
            {
                get
                {
                    return _hashTable[handle.ToInt32()];
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Hashtable.Add throws ArgumentException when the handle is already present;
            /// HookWindow checks ContainsKey before reaching this through OnWmCreate.
            /// </summary>
            public void Add(IntPtr handle, object Value)
            {
                _hashTable.Add(handle.ToInt32(), Value);
            }

            /// <summary>
            /// Removing a handle that is not present leaves the table unchanged.
            /// </summary>
            public void Remove(IntPtr handle)
            {
                _hashTable.Remove(handle.ToInt32());
            }

            public bool ContainsKey(IntPtr handle)
            {
                return (_hashTable.ContainsKey(handle.ToInt32()));
            }

            public void Clear()
            {
                _hashTable.Clear();
            }

            public ICollection Handles
            {
                get
                {
                    return _hashTable.Keys;
                }
            }

            public ICollection Values
            {
                get
                {
                    return _hashTable.Values;
                }
            }

            public bool IsFixedSize
            {
                get
                {
                    return false;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return false;
                }
            }

            public int Count
            {
                get
                {
                    return _hashTable.Count;
                }
            }

            void ICollection.CopyTo(Array array, int index)
            {
                _hashTable.CopyTo(array, index);
            }

            public object SyncRoot
            {
                get
                {
                    return null;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return (_hashTable.GetEnumerator());
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Works only on the explicit Dispose path; the finalizer passes false and does
            /// nothing. Every stored value must implement IDisposable because the loop casts each
            /// one. Afterwards the table reference is null, so the collection must not be used
            /// again.
            /// </summary>
            internal void Dispose(bool disposing)
            {
                if (disposing && !_disposed)
                {
                    foreach (IDisposable o in _hashTable.Values)
                    {
                        if(o!=null)
                        {
                            o.Dispose();
                        }
                    }
                    _hashTable.Clear();
                    _hashTable = null;
                    _disposed = true;
                }
            }
            private Hashtable _hashTable;
            private bool _disposed = false;
        }

        /// <summary>
        /// Defaults to Automatic mode, which installs the CallWndProc hook at once.
        /// </summary>
        public WindowHookProvider(IWindowHook target) : this(target, HookMode.Automatic)
        {
        }

        /// <summary>
        /// In Manual mode nothing is hooked until HookWindow or HookWindows is called. In Automatic
        /// mode construction throws if HookManager refuses the hook.
        /// </summary>
        public WindowHookProvider(IWindowHook target,HookMode mode)
        {
            _hookTarget = target;
            _hookMode = mode;

            // These buffers are reused by every GetClassName and GetModuleFileName call, so those
            // calls share state.
            _className = new char[MAX_CLASSNAME];
            _moduleName = new char[MAX_MODULENAME];
            // 1553 is only the initial capacity; the table grows as needed.
            _handles = new HandleObjectCollection(1553);
            // Kept in a field so the delegate stays referenced for as long as native code may call
            // it back.
            _enumThreadWindows = new NativeMethods.EnumThreadWindowsDelegate(
                                    this.EnumThreadWindowsCallback);

            if (mode == HookMode.Automatic)
            {
                _hookCallWndProcEvent = new HookCallWndProcEvent(this.OnCallWndProc);
                if (!HookManager.HookCallWndProc(_hookCallWndProcEvent))
                {
                    throw new Exception("Unable to initialize window hook provider (CallWndProcHook)");
                }
            }
        }

        ~WindowHookProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only for explicit disposal, and only once because of _disposed. It unhooks when a
        /// hook was installed, then disposes the collection, which disposes every extender. The
        /// target is not told about these windows.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_disposed == false)
                {
                    if (_hookCallWndProcEvent != null)
                    {
                        HookManager.UnHookCallWndProc();
                    }

                    _handles.Dispose();
                    _handles = null;
                    _hookTarget = null;
                    _hookCallWndProcEvent = null;
                    _enumThreadWindows = null;
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Dispatches three messages and ignores all others. It always returns true. For WM_CREATE,
        /// wParam and lParam are passed on as the style pair used to build WindowStyles.
        /// </summary>
        public bool OnCallWndProc(IntPtr hWnd,int nMsg,IntPtr wParam,IntPtr lParam)
        {
            switch (nMsg)
            {
            case NativeMethods.WM_CREATE:
                OnWmCreate(hWnd, wParam, lParam);
                break;
            case NativeMethods.WM_DESTROY:
                OnWmDestroy(hWnd);
                break;
            case NativeMethods.WM_INITDIALOG:
                OnWmInitDialog(hWnd);
                break;
            }

            return true;
        }

        /// <summary>
        /// Decision order: WinForms forms, then other controls, then native windows by class name.
        /// A non-child "#32770" created while no dialog is active becomes the active dialog. Later
        /// native windows go to OnCreateWindow while that dialog is active, whatever their parent.
        /// With no active dialog, a native window is offered only when its parent is tracked or its
        /// class is "ComboLBox". A window the target returns null for is not stored.
        /// </summary>
        private void OnWmCreate(IntPtr hWnd, IntPtr winStyle, IntPtr winExStyle)
        {
            // Control.FromHandle returns null for windows not owned by a WinForms control, which
            // sends native windows to the class-name branch.
            Control control = Control.FromHandle(hWnd);
            IExtenderControl extenderControl = null;
            bool formCreated = false;
            bool dialogCreated = false;
            WindowStyles styles = new WindowStyles(winStyle, winExStyle);

            if (control != null)
            {
                if (control is Form)
                {
                    formCreated = true;
                    extenderControl = _hookTarget.OnCreateForm((Form)control, styles);
                }
                else
                {
                    extenderControl = _hookTarget.OnCreateControl(control);
                }
            }
            else
            {
                string className = GetClassName(hWnd);
                if (className.Length > 0)
                {
                    // Checking the first character first avoids the full comparison for most
                    // classes. Only one dialog is tracked at a time: a second "#32770" created
                    // while _dialogHwnd is set is handled as an ordinary native window. A
                    // child-style "#32770" still gets OnCreateDialog but never becomes
                    // _dialogHwnd.
                    if (_dialogHwnd == IntPtr.Zero && className[0] == '#' && className == "#32770")
                    {
                        dialogCreated = true;
                        _dialogType = GetDialogType(hWnd, styles);
                        if (!styles.Child)
                        {
                            _dialogHwnd = hWnd;
                        }
                    }
                    if (dialogCreated)
                    {
                        extenderControl = _hookTarget.OnCreateDialog(hWnd, styles);
                    }
                    else if (_dialogHwnd != IntPtr.Zero)
                    {
                        extenderControl = _hookTarget.OnCreateWindow(hWnd, className, styles);
                    }
                    else
                    {
                        IntPtr handle = NativeMethods.GetParent(hWnd);

                        if (handle != IntPtr.Zero && this._handles.ContainsKey(handle))
                        {
                            extenderControl = _hookTarget.OnCreateWindow(hWnd, className, styles);
                        }
                        else
                        {
                            // A "ComboLBox" window is offered to the target even when its parent
                            // is not tracked.
                            if (className == "ComboLBox")
                            {
                                extenderControl = _hookTarget.OnCreateWindow(hWnd, className, styles);
                            }
                        }
                    }
                }
            }

            // Only non-null extenders are stored, so a declined window stays untracked and can be
            // offered again by a later HookWindow call.
            if (extenderControl != null)
            {
                _handles.Add(hWnd, extenderControl);
            }

            // Set by the first Form created and never reset here.
            if (!_parentCreated)
            {
                if (formCreated)
                {
                    _parentCreated = true;
                }
            }
        }

        /// <summary>
        /// Subscribes for a single raise: Dialog_InitDialog unsubscribes itself, so each
        /// WM_INITDIALOG adds at most one pending handler.
        /// </summary>
        private void OnWmInitDialog(IntPtr hWnd)
        {
            INativeDialog dialog = _handles[hWnd] as INativeDialog;
            if (dialog != null)
            {
                dialog.InitDialog += new EventHandler(this.Dialog_InitDialog);
            }
        }

        /// <summary>
        /// Three cases. An extender with a managed Control is destroyed, reported through
        /// OnDestroyControl, removed and disposed at once. A native dialog extender stays in the
        /// table until its HandleDestroyed event runs Dialog_HandleDestroyed. Any other extender
        /// goes through OnDestroyWindow. In each immediate case the target is notified while the
        /// entry still exists, and removal comes before Dispose.
        /// </summary>
        private void OnWmDestroy(IntPtr hWnd)
        {
            IExtenderControl extenderControl = _handles[hWnd] as IExtenderControl;

            if (extenderControl != null)
            {
                if (extenderControl.Control != null)
                {
                    extenderControl.Destroy();
                    _hookTarget.OnDestroyControl(extenderControl);

                    _handles.Remove(hWnd);
                    extenderControl.Dispose();
                }
                else if (extenderControl is INativeDialog)
                {
                    extenderControl.HandleDestroyed += new EventHandler(this.Dialog_HandleDestroyed);
                }
                else
                {
                    extenderControl.Destroy();
                    _hookTarget.OnDestroyWindow(extenderControl);

                    _handles.Remove(hWnd);
                    extenderControl.Dispose();
                }
            }

            // Runs whether or not the handle was tracked. Clearing _dialogHwnd stops later native
            // windows from being routed as contents of this dialog.
            if (hWnd == _dialogHwnd)
            {
                _hookTarget.OnDestroyDialog(hWnd);

                _dialogHwnd = IntPtr.Zero;
                _dialogType = DialogType.Invalid;
            }
        }

        /// <summary>
        /// Walks the WinForms control tree depth first. It hooks only children whose handles exist,
        /// but still descends into children whose handles do not. HookWindow with true also walks
        /// each hooked child's native children.
        /// </summary>
        internal void HookChildControls(Control control)
        {
            Control.ControlCollection controls = control.Controls;

            for (int i = 0; i < controls.Count; i++)
            {
                Control childControl = controls[i];

                if (childControl.IsHandleCreated)
                {
                    if (!_handles.ContainsKey(childControl.Handle))
                    {
                        HookWindow(childControl.Handle,true);
                    }
                }

                HookChildControls(childControl);
            }
        }

		/// <summary>
		/// Passes zero for both style values to OnWmCreate. An already-tracked handle is not hooked
		/// again, but its children are still walked when childControls is true. A combo box's child
		/// handle is hooked without recursion.
		/// </summary>
		public void HookWindow(IntPtr handle,bool childControls)
		{
			if (!_handles.ContainsKey(handle))
			{
				// try to hook it.
				OnWmCreate(handle,IntPtr.Zero,IntPtr.Zero);
                // The indexer yields null when OnWmCreate stored nothing, so this test fails for
                // declined windows.
                if (_handles[handle] is ComboBoxExtender)
                {
                    ComboBoxExtender extender = (ComboBoxExtender)_handles[handle];
                    if (extender.ChildHandle != IntPtr.Zero)
                    {
                        HookWindow(extender.ChildHandle, false);
                    }
                }
            }

			if (childControls == true)
			{
                // GW_CHILD then GW_HWNDNEXT visits the direct children; the recursive call covers
                // deeper levels.
                IntPtr child = NativeMethods.GetWindow(handle, NativeMethods.GW_CHILD);
                while (child != IntPtr.Zero)
				{
					HookWindow(child,childControls);
                    child = NativeMethods.GetWindow(child, NativeMethods.GW_HWNDNEXT);
				}
			}
		}

		/// <summary>
		/// Removes the entry before Extend(false) and Dispose, and does not call any OnDestroy*
		/// method on the target. An untracked handle is skipped, but its children are still walked
		/// when childControls is true.
		/// </summary>
		public void UnHookWindow(IntPtr handle,bool childControls)
		{
            IExtenderControl extenderControl = _handles[handle] as IExtenderControl;
            if (extenderControl != null)
            {
                _handles.Remove(handle);

                if (extenderControl is ComboBoxExtender)
                {
                    ComboBoxExtender extender = (ComboBoxExtender)extenderControl;
                    if (extender.ChildHandle != IntPtr.Zero)
                    {
                        UnHookWindow(extender.ChildHandle, false);
                    }
                }
                
                extenderControl.Extend(false);
                extenderControl.Dispose();
            }

			if (childControls == true)
			{
                IntPtr child = NativeMethods.GetWindow(handle, NativeMethods.GW_CHILD);
                while (child != IntPtr.Zero)
				{
					UnHookWindow(child,childControls);
                    child = NativeMethods.GetWindow(child, NativeMethods.GW_HWNDNEXT);
				}
			}
		}

        /// <summary>
        /// Returning true tells EnumThreadWindows to continue with the next top-level window.
        /// </summary>
        public bool EnumThreadWindowsCallback(IntPtr handle, IntPtr lParam)
        {
            HookWindow(handle,true);
            return true;
        }

        /// <summary>
        /// First attaches every existing top-level window of the calling thread, together with its
        /// descendants. Then, in Automatic mode, it reinstalls the hook if UnHookWindows removed
        /// it.
        /// </summary>
        public void HookWindows()
        {
            NativeMethods.EnumThreadWindows(
                NativeMethods.GetCurrentThreadId(),
                this._enumThreadWindows, IntPtr.Zero);

            if (_hookCallWndProcEvent == null && _hookMode == HookMode.Automatic)
            {
                _hookCallWndProcEvent = new HookCallWndProcEvent(this.OnCallWndProc);

                if (!HookManager.HookCallWndProc(_hookCallWndProcEvent))
                {
                    throw new Exception("Unable to initialize window hook provider");
                }
            }
        }

        /// <summary>
        /// Unlike Dispose, this leaves the provider usable: HookWindows can attach windows again
        /// later. Each stored value is cast to IExtenderControl, reverted with Extend(false), and
        /// disposed without notifying the target.
        /// </summary>
        public void UnHookWindows()
        {
            if (_hookCallWndProcEvent != null)
            {
                HookManager.UnHookCallWndProc();
                _hookCallWndProcEvent = null;
            }

            foreach (IExtenderControl e in _handles.Values)
            {
                e.Extend(false);
                e.Dispose();
            }

            _handles.Clear();
        }

        /// <summary>
        /// Child-style dialogs are ChildDialog. Modal ones are ModalDialog, upgraded to
        /// CommonDialog when the owning module is COMDLG32, SHELL32 or USER32. Anything else is
        /// SystemDialog. Example: a modal dialog whose instance module path ends in comdlg32.dll
        /// gives "COMDLG32" and so CommonDialog.
        /// </summary>
        private DialogType GetDialogType(IntPtr hWnd, WindowStyles styles)
        {
            DialogType type = DialogType.SystemDialog;

            if (styles.Child == true)
            {
                type = DialogType.ChildDialog;
            }
            else if (styles.ModalDialog == true)
            {
                type = DialogType.ModalDialog;

                string name = GetModuleFileName(hWnd);
                if (name == "COMDLG32" || name == "SHELL32" || name == "USER32")
                {
                    type = DialogType.CommonDialog;
                }
            }
            return type;
        }

        /// <summary>
        /// Resolves the window's instance handle through GWL_HINSTANCE and reads that module's path
        /// into the shared buffer. It returns the file name without extension in upper case, or ""
        /// when either call fails.
        /// </summary>
        private string GetModuleFileName(IntPtr hWnd)
        {
            string str = "";

            IntPtr handle = NativeHelper.GetWindowLongPtr(hWnd, NativeMethods.GWL_HINSTANCE);
            if (handle != IntPtr.Zero)
            {
                int length = NativeMethods.GetModuleFileNameW(
                    handle, 
                    _moduleName, 
                    (MAX_MODULENAME - 1));

                if (length > 0)
                {
                    str = Path.GetFileNameWithoutExtension(new String(_moduleName, 0, length)).ToUpperInvariant();
                }
            }

            return str;
        }

        /// <summary>
        /// Returns "" when GetClassNameW fails; OnWmCreate then skips the window because of its
        /// length check.
        /// </summary>
        private string GetClassName(IntPtr hWnd)
        {
            string str = "";

            int length = NativeMethods.GetClassNameW(hWnd, _className, (MAX_CLASSNAME - 1));
            if (length > 0)
            {
                str = new String(_className, 0, length);
            }

            return str;
        }

        /// <summary>
        /// Visits every descendant, not only direct children, and calls OnInitDialog on each
        /// tracked Win32ExtenderControl.
        /// </summary>
        private void UpdateDialogControls(IntPtr handle)
        {
            IntPtr child = NativeMethods.GetWindow(handle, NativeMethods.GW_CHILD);

            while (child != IntPtr.Zero)
            {
                Win32ExtenderControl extender = _handles[child] as Win32ExtenderControl;
                if (extender != null)
                {
                    extender.OnInitDialog();
                }

                UpdateDialogControls(child);

                child = NativeMethods.GetWindow(child, NativeMethods.GW_HWNDNEXT);
            }
        }

        /// <summary>
        /// Unsubscribes before updating, so the dialog's controls are initialised once per
        /// subscription.
        /// </summary>
        private void Dialog_InitDialog(object sender, EventArgs e)
        {
            INativeDialog control = (INativeDialog)sender;

            control.InitDialog -= new EventHandler(this.Dialog_InitDialog);

            UpdateDialogControls(control.Handle);
        }

        /// <summary>
        /// Completes the removal that OnWmDestroy deferred for native dialogs, using the extender's
        /// Handle as the key.
        /// </summary>
        private void Dialog_HandleDestroyed(object sender, EventArgs e)
        {
            IExtenderControl extender = sender as IExtenderControl;

            if (extender != null)
            {
                extender.HandleDestroyed -= new EventHandler(this.Dialog_HandleDestroyed);
                _handles.Remove(extender.Handle);
                extender.Dispose();
            }
        }

        /// <summary>
        /// Returns the live collection, so changes made by the provider show through it.
        /// </summary>
        public HandleObjectCollection Windows
        {
            get
            {
                return _handles;
            }
        }

        /// <summary>
        /// True from the creation of a non-child "#32770" until that window's WM_DESTROY.
        /// </summary>
        public bool DialogActive
        {
            get
            {
                return (_dialogHwnd != IntPtr.Zero);
            }
        }
        
        internal enum HookMode
        {
            Manual = 0,
            Automatic = 1
        }

		internal enum DialogType 
        {
			Invalid = 0,
			ChildDialog = 1,
			ModalDialog = 2,
			CommonDialog = 3,
			SystemDialog = 4
		}

        private HandleObjectCollection _handles;
        private NativeMethods.EnumThreadWindowsDelegate _enumThreadWindows;
        private HookCallWndProcEvent _hookCallWndProcEvent;
        private IWindowHook _hookTarget;
		private HookMode _hookMode;
		private DialogType _dialogType = DialogType.Invalid;
		/// <summary>
		/// Handle of the active top-level dialog, or IntPtr.Zero when none is active; it controls
		/// routing in OnWmCreate.
		/// </summary>
		private IntPtr _dialogHwnd = IntPtr.Zero;
        private char[] _className;
        private char[] _moduleName;
        private bool _disposed = false;
		private bool _parentCreated = false;
		/// <summary>
		/// Buffer sizes in characters; the native calls are given one less than these.
		/// </summary>
		private const int MAX_CLASSNAME = 512;
		private const int MAX_MODULENAME = 256;
    }
}
