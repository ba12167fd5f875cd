/*
 * Hands out one cached theme handle per control class, kept in a static array indexed by the class
 * value and filled lazily on first request. When visual styles are on, a slot holds a real handle
 * opened for the class name. When they are off, it holds a placeholder that carries the class and
 * a non-zero value but opens nothing. A system event marks the cache dirty when the visual style
 * setting changes, and the next request replaces every filled slot to match the new state before
 * it returns. Handles stay open until a refresh replaces them.
 */
using System;

using Microsoft.Win32;

using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	/// <summary>
	/// Provides access to theme handles for XP styled components so that
	/// they can be used more easily by legacy drawing interfaces (GDI +, GDI32, User32).
	/// </summary>
	/// <remarks>This class provides as-is access to the theme handle.  It does not enforce
	/// resource cleanup.  Developers are responsible for keeping the handle open while it
	/// is required in their applications.  Once it is no longer needed, the theme handle
	/// should be closed by a call to <see cref="NativeMethods.CloseThemeData"/>.</remarks>
	internal sealed class UxThemeHandles
	{
		#region Constants

		/// <summary>
		/// Size of the cache array. It must equal the number of class names and cover every
		/// ThemeClass value that is used as an index.
		/// </summary>
		private const int MAX_THEME_HANDLES			= 19;

		#endregion

		#region Handle Definitions

		internal sealed class ThemeHandle : IThemeHandle, IDisposable
		{
			/// <summary>
			/// Order matters: the entry at position n is the name opened for the ThemeClass whose
			/// integer value is n, so this list and the enum must change together.
			/// </summary>
			private static string[] _classNames = new string[] {
				"BUTTON", "COMBOBOX", "LISTBOX", "HEADER", "LISTVIEW", "MENU", "MENUBAND", "PAGE", "PROGRESS",
				"REBAR", "SCROLLBAR", "SPIN", "STATUS", "TAB", "EDIT", "TOOLBAR", "TRACKBAR", "TREEVIEW", "WINDOW"
			};

			private IntPtr _handle;
			private ThemeClass _class;
			private bool _disposed;

			internal ThemeHandle(ThemeClass themeClass)
			{
				_class	= themeClass;
				// A zero window handle opens theme data by class name alone, without tying it to a
				// window. The result is zero if the class cannot be opened, and the zero checks in
				// Dispose then skip the close.
				_handle	= NativeMethods.OpenThemeData(IntPtr.Zero, _classNames[(int) themeClass]);
			}

			~ThemeHandle()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			internal void Dispose(bool disposing)
			{
				if (!disposing)
				{
					if (_handle != IntPtr.Zero)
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

			public ThemeClass Class
			{
				get { return _class; }
			}

			public IntPtr Handle
			{
				get { return _handle; }
			}
		}

		internal sealed class PseudoHandle : IThemeHandle, IDisposable
		{
			private IntPtr _handle;
			private ThemeClass _class;
			private bool _disposed;

			internal PseudoHandle(ThemeClass themeClass)
			{
				_class	= themeClass;
				// This value is never passed to the theme API. It only gives each class a non-zero
				// handle while styles are off.
				_handle	= new IntPtr(0x1000 + themeClass.GetHashCode());
			}

			~PseudoHandle()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			internal void Dispose(bool disposing)
			{
				// Nothing native was opened, so the finalizer path has nothing to release.
				if (disposing && !_disposed)
				{
					_handle = IntPtr.Zero;
					_disposed = true;
				}
			}

			public ThemeClass Class
			{
				get { return _class; }
			}

			public IntPtr Handle
			{
				get { return _handle; }
			}
		}

		#endregion

		#region Interfaces

		internal interface IThemeHandle : IDisposable
		{
			ThemeClass Class { get; }
			IntPtr Handle { get; }
		}

		#endregion

		#region Managed Interface to UxTheme

		private static IThemeHandle[] _handles;
		private static object _synchObject;
		private static bool _cacheDirty;

		/// <summary>
		/// GetHandle and RefreshCache read this to choose which kind of handle to create. It is
		/// written at startup and again on each visual style change.
		/// </summary>
		private static int _themeState; // 0 - disabled, 1- enabled

		static UxThemeHandles()
		{
			_synchObject	= new object();
			_handles		= new IThemeHandle[MAX_THEME_HANDLES];

			// When Platform.IsWinXPPlus is false, the theme API is never queried and styles count
			// as off, so every slot gets a placeholder.
			if (Platform.IsWinXPPlus)
			{
				_themeState = NativeMethods.IsAppThemed() ? 1 : 0;
			}
			else
			{
				_themeState = 0;
			}

			// The handler is static and never removed, so the cache follows style changes for the
			// life of the process.
			SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(OnUserPreferenceChanged);
		}

		private static IThemeHandle GetHandle(ThemeClass themeClass)
		{
			// The rebuild runs here, on the requesting thread, not inside the system event. The
			// flag is cleared before the refresh, so a change reported meanwhile is kept.
			if (_cacheDirty)
			{
				_cacheDirty = false;
				RefreshCache();
			}

			// Each slot is created once, and later calls return the same object until a refresh
			// replaces it.
			if (_handles[(int) themeClass] == null)
			{
				lock (_synchObject)
				{
					// Checked again under the lock, so two threads never both open the slot.
					if (_handles[(int) themeClass] == null)
					{
						if (_themeState == 1)
						{
							_handles[(int) themeClass] = new ThemeHandle(themeClass);
						}
						else
						{
							_handles[(int) themeClass] = new PseudoHandle(themeClass);
						}
					}
				}
			}

			return _handles[(int) themeClass];
		}

		private static void RefreshCache()
		{
			IThemeHandle handle;

			lock (_synchObject)
			{
				for (int i = 0; i < _handles.Length; i++)
				{
					// Each filled slot gets a new handle of the kind that matches the current
					// theme state. Empty slots stay empty and are opened later on demand.
					handle = _handles[i];

					if (handle != null)
					{
						if (_themeState == 1)
						{
							_handles[i] = new ThemeHandle(handle.Class);
						}
						else
						{
							_handles[i] = new PseudoHandle(handle.Class);
						}

						// The old handle is closed only after its slot already holds the new one.
						// A caller that kept the old object now holds a disposed handle, and a
						// ThemeHandle in that state reports zero.
						handle.Dispose();
					}
				}
			}
		}

		private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs ea)
		{
			// Other preference categories are ignored. The enabled state is read again here, and
			// the handles themselves are rebuilt on the next request.
			if (ea.Category == UserPreferenceCategory.VisualStyle)
			{
				if (Platform.IsWinXPPlus)
				{
					_themeState = NativeMethods.IsAppThemed() ? 1 : 0;
				}

				_cacheDirty = true;
			}
		}

		/// <summary>
		/// Reflects the theme handle for the native Button control.
		/// </summary>
		public static IThemeHandle Button
		{
			get { return GetHandle(ThemeClass.BUTTON); }
		}
		/// <summary>
		/// Reflects the theme handle for the native Combo box control.
		/// </summary>
		public static IThemeHandle ComboBox
		{
			get { return GetHandle(ThemeClass.COMBOBOX); }
		}
		/// <summary>
		/// Reflects the theme handle for a list box.
		/// </summary>
		public static IThemeHandle ListBox
		{
			get { return GetHandle(ThemeClass.LISTBOX); }
		}
		/// <summary>
		/// Reflects the theme handle for a header.
		/// </summary>
		/// <remarks>This handle is used for header and column headings in the ListView control.</remarks>
		public static IThemeHandle Header
		{
			get { return GetHandle(ThemeClass.HEADER); }
		}
		/// <summary>
		/// Reflects the theme handle for a ListView.
		/// </summary>
		public static IThemeHandle ListView
		{
			get { return GetHandle(ThemeClass.LISTVIEW); }
		}
		/// <summary>
		/// Reflects the theme handle for a menu.
		/// </summary>
		public static IThemeHandle Menu
		{
			get { return GetHandle(ThemeClass.MENU); }
		}
		/// <summary>
		/// Reflects the theme handle for the band portion of a menu.
		/// </summary>
		public static IThemeHandle MenuBand
		{
			get { return GetHandle(ThemeClass.MENUBAND); }
		}
		/// <summary>
		/// Reflects the theme handle for a page.
		/// </summary>
		/// <remarks>This handle is used by scrollable pagers such as paging toolbars.</remarks>
		public static IThemeHandle Page
		{
			get { return GetHandle(ThemeClass.PAGE); }
		}
		/// <summary>
		/// Reflects the theme handle for a progress bar.
		/// </summary>
		public static IThemeHandle ProgressBar
		{
			get { return GetHandle(ThemeClass.PROGRESS); }
		}
		/// <summary>
		/// Reflects the theme handle for a rebar.
		/// </summary>
		/// <remarks>This handle is used by rebars and coolbars.</remarks>
		public static IThemeHandle Rebar
		{
			get { return GetHandle(ThemeClass.REBAR); }
		}
		/// <summary>
		/// Reflects the theme handle for a scroll bar.
		/// </summary>
		public static IThemeHandle ScrollBar
		{
			get { return GetHandle(ThemeClass.SCROLLBAR); }
		}
		/// <summary>
		/// Reflects the theme handle for a spin box.
		/// </summary>
		/// <remarks>This handle is used by UpDown controls.</remarks>
		public static IThemeHandle Spin
		{
			get { return GetHandle(ThemeClass.SPIN); }
		}
		/// <summary>
		/// Reflects the theme handle for a status bar.
		/// </summary>
		public static IThemeHandle StatusBar
		{
			get { return GetHandle(ThemeClass.STATUS); }
		}
		/// <summary>
		/// Reflects the theme handle for a tab control.
		/// </summary>
		public static IThemeHandle TabControl
		{
			get { return GetHandle(ThemeClass.TAB); }
		}
		/// <summary>
		/// Reflects the theme handle for a text box.
		/// </summary>
		/// <remarks>This handle is used by TextBox and ComboBox controls.</remarks>
		public static IThemeHandle Edit
		{
			get { return GetHandle(ThemeClass.EDIT); }
		}
		/// <summary>
		/// Reflects the theme handle for a toolbar control.
		/// </summary>
		public static IThemeHandle Toolbar
		{
			get { return GetHandle(ThemeClass.TOOLBAR); }
		}
		/// <summary>
		/// Reflects the theme handle for a track bar.
		/// </summary>
		/// <remarks>This handle is used by TrackBar and Slider controls.</remarks>
		public static IThemeHandle TrackBar
		{
			get { return GetHandle(ThemeClass.TRACKBAR); }
		}
		/// <summary>
		/// Reflects the theme handle for a tree view.
		/// </summary>
		public static IThemeHandle TreeView
		{
			get { return GetHandle(ThemeClass.TREEVIEW); }
		}
		/// <summary>
		/// Reflects the theme handle for a window.
		/// </summary>
		/// <remarks>This handle is used by the native Win32 message box.</remarks>
		public static IThemeHandle Window
		{
			get { return GetHandle(ThemeClass.WINDOW); }
		}

		#endregion
	}

}
