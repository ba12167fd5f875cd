/*
 * Keeps one lazily created theme handle per theme class in a static array and hands it out through
 * the static properties at the bottom. Each property calls GetHandle, which builds a real
 * ThemeHandle from the theme API when the application is themed, or a PseudoHandle carrying a
 * fixed non-zero value when it is not. A system visual style change only updates _themeState and
 * marks the cache dirty, and the next GetHandle call rebuilds every slot already in use. Creation
 * and rebuilding are serialised on _synchObject.
 */
using System;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using Microsoft.Win32;

namespace TelsaNex.UI
{
    /// <summary>
    /// Caches theme handles for each theme class.
    /// </summary>
    internal sealed class UxThemeHandles
    {
        /// <summary>
        /// One slot per theme class, indexed by the ThemeClass value cast to int; a slot stays null
        /// until its class is first requested.
        /// </summary>
        private static IThemeHandle[] _handles;
        private static object _synchObject;
        /// <summary>
        /// Set by the preference handler and cleared by the next GetHandle call, which then
        /// rebuilds the cache.
        /// </summary>
        private static bool _cacheDirty;
        /// <summary>
        /// Holds STATE_THEMED or STATE_NOTTHEMED and decides which handle type GetHandle and
        /// RefreshCache create.
        /// </summary>
        private static int _themeState;

        public UxThemeHandles()
        {
        }

        /// <summary>
        /// Reads the theme state once before any handle is requested; platforms older than XP are
        /// always treated as not themed.
        /// </summary>
        static UxThemeHandles()
        {
            _synchObject = new object();
            _handles = new IThemeHandle[MAX_THEME_HANDLES];

            if (Platform.IsWinXPPlus)
            {
                _themeState = NativeMethods.IsAppThemed() ? STATE_THEMED : STATE_NOTTHEMED;
            }
            else
            {
                _themeState = STATE_NOTTHEMED;
            }

            // The subscription is static, so the handler stays registered for the life of the
            // process.
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(OnUserPreferenceChanged);
        }

        private static IThemeHandle GetHandle(ThemeClass themeClass)
        {
            // The flag is cleared before the rebuild so that following calls do not trigger it
            // again.
            if (_cacheDirty)
            {
                _cacheDirty = false;
                RefreshCache();
            }

            if (_handles[(int)themeClass] == null)
            {
                lock (_synchObject)
                {
                    // The slot is checked again under the lock because another thread may have
                    // filled it while this one waited.
                    if (_handles[(int)themeClass] == null && _themeState == STATE_THEMED)
                    {
                        _handles[(int)themeClass] = new ThemeHandle(themeClass);
                    }
                    else if (_handles[(int)themeClass] == null)
                    {
                        _handles[(int)themeClass] = new PseudoHandle(themeClass);
                    }
                }
            }

            return _handles[(int)themeClass];
        }

        /// <summary>
        /// Only slots that already hold a handle are rebuilt; empty slots stay null and are filled
        /// lazily with the current state later.
        /// </summary>
        private static void RefreshCache()
        {
            lock (_synchObject)
            {
                for (int i = 0; i < _handles.Length; i++)
                {
                    IThemeHandle h = _handles[i];
                    if (h != null)
                    {
                        if (_themeState == STATE_THEMED)
                        {
                            _handles[i] = new ThemeHandle(h.Class);
                        }
                        else
                        {
                            _handles[i] = new PseudoHandle(h.Class);
                        }

                        // The old handle is disposed only after its replacement is stored, so the
                        // slot never holds a disposed handle.
                        h.Dispose();
                    }
                }
            }
        }

        private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs ea)
        {
            if (ea.Category == UserPreferenceCategory.VisualStyle)
            {
                // We need to refresh the cache in a lazy manner, because this event is not safe to call
                // OpenThemeData in, as it can deadlock with GDI+.

                if (Platform.IsWinXPPlus)
                {
                    _themeState = NativeMethods.IsAppThemed() ? STATE_THEMED : STATE_NOTTHEMED;
                }

                // No handles are reopened here; the next GetHandle call performs the rebuild.
                _cacheDirty = true;
            }
        }

        #region IThemeHandle interface

        /// <summary>
        /// Internal interface for Theme API functions
        /// </summary>
        internal interface IThemeHandle : IDisposable
        {
            ThemeClass Class { get; }
            IntPtr     Handle { get; }
        }

        #endregion

        #region Implementation classes

        internal sealed class ThemeHandle : IThemeHandle
        {
            #region Public Members

            internal ThemeHandle(ThemeClass themeClass)
            {
                _class = themeClass;
                // The theme data is opened without a window, using the class name found at the
                // class's index in _classNames.
                _handle = NativeMethods.OpenThemeData(IntPtr.Zero, _classNames[(int)themeClass]);
            }

            #endregion

            #region IDisposable Implementation

            ~ThemeHandle()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The finalizer path only closes the native handle; the explicit path also zeroes it
            /// and sets _disposed, so a second Dispose call does nothing.
            /// </summary>
            internal void Dispose(bool disposing)
            {
                if (!disposing)
                {
                    if(_handle != IntPtr.Zero)
                    {
                        NativeMethods.CloseThemeData(_handle);
                    }
                }
                else if (!_disposed)
                {
                    if (_handle != IntPtr.Zero)
                    {
                        NativeMethods.CloseThemeData(_handle);
                        _handle = IntPtr.Zero;
                    }

                    _disposed = true;
                }
            }

            #endregion

            #region Properties

            public ThemeClass Class
            {
                get { return _class; }
            }

            public IntPtr Handle
            {
                get { return _handle; }
            }
            #endregion

            #region Private Members

            /// <summary>
            /// Looked up by the ThemeClass value cast to int, so the order of these names must
            /// match the order of the enum values.
            /// </summary>
            private static string[] _classNames = new string[] {
                "BUTTON",
                "COMBOBOX",
                "LISTBOX",
                "HEADER",
                "LISTVIEW",
                "MENU",
                "MENUBAND",
                "PAGE",
                "PROGRESS",
                "REBAR",
                "SCROLLBAR",
                "SPIN",
                "STATUS",
                "TAB",
                "EDIT",
                "TOOLBAR",
                "TRACKBAR",
                "TREEVIEW",
                "WINDOW" };

            private IntPtr _handle;
            private ThemeClass _class;
            private bool _disposed;

            #endregion
        }

        internal sealed class PseudoHandle : IThemeHandle
        {
            #region Public Members

            internal PseudoHandle(ThemeClass themeClass)
            {
                _class  = themeClass;
                // No theme resource is opened here; the handle is just a marker value, for example
                // a hash code of 3 gives 4099.
                _handle = new IntPtr(PSEUDO_HANDLE_BASE + themeClass.GetHashCode());
            }

            #endregion

            #region IDisposable Implementation

            ~PseudoHandle()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only an explicit Dispose clears the marker value, because there is no native
            /// resource to release.
            /// </summary>
            internal void Dispose(bool disposing)
            {
                if (disposing && !_disposed)
                {
                    _handle = IntPtr.Zero;
                    _disposed = true;
                }
            }

            #endregion

            #region Properties

            public ThemeClass Class
            {
                get { return _class; }
            }

            public IntPtr Handle
            {
                get { return _handle; }
            }
            #endregion

            #region Private Members

            private IntPtr _handle;
            private ThemeClass _class;
            private bool _disposed;

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each property returns the cached instance for its class, so repeated reads give the same
        /// object until a visual style change rebuilds the cache.
        /// </summary>
        public static IThemeHandle Button
        {
            get { return GetHandle(ThemeClass.BUTTON); }
        }

        public static IThemeHandle ComboBox
        {
            get { return GetHandle(ThemeClass.COMBOBOX); }
        }

        public static IThemeHandle ListBox
        {
            get { return GetHandle(ThemeClass.LISTBOX); }
        }

        public static IThemeHandle Header
        {
            get { return GetHandle(ThemeClass.HEADER); }
        }

        public static IThemeHandle ListView
        {
            get { return GetHandle(ThemeClass.LISTVIEW); }
        }

        public static IThemeHandle Menu
        {
            get { return GetHandle(ThemeClass.MENU); }
        }

        public static IThemeHandle MenuBand
        {
            get { return GetHandle(ThemeClass.MENUBAND); }
        }

        public static IThemeHandle Page
        {
            get { return GetHandle(ThemeClass.PAGE); }
        }

        public static IThemeHandle ProgressBar
        {
            get { return GetHandle(ThemeClass.PROGRESS); }
        }

        public static IThemeHandle Rebar
        {
            get { return GetHandle(ThemeClass.REBAR); }
        }

        public static IThemeHandle ScrollBar
        {
            get { return GetHandle(ThemeClass.SCROLLBAR); }
        }

        public static IThemeHandle Spin
        {
            get { return GetHandle(ThemeClass.SPIN); }
        }

        public static IThemeHandle StatusBar
        {
            get { return GetHandle(ThemeClass.STATUS); }
        }

        public static IThemeHandle TabControl
        {
            get { return GetHandle(ThemeClass.TAB); }
        }

        public static IThemeHandle Edit
        {
            get { return GetHandle(ThemeClass.EDIT); }
        }

        public static IThemeHandle Toolbar
        {
            get { return GetHandle(ThemeClass.TOOLBAR); }
        }

        public static IThemeHandle TrackBar
        {
            get { return GetHandle(ThemeClass.TRACKBAR); }
        }

        public static IThemeHandle TreeView
        {
            get { return GetHandle(ThemeClass.TREEVIEW); }
        }

        public static IThemeHandle Window
        {
            get { return GetHandle(ThemeClass.WINDOW); }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Sizes the cache array and equals the 19 entries in _classNames.
        /// </summary>
        private const int MAX_THEME_HANDLES = 19;
        private const int STATE_NOTTHEMED = 0;
        private const int STATE_THEMED = 1;
        /// <summary>
        /// Base offset that keeps pseudo handle values away from zero.
        /// </summary>
        private const int PSEUDO_HANDLE_BASE = 4096;
        #endregion
    }
}
