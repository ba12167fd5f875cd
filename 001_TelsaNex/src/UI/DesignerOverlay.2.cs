/*
 * Asks the Windows Forms designer's overlay service to repaint its overlays over a control's area.
 * The service type and its two InvalidateOverlays overloads, one taking a Rectangle and one taking
 * a Region, are found by reflection and cached in static fields shared by all instances. Each
 * public overload converts the caller's area to the form its method takes and fetches the service
 * from the control's Site. It does nothing when the method or the service cannot be found.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	//==========================================================================
	internal sealed class DesignerOverlay : IDisposable
	{
		/// <summary>
		/// Null until the first lookup. It stays null when the design assembly cannot be resolved,
		/// and in that case each call retries the lookup.
		/// </summary>
		static Type _overlayServiceType;
		static MethodInfo _invalidateOverlaysRectMethod;
		static MethodInfo _invalidateOverlaysRegionMethod;

		Control _control;
		bool _disposed;

		//==========================================================================
		public DesignerOverlay(Control control)
		{
			_control = control;
		}

		// Cleanup
		//==========================================================================
		~DesignerOverlay()
		{
			Dispose(false);
		}

		//==========================================================================
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//==========================================================================
		internal void Dispose(bool disposing)
		{
			// Only explicit disposal releases the control reference, so the finalizer's call with
			// false does nothing, and _disposed makes repeated calls no-ops.
			if (disposing && !_disposed)
			{
				_control = null;
				_disposed = true;
			}
		}

		#region Public Interface
		//==========================================================================
		public void InvalidateOverlays()
		{
			MethodInfo method = GetInvalidateOverlaysRectMethod();
			if (method != null)
			{
				// Expects a sited control, as on a design surface.
				object overlayService = _control.Site.GetService(_overlayServiceType);
				if (overlayService != null)
				{
					Rectangle areaToInvalidate = _control.ClientRectangle;
					// The service takes screen coordinates. For example, a ClientRectangle of
					// 0,0,200,100 on a control whose client origin is at screen 400,300 becomes
					// 400,300,200,100.
					areaToInvalidate.Location = _control.PointToScreen(areaToInvalidate.Location);
					method.Invoke(overlayService, new object[] { areaToInvalidate });
				}
			}
		}

		//==========================================================================
		public void InvalidateOverlays(RectangleX clip)
		{
			MethodInfo method = GetInvalidateOverlaysRectMethod();
			if (method != null)
			{
				object overlayService = _control.Site.GetService(_overlayServiceType);
				if (overlayService != null)
				{
					// clip is in client coordinates: only its location is moved to screen
					// coordinates, and its size is kept.
					Rectangle areaToInvalidate = new Rectangle(_control.PointToScreen((Point)clip.Location), clip.Size);
					method.Invoke(overlayService, new object[] { areaToInvalidate });
				}
			}
		}

		//==========================================================================
		public void InvalidateOverlays(RectangleX bounds, RectangleX client)
		{
			MethodInfo method = GetInvalidateOverlaysRegionMethod();
			if (method != null)
			{
				object overlayService = _control.Site.GetService(_overlayServiceType);
				if (overlayService != null)
				{
					using (Region region = new Region((Rectangle)bounds))
					{
						// Removing client from bounds leaves only the frame. For example, with
						// bounds 0,0,100,50 and client 2,2,96,46, the result is a 2-pixel ring.
						region.Exclude((Rectangle)client);
						method.Invoke(overlayService, new object[] { region });
					}
				}
			}
		}

		//==========================================================================
		public void InvalidateOverlays(IntPtr clipRegion)
		{
			MethodInfo method = GetInvalidateOverlaysRegionMethod();
			if (method != null)
			{
				object overlayService = _control.Site.GetService(_overlayServiceType);
				if (overlayService != null)
				{
					// get screen location
					Point screenLocation = _control.PointToScreen(Point.Empty);

					// create clip region in screen coordinates
					NativeMethods.OffsetRgn(clipRegion, screenLocation.X, screenLocation.Y);
					// OffsetRgn has already moved the caller's region itself, so that handle
					// remains in screen coordinates after this call returns.
					using (Region clip = Region.FromHrgn(clipRegion))
					{
						// invalidate overlay
						method.Invoke(overlayService, new object[] { clip });
					}
				}
			}
		}

		#endregion

		#region Private Methods
		//==========================================================================
		private static MethodInfo GetInvalidateOverlaysRectMethod()
		{
			if (_invalidateOverlaysRectMethod == null)
			{
				// The type lookup is shared with GetInvalidateOverlaysRegionMethod, so whichever getter
				// runs first resolves it for both.
				if (_overlayServiceType == null)
					_overlayServiceType =
						Type.GetType("System.Windows.Forms.Design.IOverlayService, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");

				if (_overlayServiceType != null)
				{
					// Passing the parameter list selects the Rectangle overload. If the service
					// has no such overload, the result is null and InvalidateOverlays does
					// nothing.
					_invalidateOverlaysRectMethod =
						_overlayServiceType.GetMethod(
							"InvalidateOverlays",
							new Type[] { typeof(Rectangle) });
				}
			}

			return _invalidateOverlaysRectMethod;
		}

		//==========================================================================
		private static MethodInfo GetInvalidateOverlaysRegionMethod()
		{
			if (_invalidateOverlaysRegionMethod == null)
			{
				if (_overlayServiceType == null)
					_overlayServiceType =
						Type.GetType("System.Windows.Forms.Design.IOverlayService, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");

				if (_overlayServiceType != null)
				{
					// The same lookup as above, here selecting the overload that takes a Region.
					_invalidateOverlaysRegionMethod =
						_overlayServiceType.GetMethod(
							"InvalidateOverlays",
							new Type[] { typeof(Region) });
				}
			}

			return _invalidateOverlaysRegionMethod;
		}
		#endregion
	}
}
