/*
 * Takes over the look of a native trackbar window. One numeric message is answered with the
 * renderer's background brush. Custom-draw notifications are answered by drawing the track and
 * thumb through an ITrackBarRenderer instead of the native code: the prepaint stage asks for
 * per-item notifications, and each item notification attaches a renderer surface to the supplied
 * DC, draws the part chosen from the cached style bits and detaches again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class TrackBar32Extender : Win32ExtenderControl
	{
		/// <summary>
		/// Typed copy of the value given to Renderer; both handlers use it without a null check, so
		/// it must be set before color or custom-draw messages arrive.
		/// </summary>
		private ITrackBarRenderer	_renderer	= null;
		private int					_style;

		public TrackBar32Extender(IntPtr hWnd) : base (hWnd)
		{
		}

		public override void Refresh()
		{
			if (NativeMethods.IsWindowVisible (this.Handle))
				Redraw ();
		}
		public override object Renderer
		{
			get
			{
				return (object)_renderer;
			}

			set
			{
				// The cast throws InvalidCastException for an object that is not an
				// ITrackBarRenderer; null passes and clears the typed field.
				_renderer = (ITrackBarRenderer)value;
				base.Renderer = value;
			}
		}

		#region WndProc

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 0x9138:
					WmCtlColorStatic(ref m);
					break;

				case 0x9400:
					SmReflectNmCustomDraw (ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		#endregion

		#region WmCtlColorStatic Method

		private void WmCtlColorStatic(ref Message m)
		{
			m.Result = _renderer.BkgrdBrush.Handle;
		}

		#endregion

		#region SmReflectNmCustomDraw

		private void SmReflectNmCustomDraw(ref Message m)
		{
			// NMCUSTOMDRAW begins with an NMHDR, so only the header is read first to test the
			// notification code before the larger structure is marshalled.
			NativeMethods.NMHDR hdr = (NativeMethods.NMHDR)System.Runtime.InteropServices.Marshal.PtrToStructure (m.LParam, typeof(NativeMethods.NMHDR));
			if (hdr.code == NativeConstants.NM_CUSTOMDRAW)
			{
				NativeMethods.NMCUSTOMDRAW dra = (NativeMethods.NMCUSTOMDRAW)System.Runtime.InteropServices.Marshal.PtrToStructure (m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));

				// Handle the Stages
				if (dra.dwDrawStage == NativeConstants.CDDS_PREPAINT)
				{
					// Answering prepaint with CDRF_NOTIFYITEMDRAW makes the control send an
					// item-prepaint notification per part, which is where the drawing below
					// happens.
					m.Result = new IntPtr (NativeConstants.CDRF_NOTIFYITEMDRAW);
				}
				else if (dra.dwDrawStage == NativeConstants.CDDS_ITEMPREPAINT)
				{
					// Get the Client Rect
					RectangleX rect = NativeHelper.GetClientRect(m.HWnd);
				
					// Create our double buffering surface.
					GDISurface surface = _renderer.GetSurface(rect.Size);
					surface.Attach (dra.hdc);

					// Paint it.
					int dwItemSpec = (int)dra.dwItemSpec.ToInt64();
					if (dwItemSpec == 1)
					{
						m.Result = (IntPtr)NativeConstants.CDRF_DODEFAULT;
					}
					else if (dwItemSpec == 3)
					{
						if (dra.rc.IsValid)
						{
							RectangleX tickRect = NativeHelper.ToRectangle (dra.rc);
							// Only TBS_VERT in the cached style switches to the vertical track
							// part; the track is always drawn in the Normal state.
							TrackBarParts tbParts = ((_style & NativeConstants.TBS_VERT) == 0) ? TrackBarParts.Track : TrackBarParts.TrackVert;
							_renderer.DrawTrackBar (surface, tickRect, tbParts, TrackBarStates.Normal);
						}
						// SKIPDEFAULT is returned even when the rectangle was invalid, so the
						// native channel is not drawn for this item.
						m.Result = new IntPtr (NativeConstants.CDRF_SKIPDEFAULT);
					}
					else if (dwItemSpec == 2)
					{
						if (dra.rc.IsValid)
						{
							RectangleX thumbRect = NativeHelper.ToRectangle (dra.rc);
							
							TrackBarParts tbParts;
							// Bit 0x4 is tested before TBS_BOTH, and with neither set the
							// ThumbRight or ThumbBottom part is used; for example a horizontal
							// style with only TBS_BOTH draws the Thumb part.
							if ((_style & NativeConstants.TBS_VERT) != 0)
							{
								if ((_style & 0x4) != 0)
									tbParts = TrackBarParts.ThumbLeft;
								else if ((_style & NativeConstants.TBS_BOTH) != 0)
									tbParts = TrackBarParts.ThumbVert;
								else
									tbParts = TrackBarParts.ThumbRight;
							}
							else
							{
								if ((_style & 0x4) != 0)
									tbParts = TrackBarParts.ThumbTop;
								else if ((_style & NativeConstants.TBS_BOTH) != 0)
									tbParts = TrackBarParts.Thumb;
								else
									tbParts = TrackBarParts.ThumbBottom;
							}
		
							// Determine the Thumb states
							int style = NativeHelper.GetWindowLongInt (m.HWnd, NativeConstants.GWL_STYLE);
							// States are tested in priority order: a disabled window beats a
							// pressed thumb (CDIS_SELECTED), which beats keyboard focus, so a
							// focused, pressed thumb draws as Pressed. The style is re-read here,
							// so enabling or disabling shows without reinitializing.
							TrackBarThumbStates tbState;
							if ((style & NativeConstants.WS_DISABLED) != 0)
								tbState = TrackBarThumbStates.Disabled;
							else if ((((int)dra.uItemState) & NativeConstants.CDIS_SELECTED) != 0)
								tbState = TrackBarThumbStates.Pressed;
							else if (NativeMethods.GetFocus() == m.HWnd)
								tbState = TrackBarThumbStates.Focused;
							else
								tbState = TrackBarThumbStates.Normal;

							_renderer.DrawThumb (surface, thumbRect, tbParts, tbState);
						}
						m.Result = new IntPtr (NativeConstants.CDRF_SKIPDEFAULT);
					}

					// Detach from the DC
					surface.Detach (dra.hdc);
				}
				else
				{
					m.Result = new IntPtr (NativeConstants.CDRF_DODEFAULT);
				}
			}
			else
			{
				base.WndProc (ref m);
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
			}
			base.Dispose (disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);

			// Captured once, so later style changes do not alter the part selection during custom
			// draw.
			_style = NativeHelper.GetWindowLongInt (handle, NativeConstants.GWL_STYLE);
		}
	}
}
