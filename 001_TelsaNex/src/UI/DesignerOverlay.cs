/*
 * Asks the Windows Forms designer's overlay service, found by reflection, to redraw screen areas
 * that cover a hosted control. Each public overload turns a control-relative area into the form
 * the service wants, gets the service from the control's Site, and invokes the matching
 * InvalidateOverlays overload, which takes either a Rectangle or a Region. The reflected type and
 * both methods are cached in static fields shared by every instance. The instance only holds the
 * control, and Dispose clears it.
 */
using lib = TelsaNex.UI.Interop;
using System;
using System.Reflection;
using System.Drawing;
using TelsaNex.Drawing;
using System.Windows.Forms;

namespace TelsaNex.UI
{
	/// <summary>
	/// If application built for framework 2.0, uses InvalidateOverlays in System.Design
	/// </summary>
	internal sealed class DesignerOverlay : IDisposable
	{
		/// <summary>
		/// Loaded from its assembly-qualified name by whichever lookup runs first; Type.GetType
		/// yields null when the assembly cannot be found, and then every overload does nothing.
		/// </summary>
		private static Type	 _overlayServiceType;
		/// <summary>
		/// Cached service overload taking a Rectangle, used by the two single-area overloads.
		/// </summary>
		private static MethodInfo _invalidateOverlaysRectMethod;
		/// <summary>
		/// Cached service overload taking a Region, used by the region-based overloads.
		/// </summary>
		private static MethodInfo _invalidateOverlaysRegionMethod;

		private Control _control;
		private bool _disposed;

		public DesignerOverlay(Control control)
		{
			_control = control;
		}

		~DesignerOverlay()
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
		/// Only the disposing path clears the control, so the finalizer call changes nothing.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			if (disposing && !_disposed)
			{
				_control = null;
				_disposed = true;
			}
		}
		#endregion

		public void InvalidateOverlays()
		{
			MethodInfo invalidateOverlaysMethod = GetInvalidateOverlaysRectMethod();

			if (invalidateOverlaysMethod != null)
			{
				Object overlayService = _control.Site.GetService(_overlayServiceType);
				
				if (overlayService != null)
				{
					// The client area keeps its size and only its origin moves to screen
					// coordinates, e.g. a 200x100 client whose origin is at screen (300,150) is
					// sent as (300,150,200,100).
					Rectangle bounds = _control.ClientRectangle;
					bounds.Location = _control.PointToScreen(bounds.Location);
					invalidateOverlaysMethod.Invoke(overlayService, new object[]{bounds});
				}
			}
		}

		public void InvalidateOverlays(RectangleX clip)
		{
			MethodInfo invalidateOverlaysMethod = GetInvalidateOverlaysRectMethod();

			if (invalidateOverlaysMethod != null)
			{
				Object overlayService = _control.Site.GetService(_overlayServiceType);
				
				if (overlayService != null)
				{
					// The clip is taken as client-relative, so only its location is mapped to the
					// screen.
					Rectangle bounds = new Rectangle(_control.PointToScreen(clip.Location), clip.Size);
					invalidateOverlaysMethod.Invoke(overlayService, new object[]{bounds});
				}
			}
		}

		public void InvalidateOverlays(RectangleX bounds, RectangleX client)
		{
			MethodInfo invalidateOverlaysMethod = GetInvalidateOverlaysRegionMethod();

			if (invalidateOverlaysMethod != null)
			{
				Object overlayService = _control.Site.GetService(_overlayServiceType);
				
				if (overlayService != null)
				{
					// The region is bounds minus client, which leaves the frame ring; e.g. bounds
					// (0,0,100,80) minus client (4,24,92,52) keeps the caption strip and borders.
					// Both rectangles are used as given, with no screen mapping.
					using(Region rgn = new Region(bounds))
					{
						rgn.Exclude(client);
						invalidateOverlaysMethod.Invoke(overlayService, new object[]{rgn});
					}
				}
			}
		}
	
		public void InvalidateOverlays(nint clipRegion)
		{
			MethodInfo invalidateOverlaysMethod = GetInvalidateOverlaysRegionMethod();

			if (invalidateOverlaysMethod != null)
			{
				Object overlayService = _control.Site.GetService(_overlayServiceType);
				
				if (overlayService != null)
				{
					Point pt = _control.PointToScreen(Point.Empty);
					// OffsetRgn shifts the caller's native region in place, so the handle stays
					// offset by the control's screen origin after this returns.
					lib.NativeMethods.OffsetRgn(clipRegion, pt.X, pt.Y);
					using (Region rgn = Region.FromHrgn(clipRegion))
					{
						invalidateOverlaysMethod.Invoke(overlayService, new object[]{rgn});
					}
				}
			}
		}

		/// <summary>
		/// Fills the cache lazily; while the type cannot be found, each call tries to load it
		/// again.
		/// </summary>
		private static MethodInfo GetInvalidateOverlaysRectMethod()
		{
			if (_invalidateOverlaysRectMethod == null) 
			{   
				if (_overlayServiceType == null)
				{
					_overlayServiceType = Type.GetType("System.Windows.Forms.Design.IOverlayService, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				}
				if (_overlayServiceType != null)
				{
					_invalidateOverlaysRectMethod = _overlayServiceType.GetMethod("InvalidateOverlays", new Type[] { typeof( Rectangle ) } );
				}
			}
			return _invalidateOverlaysRectMethod;
		}


		private static MethodInfo GetInvalidateOverlaysRegionMethod()
		{
			if (_invalidateOverlaysRegionMethod == null) 
			{   
				if (_overlayServiceType == null)
				{
					_overlayServiceType = Type.GetType("System.Windows.Forms.Design.IOverlayService, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				}
				if (_overlayServiceType != null)
				{
					_invalidateOverlaysRegionMethod = _overlayServiceType.GetMethod("InvalidateOverlays", new Type[] { typeof( Region ) } );
				}
			}
			return _invalidateOverlaysRegionMethod;
		}
	}

}
