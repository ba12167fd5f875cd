/*
 * Wraps a native font handle and records whether the handle is borrowed, in which case it is never
 * deleted. Handles made from a managed Font are owned and are deleted on Dispose or finalization.
 * Handles passed in directly, or taken from the stock GUI font, are not. Three shared instances
 * are built once in the static constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	internal sealed class GDIFont : IDisposable, ICloneable
	{
		#region Class Data Members

		private IntPtr	_handle;
		/// <summary>
		/// True when this instance does not own the handle, which must then never be passed to
		/// DeleteObject.
		/// </summary>
		private bool	_assigned;
		private bool	_disposed;

		private static GDIFont	_defaultControl;
		private static GDIFont	_defaultGUI;
		private static GDIFont	_defaultMenuFont;

		#endregion

		static GDIFont()
		{
			_defaultGUI			= new GDIFont(NativeMethods.GetStockObject(17));
			_defaultControl		= new GDIFont(SystemFonts.DefaultFont);
			_defaultMenuFont	= new GDIFont(SystemInformation.MenuFont);
		}

		private GDIFont(GDIFont font)
		{
			// A borrowed handle is shared with the source; an owned handle is copied into a new
			// native font that this instance owns.
			_handle		= font._handle;
			_assigned	= font._assigned;

			if (!_assigned && _handle != IntPtr.Zero)
			{
				try
				{
					using (Font managed = Font.FromHfont(font._handle))
						_handle	= managed.ToHfont();
				}
				catch
				{
					_handle		= NativeMethods.GetStockObject(17);
					_assigned	= true;
				}
			}
		}

		public GDIFont(IntPtr handle)
		{
			_handle	 = handle;
			_assigned = true;
		}

		public GDIFont(Font font)
		{
			try 
			{
				_handle	= font.ToHfont();
			} 
			catch
			{
				// If conversion fails, this falls back to the same stock font that backs
				// DefaultGUIFont and marks it borrowed so it is never deleted.
				_handle	= NativeMethods.GetStockObject(17);

				if (_handle != IntPtr.Zero)
					_assigned = true;
			}
		}

		public GDIFont(string familyName, float emSize, FontStyle style)
		{
			try 
			{
				using (Font font = new Font(familyName, emSize, style))
					_handle	= font.ToHfont();
			} 
			catch
			{
				_handle	= NativeMethods.GetStockObject(17);

				if (_handle != IntPtr.Zero)
					_assigned = true;
			}
		}

		~GDIFont()
		{
			Dispose(false);
		}

		#region IDisposable Implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Dispose(bool disposing)
		{
			if (!disposing)
			{
				if (!_assigned && _handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);

				return;
			}
		
			if (!_disposed)
			{
				if (!_assigned && _handle != IntPtr.Zero)
					NativeMethods.DeleteObject(_handle);
			
				_handle		= IntPtr.Zero;
				_disposed	= true;
			}
		}

		#endregion
		#region ICloneable Implementation

		public object Clone()
		{
			return new GDIFont(this);
		}

		#endregion
		#region System Properties

		public bool IsDisposed
		{
			get
			{
				return _disposed;
			}
		}

		public IntPtr Handle
		{
			get
			{
				return _handle;
			}
		}

		public static GDIFont DefaultMenuFont
		{
			get
			{
				return _defaultMenuFont;
			}
		}

		public static GDIFont DefaultGUIFont
		{
			get
			{
				return _defaultGUI;
			}
		}

		public static GDIFont DefaultControlFont
		{
			get
			{
				return _defaultControl;
			}
		}
		#endregion
	}
}
