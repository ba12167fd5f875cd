/*
 * Static wrapper over the exports of the native ssapihook.dll module. Initialize loads the library
 * once per process under a lock and then passes a flag set to ssapihook_1. Most other methods
 * forward to further exports only when the library has been loaded, so calls made before
 * Initialize are skipped without error. The active flag mask is kept per thread, while the loaded
 * flag is shared by all threads. BroadcastSystemEvent locates the hidden SystemEvents window once,
 * by reflection or by a window search, and posts a message to it so listeners repaint.
 */
using Microsoft.Win32;
using TelsaNex.UI.Interop;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace TelsaNex.UI
{
    internal sealed class HookManager : NativeConstants
    {
        private static object _synchObject = new object();
        /// <summary>
        /// Found lazily on the first broadcast and then kept; if both lookups fail it stays zero
        /// and the lookup is retried on the next call.
        /// </summary>
        private static IntPtr _eventWindow = IntPtr.Zero;       // static obj handle to SystemEvents, used to send status broadcast message

        private static bool _dllLoaded = false;

        /// <summary>
        /// Each thread keeps its own mask, so EnableSystemHooks and RestoreSystemHooks on one
        /// thread do not change what HookMask returns on another.
        /// </summary>
        [ThreadStatic]
        private static HookApiFlags _hookMask = HookApiFlags.NONE;

        /// <summary>
        /// The library is loaded at most once per process, but every call still resets this
        /// thread's mask and sends the flags to native code again.
        /// </summary>
        internal static bool Initialize(HookApiFlags flags, string dllPath)
        {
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
                // On 64-bit the COMMDLG flag is always removed before reaching native code; other
                // flags pass unchanged.
                flags &= ~HookApiFlags.COMMDLG;
            }
            return NativeMethods.ssapihook_1((int)flags);
        }

        /// <summary>
        /// Returns whether the library had been loaded, and calls ssapihook_2 only then. The loaded
        /// flag is not cleared, so IsInitialized stays true afterwards.
        /// </summary>
        internal static bool Shutdown()
        {
            bool rv;
            lock (_synchObject)
            {
                if (_dllLoaded)
                {
                    _hookMask = HookApiFlags.NONE;
                    NativeMethods.ssapihook_2();
                }
                rv = _dllLoaded;
            }
            return rv;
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
            // Double-checked test: the outer check skips the lock once the window is known, the
            // inner one stops two threads both doing the lookup.
            if (_eventWindow == IntPtr.Zero)
            {
                lock (_synchObject)
                {
                    if (_eventWindow == IntPtr.Zero)
                    {
                        try
                        {                           
                            // Reads the private static SystemEvents instance and its private
                            // window handle by reflection; any exception, such as a missing field
                            // or an instance not yet created, is swallowed and leaves the handle
                            // at zero.
                            Type sysEvent = typeof(SystemEvents).Assembly.GetType("Microsoft.Win32.SystemEvents");
                            // SystemEvents.systemEvents is private static
                            object systemEvents = sysEvent.InvokeMember("systemEvents", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField, null, null, null);
                            // SystemEvents.windowHandle is private
                            _eventWindow = (IntPtr)sysEvent.InvokeMember("windowHandle", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, systemEvents, null);
                        }
                        catch { }

                        if (_eventWindow == IntPtr.Zero)
                        {
                            // try searching explicitly
                            _eventWindow = GetBroadcastEventWindow();
                        }
                    }
                }
            }
            if (_eventWindow != IntPtr.Zero)
            {   // Broadcast status changes, so that controls can update their visual style.
                // PostMessageW queues the message and returns without waiting, with zero wParam
                // and lParam.
                NativeMethods.PostMessageW(_eventWindow, message, IntPtr.Zero, IntPtr.Zero);
           }
        }

        internal static IntPtr GetBroadcastEventWindow()
        {
            IntPtr hWnd = IntPtr.Zero;
            for (int i = 0; i < 8; i++)
            {
                string imageRuntimeVersion = typeof(Form).Assembly.ImageRuntimeVersion;
                string windowName;
                if (imageRuntimeVersion.StartsWith("v2", StringComparison.OrdinalIgnoreCase))
                {
                    windowName = string.Format(CultureInfo.InvariantCulture,
                        ".NET-BroadcastEventWindow.{0}.{1}.{2}",
                         new object[] { "2.0.0.0", Convert.ToString(AppDomain.CurrentDomain.GetHashCode(), 16), 0 });
                }
                else
                {
                    windowName = string.Format(CultureInfo.InvariantCulture,
                        ".NET-BroadcastEventWindow.{0}.{1}.{2}",
                         new object[] { "4.0.0.0", Convert.ToString(AppDomain.CurrentDomain.GetHashCode(), 16), 0 });
                }
                hWnd = NativeMethods.FindWindowExW(IntPtr.Zero, IntPtr.Zero, windowName, IntPtr.Zero);
                if (hWnd != IntPtr.Zero)
                {
                    break;
                }
            }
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

        /// <summary>
        /// These hook toggles do nothing until Initialize has loaded the library.
        /// </summary>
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

        /// <summary>
        /// Uses the native module's value when the library is loaded, otherwise asks the system
        /// directly.
        /// </summary>
        internal static int GetRealSystemMetrics(int nIndex)
        {
            if (_dllLoaded)
            {
                return NativeMethods.ssapihook_14(nIndex);   // for scroll bar width only
            }
            return NativeMethods.GetSystemMetrics(nIndex);
        }

        internal static void HookScrollBars(IExtenderControl control)
        {
            // Skipped without error when the control has no handle yet or the library is not
            // loaded.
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

        /// <summary>
        /// Returns the previous mask so the caller can later pass it to RestoreSystemHooks.
        /// Example: with mask A, enabling B stores A|B and returns A; disabling B from A|B stores
        /// A. This thread's mask is updated even when the library is not loaded; only the native
        /// call is skipped.
        /// </summary>
        internal static HookApiFlags EnableSystemHooks(HookApiFlags flags, bool enabled)
        {
            HookApiFlags oldFlags = _hookMask;
            HookApiFlags combine = oldFlags;
            if (enabled)
            {
                combine |= flags;
            }
            else
            {
                combine &= (~flags);
            }
            _hookMask = combine;

            if (_dllLoaded)
            {
                NativeMethods.ssapihook_3((int)combine);
            }

            return oldFlags;
        }
        /// <summary>
        /// Replaces the mask outright instead of combining it with the current one.
        /// </summary>
        internal static void RestoreSystemHooks(HookApiFlags flags)
        {
            _hookMask = flags;
            if (_dllLoaded)
            {
                NativeMethods.ssapihook_3((int)flags);
            }
        }
    }
}
