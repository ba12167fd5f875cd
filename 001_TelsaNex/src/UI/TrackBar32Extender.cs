/*
 * Takes over the drawing of a native track bar through reflected custom draw notifications. The
 * first paint stage asks for per-part notifications; the renderer then draws the channel and the
 * thumb straight onto the control's device context, while tick marks keep their default drawing.
 * The renderer also supplies the brush for the reflected static colour message. The window style
 * read when the extender attaches decides the orientation of both channel and thumb, and the
 * renderer must be set before these messages arrive.
 */
using System;
using System.Runtime.InteropServices;

using TelsaNex.VisualStyles;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
	/// <summary>
	/// Extender that custom draws a native track bar.
	/// </summary>
    internal sealed class TrackBar32Extender : Win32ExtenderControl {
		// Private constants -----------------------------------
		private const int SM_REFLECT_CTLCOLORSTATIC = 0x9138;
		/// <summary>
		/// Reflected message numbers handled here; every other message goes to the base procedure.
		/// </summary>
		private const int SM_REFLECT_NOTIFY = 0x9400;

		// Private variables -----------------------------------
		private ITrackBarRenderer _renderer;
		/// <summary>
		/// Style bits captured in InitializeControl and never refreshed, so a later orientation
		/// change is not seen.
		/// </summary>
		private int _style;

		// Constructor -------------------------------------------------
        public TrackBar32Extender(IntPtr hWnd)
            : base(hWnd) {
		}

		// Public methods ------------------------------------------
		/// <summary>
		/// Redraws the track bar when it is visible
		/// </summary>
		public override void Refresh() {
            // A hidden track bar is not redrawn.
            if (NativeMethods.IsWindowVisible(Handle)) {
				Redraw();
			}
		}

		// Public properties ---------------------------------------
		/// <summary>
		/// Gets/Sets the renderer for this control
		/// </summary>
		public override object Renderer {
			get {
				return _renderer;
			}
			set {
				_renderer = (ITrackBarRenderer) value;
				base.Renderer = value;
			}
		}

		/// <summary>
		/// Message loop for this control
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m) {
			switch (m.Msg) {

				case SM_REFLECT_CTLCOLORSTATIC:
					WmCtlColorStatic(ref m);
					break;

				case SM_REFLECT_NOTIFY:
					SmReflectNmCustomDraw(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		// Handles the static controls message
		private void WmCtlColorStatic(ref Message m) {
			// Returning a brush handle makes the control paint its background with that brush,
			// here the renderer's.
			m.Result = _renderer.BkgrdBrush.Handle;
		}

		/// <summary>
		/// Handles the reflected custom draw notification
		/// </summary>
		/// <param name="m"></param>
		private void SmReflectNmCustomDraw(ref Message m) {
			// The header is read first because every notification starts with it; only
			// NM_CUSTOMDRAW is read again as the larger custom draw structure, and other
			// notifications go to the base procedure.
			NativeMethods.NMHDR nmh = (NativeMethods.NMHDR) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
			if (nmh.code == NativeConstants.NM_CUSTOMDRAW) {
				// Custom draw message
				NativeMethods.NMCUSTOMDRAW cd = (NativeMethods.NMCUSTOMDRAW) Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));

				// Draw stage : prepaint call
				if (cd.dwDrawStage == NativeConstants.CDDS_PREPAINT) {
					// Without CDRF_NOTIFYITEMDRAW the control would not send the per-part stage
					// below and would draw every part itself.
					m.Result = new IntPtr(NativeConstants.CDRF_NOTIFYITEMDRAW);
					return;
				}

				// Draw stage : Item prepaint call
				if (cd.dwDrawStage == (NativeConstants.CDDS_ITEM | NativeConstants.CDDS_PREPAINT)) {
					// Get the device context
					RectangleX client = NativeHelper.GetClientRect(m.HWnd);
					GDISurface surface = _renderer.GetSurface(client.Size);
					// Attaching the shared surface to the control's own device context lets the
					// renderer draw directly into it; the surface is detached before returning.
					surface.Attach(cd.hdc);

					// dwItemSpec tells which part is being drawn: tick marks, channel or thumb.
					int ID = (int) cd.dwItemSpec.ToInt64();

					switch (ID) {
						case NativeConstants.TBCD_TICS:
							// Tick marks are left to the default drawing
							m.Result = new IntPtr(NativeConstants.CDRF_DODEFAULT);
							break;

						case NativeConstants.TBCD_CHANNEL:
							if (cd.rc.IsValid) {
								RectangleX rect = NativeHelper.ToRectangle(cd.rc);
								TrackBarParts tBarPart;
								if ((_style & NativeConstants.TBS_VERT) != 0) {
									tBarPart = TrackBarParts.TrackVert;
								} else {
									tBarPart = TrackBarParts.Track;
								}
                                _renderer.DrawTrackBar(surface, rect, tBarPart, TrackBarStates.Normal);
							}
							// Default drawing is skipped even when the rectangle is invalid, so in
							// that case the channel is not drawn at all.
							m.Result = new IntPtr(NativeConstants.CDRF_SKIPDEFAULT);
							break;

						case NativeConstants.TBCD_THUMB:
							if (cd.rc.IsValid) {
								RectangleX thumbRect = NativeHelper.ToRectangle(cd.rc);

								// Amazing magic making code to find out
								// the right orientation of thumb
								// in Windows XP this should be easy but I need something that 
								// will work in Windows 98
								TrackBarParts thumbOrientation;
								// TBS_LEFT and TBS_TOP are checked before TBS_BOTH; a vertical bar
								// with neither flag gets ThumbRight, and a horizontal one gets
								// ThumbBottom.
								if ((_style & NativeConstants.TBS_VERT) != 0) {
									if ((_style & NativeConstants.TBS_LEFT) != 0) {
										thumbOrientation = TrackBarParts.ThumbLeft;
									} else if ((_style & NativeConstants.TBS_BOTH) != 0) {
										thumbOrientation = TrackBarParts.ThumbVert;
									} else {
										thumbOrientation = TrackBarParts.ThumbRight;
									}
								} else {
									if ((_style & NativeConstants.TBS_TOP) != 0) {
										thumbOrientation = TrackBarParts.ThumbTop;
									} else if ((_style & NativeConstants.TBS_BOTH) != 0) {
										thumbOrientation = TrackBarParts.Thumb;
									} else {
										thumbOrientation = TrackBarParts.ThumbBottom;
									}
								}

								// Determin the state of the trackbar
								int style = NativeHelper.GetWindowLongInt(m.HWnd, NativeConstants.GWL_STYLE);
								TrackBarThumbStates thumbState;
								if ((style & NativeConstants.WS_DISABLED) != 0) {
									thumbState = TrackBarThumbStates.Disabled;
								} else if ((cd.uItemState & NativeConstants.CDIS_SELECTED) != 0) {
									thumbState = TrackBarThumbStates.Pressed;
								} else if (NativeMethods.GetFocus() == m.HWnd) {
									thumbState = TrackBarThumbStates.Focused;
								}else {
									thumbState = TrackBarThumbStates.Normal;
								}

								_renderer.DrawThumb(surface, thumbRect, thumbOrientation, thumbState);
							}
							m.Result = new IntPtr(NativeConstants.CDRF_SKIPDEFAULT);
							break;
					}
					// Now let GDI draws the resultance of our work
					surface.Detach(cd.hdc);
					return;
				}
				// Other stages
				m.Result = new IntPtr(NativeConstants.CDRF_DODEFAULT);
			} else {
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Releases the renderer
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			if (disposing && !IsDisposed) {
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Extender initialize
		/// </summary>
		/// <param name="handle"></param>
        protected override void InitializeControl(IntPtr handle) {
			base.InitializeControl(handle);
			// Read once after the base has attached, and used for every later paint.
			_style = NativeHelper.GetWindowLongInt(handle, NativeConstants.GWL_STYLE);
		}
	} // End class
} // End namespace
