/*
 * Reads the OS platform ID and version once, in the static constructor, through GetVersionExW, and
 * answers version questions by comparing those cached numbers. Theme and desktop composition state
 * are read at the same time and again on every UserPreferenceChanged event. Both queries run only
 * on NT 5.1 or later, and composition is queried only from major version 6. The version fields
 * themselves are set only once.
 */
using System;
using Microsoft.Win32;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal sealed class Platform
    {
        private const int VER_PLATFORM_WIN32s = 0;
        private const int VER_PLATFORM_WIN32_WINDOWS = 1;
        private const int VER_PLATFORM_WIN32_NT = 2;
        private static int _platformID;
        private static int _majorVer;
        private static int _minorVer;
        private static bool _appThemed;
        private static bool _dwmEnabled;

        static Platform()
        {
            NativeMethods.OSVERSIONINFO osvi = 
                new NativeMethods.OSVERSIONINFO();
            // GetVersionExW expects dwOSVersionInfoSize to hold the structure's size before the
            // call.
            osvi.dwOSVersionInfoSize = 
                System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFO));
            NativeMethods.GetVersionExW(ref osvi);
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

            _platformID = osvi.dwPlatformId;
            _majorVer = osvi.dwMajorVersion;
            _minorVer = osvi.dwMinorVersion;

            // 5.1 is the threshold. On 5.0, neither query runs and both flags keep their default
            // of false.
            if (_platformID == VER_PLATFORM_WIN32_NT)
            {
                if ((_majorVer > 5) || ((_majorVer == 5) && (_minorVer >= 1)))
                {
                    _appThemed = NativeMethods.IsAppThemed();
                    if (_majorVer >= 6)
                    {
                        NativeMethods.DwmIsCompositionEnabled(out _dwmEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the constructor's queries so IsAppThemed and IsDesktopCompositionEnabled follow
        /// changes to user settings while the process runs.
        /// </summary>
        private static void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (_platformID == VER_PLATFORM_WIN32_NT)
            {
                if ((_majorVer > 5) || ((_majorVer == 5) && (_minorVer >= 1)))
                {
                    _appThemed = NativeMethods.IsAppThemed();
                    if (_majorVer >= 6)
                    {
                        NativeMethods.DwmIsCompositionEnabled(out _dwmEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the platform ID is 1; on NT-family systems, where the ID is 2, it is
        /// false.
        /// </summary>
        public static bool IsWin32
        { 
            get { return _platformID == VER_PLATFORM_WIN32_WINDOWS; }
        }

        public static bool IsWin95
        { 
            get 
            {return (_platformID == VER_PLATFORM_WIN32_WINDOWS && 
                     _majorVer == 4 && 
                     _minorVer == 0);
            }
        }

		public static bool IsWin98
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_WINDOWS && 
					 _majorVer == 4 && 
					 _minorVer == 10);
			}
		}

		public static bool IsWinME
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_WINDOWS && 
				     _majorVer == 4 && 
				     _minorVer == 90);
			}
		}

		public static bool IsWinNT
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 _majorVer == 4 && 
					 _minorVer == 0);
			}
		}

		public static bool IsWin2000
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 _majorVer == 5 && 
					 _minorVer == 0);
			}
		}

		/// <summary>
		/// Matches any 5.x with a minor version of at least 1, so it is also true wherever
		/// IsWin2003 is true (5.2).
		/// </summary>
		public static bool IsWinXP
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 _majorVer == 5 && 
					 _minorVer >= 1);
			}
		}

		public static bool IsWin2003
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 _majorVer == 5 && 
					 _minorVer == 2);
			}
		}

		public static bool IsWinVista
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 _majorVer == 6 && 
					 _minorVer == 0);
			}
		}

		/// <summary>
		/// Uses the same 5.1 threshold as the theme queries. Version 6.0 passes on the major test
		/// alone, and 5.1 passes on the minor test.
		/// </summary>
		public static bool IsWinXPPlus
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 ((_majorVer > 5) || ((_majorVer == 5) && (_minorVer >= 1))));
			}
		}

		public static bool IsWinVistaPlus
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
					 (_majorVer >= 6));
			}
		}
        
	    public static bool IsWin70
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
				(_majorVer == 6 && _minorVer == 1));
			}
		}

		public static bool IsWin80
		{ 
			get 
			{return (_platformID == VER_PLATFORM_WIN32_NT && 
				(_majorVer == 6 && _minorVer == 2));
			}
		}

        /// <summary>
        /// Any NT version with major 5 or above, so 5.0 qualifies.
        /// </summary>
        public static bool IsWin2000Plus
        { 
            get { return (_platformID == VER_PLATFORM_WIN32_NT && !(_majorVer < 5)); }
        }

        public static bool IsAppThemed
        {
            get { return _appThemed; }
        }

        public static bool IsDesktopCompositionEnabled
        {
            get { return _dwmEnabled; }            
        }
        
        /// <summary>
        /// Decided by pointer size, 4 bytes against 8, so it describes the running process rather
        /// than the operating system.
        /// </summary>
        public static bool Is32Bit
        {
            get
            {
                return (IntPtr.Size <= 4);
            }
        }
        
        public static bool Is64Bit
        {
            get
            {
                return (IntPtr.Size > 4);
            }
        }

        public static int PlatformID
        { 
            get { return _platformID; }
        }

        public static int MajorVersion
        { 
            get { return _majorVer; }
        }

        public static int MinorVersion
        { 
            get { return _minorVer; }
        }
    }
}
