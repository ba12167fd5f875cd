/*
 * Keeps one reusable GDISurface per thread. Initialize must run on a thread before GetSurface is
 * called there. GetSurface resizes and unclips that same instance, so a surface obtained earlier
 * must not be kept across another call.
 */
#region Using directives

using System;
using System.Drawing;


using TelsaNex.Drawing;

#endregion

namespace TelsaNex.UI
{
	internal sealed class SurfaceManager
	{
		#region Class Data Members

		[ThreadStatic]
		private static GDISurface	_cachedSurface;
		private static readonly object		_synchObject = new Object();

		#endregion
		#region General Methods

		public SurfaceManager()
		{
		}

		internal static void Initialize()
		{
			lock(_synchObject)
			{
				if (_cachedSurface == null)
					_cachedSurface = new GDISurface(new Size(256, 256));
			}
		}
		
		internal static GDISurface GetSurface(Size bufferSize)
		{
			_cachedSurface.Size = bufferSize;
			_cachedSurface.ResetClip();
			return _cachedSurface;
		}

		internal static GDISurface CreateSurface(Size bufferSize)
		{
			return new GDISurface(bufferSize);
		}

		/// <summary>
		/// Disposes only the calling thread's surface.
		/// </summary>
		internal static void Dispose()
		{
			if (_cachedSurface != null)
			{
				_cachedSurface.Dispose();
				_cachedSurface = null;
			}
		}
		#endregion
	}
}
