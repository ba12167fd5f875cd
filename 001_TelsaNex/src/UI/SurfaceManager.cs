/*
 * Hands out drawing surfaces: either one reusable 256 by 256 GDISurface per thread, resized on
 * request, or a fresh surface that the caller owns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal sealed class SurfaceManager
	{
		[ThreadStatic]
		private static GDISurface _cachedSurface;

		private static readonly object _synchObject;

		static SurfaceManager()
		{
			_synchObject			= new object();
		}

		#region Public Methods
		internal static void Initialize()
		{
			lock(_synchObject)
			{
				if(_cachedSurface == null)
				{
					_cachedSurface	= new GDISurface(new Size(256, 256));
				}
			}
		}
		/// <summary>
		/// Initialize must run first on the same thread. Every call returns the same instance, so a
		/// caller must finish with it before asking again.
		/// </summary>
		internal static GDISurface GetSurface(Size bufferSize)
		{
			_cachedSurface.Size		= bufferSize;
			_cachedSurface.ResetClip();
			return _cachedSurface;
		}
		internal static GDISurface CreateSurface(Size bufferSize)
		{
			return new GDISurface(bufferSize);
		}
		internal static void Dispose()
		{
			if(_cachedSurface != null)
			{
				_cachedSurface.Dispose();
				_cachedSurface		= null;
			}
		}
		#endregion
	}
}
