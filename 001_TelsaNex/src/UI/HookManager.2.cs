/*
 * Wraps a native hook library that is loaded once per process, and tracks which system hooks are
 * on for the current thread. Initialize loads the library under a lock and passes the wanted hooks
 * to it; the Enable and Hook methods then forward to the library only when it has been loaded, and
 * quietly do nothing otherwise. The hook mask is thread-static, so each thread sees its own mask,
 * which starts at NONE. EnableSystemHooks returns the earlier mask, which a caller can later hand
 * back to RestoreSystemHooks. BroadcastSystemEvent finds the .NET system-events window once and
 * posts messages to it.
 */
using TelsaNex.UI.Interop;
using System;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Windows.Forms;

namespace TelsaNex.UI
{
    internal sealed class HookManager
    {
        /// <summary>
        /// Guards loading, shutting down and the lookup of the event window across threads.
        /// </summary>
        private static object _synchObject = new object();
        private static IntPtr _eventWindow;
        private static bool _dllLoaded;
        [ThreadStatic]
        private static HookApiFlags _hookMask;

        // Methods
        internal static bool Initialize(HookApiFlags flags, string dllPath)
        {
            // The lock together with the flag makes the library load at most once, even when
            // several threads initialize together.
            lock (_synchObject)
            {
                if (!_dllLoaded)
                {
                    NativeHelper.LoadLibrary("ssapihook.dll", dllPath);
                    _dllLoaded = true;
                }
            }
            _hookMask = HookApiFlags.NONE;
            if (Platform.Is64Bit)
            {
                // This while 64bit is not supported
                flags = flags & ~HookApiFlags.ListBox;
            }
            // The flags go only to the native call; the managed mask stays NONE until
            // EnableSystemHooks or RestoreSystemHooks sets it.
            return NativeMethods.ssapihook_1((int)flags);
        }

        internal static bool Shutdown()
        {
            bool flag;
            lock (_synchObject)
            {
                if (_dllLoaded)
                {
                    _hookMask = HookApiFlags.NONE;
                    NativeMethods.ssapihook_2();
                }
                // Returns whether the library had been loaded, so false means there was nothing to
                // shut down.
                flag = _dllLoaded;
            }
            return flag;
        }

        internal static bool HookCallWndProc(HookCallWndProcEvent handler)
        {
            return NativeMethods.ssapihook_4(handler);
        }

        internal static bool UnHookCallWndProc()
        {
            return NativeMethods.ssapihook_5();
        }

        internal static bool HookAPIProc(ref APIHOOKHANDLER handler)
        {
            return NativeMethods.ssapihook_6(ref handler);
        }

        internal static void UnHookAPIProc()
        {
            _hookMask = HookApiFlags.NONE;
            NativeMethods.ssapihook_7();
        }

        internal static void BroadcastSystemEvent(uint message)
        {
            // Double-checked: the unlocked test skips the lock once the handle is known, and the
            // locked test stops two threads from looking it up twice.
            if (_eventWindow == IntPtr.Zero)
            {
                lock (_synchObject)
                {
                    if (_eventWindow == IntPtr.Zero)
                    {
                        try
                        {
                            Type systemEventType = typeof(Microsoft.Win32.SystemEvents).Assembly.GetType("Microsoft.Win32.SystemEvents");
                            // Reads the non-public static systemEvents field and then its
                            // windowHandle field; any failure is swallowed and the class-name
                            // lookup below is used instead.
                            var systemEvents = systemEventType.InvokeMember("systemEvents", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField, null, null, null);
                            _eventWindow = (IntPtr)systemEventType.InvokeMember("windowHandle", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, systemEvents, null);
                        }
                        catch
                        {
                        }
                        if (_eventWindow == IntPtr.Zero)
                        {
                            _eventWindow = HookManager.GetBroadcastEventWindow();
                        }
                    }
                }
            }
            // If neither lookup found a window, the message is dropped without an error.
            if (_eventWindow != IntPtr.Zero)
            {
                NativeMethods.PostMessageW(_eventWindow, message, IntPtr.Zero, IntPtr.Zero);
            }
        }

        internal static IntPtr GetBroadcastEventWindow()
        {
            IntPtr hWnd = IntPtr.Zero;
            int attempt = 0;            
            do
            {
                string shortVersion = typeof(Form).Assembly.ImageRuntimeVersion;
                String className;
                // The class name has the form .NET-BroadcastEventWindow.<version>.<AppDomain hash
                // in hex>.0; a hash of 255 with a v4 runtime gives
                // .NET-BroadcastEventWindow.4.0.0.0.ff.0.
                if (shortVersion.StartsWith("v2", StringComparison.OrdinalIgnoreCase))
                {
                    className = String.Format(CultureInfo.InvariantCulture, ".NET-BroadcastEventWindow.{0}.{1}.{2}", "2.0.0.0", Convert.ToString(AppDomain.CurrentDomain.GetHashCode(), 16), 0);
                }
                else
                {
                    className = String.Format(CultureInfo.InvariantCulture, ".NET-BroadcastEventWindow.{0}.{1}.{2}", "4.0.0.0", Convert.ToString(AppDomain.CurrentDomain.GetHashCode(), 16), 0);
                }
                // A top-level search by class name; the loop makes at most eight tries and returns
                // IntPtr.Zero if none succeeds.
                hWnd = NativeMethods.FindWindowExW(IntPtr.Zero, IntPtr.Zero, className, IntPtr.Zero);
                if (hWnd != IntPtr.Zero)
                {
                    break;
                }
                attempt++;
            }
            while (attempt < 8);
            return hWnd;
        }

        internal static void SetSystemColors(int[] lpColors)
        {
            NativeMethods.ssapihook_8(lpColors);
        }

        internal static void SetSystemMetrics(int nIndex, int value)
        {
            NativeMethods.ssapihook_9(nIndex, value);
        }

        internal static bool IsInitialized
        {
            get
            {
                return _dllLoaded;
            }
        }

        internal static HookApiFlags HookMask
        {
            get
            {
                return _hookMask;
            }
        }

        internal static void EnableDrawMenuBar(bool enabled)
        {
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_13(enabled);
            }
        }

        internal static void EnableListBoxHook(IntPtr hTheme, bool enabled)
        {
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_15(hTheme, enabled);
            }
        }

        internal static void EnableHeaderTextColorHook(IntPtr hTheme, int crTextColor, bool enabled)
        {
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_16(hTheme, crTextColor, enabled);
            }
        }

        internal static void EnableButtonTextColorHook(IntPtr hTheme, int crTextColor, bool enabled)
        {
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_17(hTheme, crTextColor, enabled);
            }
        }

        internal static int GetRealSystemMetrics(int nIndex)
        {
            if (_dllLoaded)
            {
                return NativeMethods.ssapihook_14(nIndex);
            }
            // Without the library the plain GetSystemMetrics value is returned.
            return NativeMethods.GetSystemMetrics(nIndex);
        }

        internal static void HookScrollBars(IExtenderControl control)
        {
            // Both a window handle and a loaded library are required; otherwise the call does
            // nothing.
            if (control.IsHandleCreated && _dllLoaded)
            {
                NativeMethods.ssapihook_11(control.Handle, true);
            }
        }

        internal static void UnHookScrollBars(IExtenderControl control)
        {
            if (control.IsHandleCreated && _dllLoaded)
            {
                NativeMethods.ssapihook_11(control.Handle, false);
            }
        }

        internal static void HookSystemDrawing(IExtenderControl control)
        {
            if (control.IsHandleCreated && _dllLoaded)
            {
                NativeMethods.ssapihook_12(control.Handle, true);
            }
        }

        internal static void UnHookSystemDrawing(IExtenderControl control)
        {
            if (control.IsHandleCreated && _dllLoaded)
            {
                NativeMethods.ssapihook_12(control.Handle, false);
            }
        }

        internal static HookApiFlags EnableSystemHooks(HookApiFlags flags, bool enabled)
        {
            HookApiFlags hookMask = HookApiFlags.NONE;
            // Keeps the earlier mask to return it; for an earlier mask A, enabling B stores A|B
            // and disabling B stores A without B, but A is returned either way.
            hookMask = HookManager._hookMask;
            HookApiFlags newHooks = hookMask;
            if (enabled)
            {
                newHooks |= flags;
            }
            else
            {
                newHooks &= ~flags;
            }
            HookManager._hookMask = newHooks;
            // The managed mask is updated even when the library is not loaded, so a later
            // RestoreSystemHooks still sees the value.
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_3((int)newHooks);
            }
            return hookMask;
        }

        internal static void RestoreSystemHooks(HookApiFlags flags)
        {
            // Sets the mask directly, without merging, which undoes an earlier EnableSystemHooks
            // when given its return value.
            _hookMask = flags;
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_3((int)flags);
            }
        }
    }
}
