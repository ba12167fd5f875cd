/*
 * Takes over all client painting of a ProgressBar and draws it with the theme renderer into a
 * buffered surface, which is then blitted to the window. Block and continuous styles fill a chunk
 * in proportion to Value between Minimum and Maximum. Marquee style moves a fixed-width block
 * whose offset _marqueePos advances by the renderer's ChunkSize on each private timer tick or
 * position step and wraps at the inner width. The timer is started in InitializeControl or by
 * PBM_SETMARQUEE and stopped in RestoreControl. WM_NCCALCSIZE leaves no non-client area, so the
 * renderer draws the border inside the client rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	/// <summary>
	/// Implements the ProgressBar extender control.
	/// </summary>
    internal sealed class ProgressBarExtender : WinFormsExtenderControl
	{
		#region Constant Fields
		/// <summary>
		/// Identifies the marquee animation timer.
		/// </summary>
		private const int PROGRESSBAR_TIMER_ID = 8964;

		/// <summary>
		/// Specifies the size of the marquee block.
		/// </summary>
		private const int MARQUEE_CHUNK_SIZE = 40;
		#endregion

		#region Fields
		/// <summary>
		/// The ProgressBar control object.
		/// </summary>
		private ProgressBar _control;

		/// <summary>
		/// The renderer object used by the extender control.
		/// </summary>
		private IProgressBarRenderer _renderer;

		/// <summary>
		/// The current marquee position.
		/// </summary>
		private int _marqueePos;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ProgressBarExtender class.
		/// </summary>
		/// <param name="control">The ProgressBar control to extend.</param>
		public ProgressBarExtender(ProgressBar control) : base(control)
		{
			// The typed control reference is read on every paint for Style, Value, Minimum and
			// Maximum.
			_control = control;
		}
		#endregion

		#region WinFormsExtenderControl Members
		/// <summary>
		/// Processes the client and non-client window messages.
		/// </summary>
		/// <param name="m">Specifies the message to process.</param>
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeConstants.WM_PAINT:
					this.WmPaint(ref m);
					break;

				case NativeConstants.WM_ERASEBKGND:
					this.WmEraseBkgrd(ref m);
					break;

				case NativeConstants.WM_NCCALCSIZE:
					this.WmNcCalcSize(ref m);
					break;

				case NativeConstants.WM_PRINTCLIENT:
					this.WmPrintClient(ref m);
					break;

				case NativeConstants.WM_TIMER:
					this.WmTimer(ref m);
					break;

				case NativeConstants.PBM_SETPOS:
					this.PBmSetPos(ref m);
					break;

				case NativeConstants.PBM_SETMARQUEE:
					this.PBmSetMarquee(ref m);
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}
		#endregion

		#region Message Handlers
		/// <summary>
		/// Called when WM_PAINT message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmPaint(ref Message m)
		{
			// WM_PAINT sometimes passes an HDC
			if (m.WParam != IntPtr.Zero)
				this.WmPaint(m.WParam);
			else
			{
				// With CustomPaint set, default painting runs first; the extender's drawing is
				// then done in the BeginPaint/EndPaint pair below.
				if (this.CustomPaint)
					this.DefWndProc(ref m);

				NativeMethods.PAINTSTRUCT ps;
				IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);
				RectangleX rcClip = NativeHelper.ToRectangle(ps.rcPaint);
				// Drawing is skipped when the paint rectangle is not valid, but EndPaint still
				// always pairs with BeginPaint.
				if (rcClip.IsValid)
				{
					RectangleX rcClient = NativeHelper.GetClientRect(m.HWnd);

					// get the buffered surface
					GDISurface surface = ((IRendererContext)_renderer).GetSurface(rcClient.Size);

					// repaint control
					this.OnPaint(surface, rcClient, rcClip);

					// blit content to devicecontext
					surface.BitBlt(hDC, rcClip);
				}
				NativeMethods.EndPaint(m.HWnd, ref ps);
			}
			// Zero tells Windows the paint message was handled.
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Called when WM_PRINTCLIENT message is being processed.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmPrintClient(ref Message m)
		{
			// Only a supplied DC is painted; the whole client area is rendered into it.
			IntPtr hDC = m.WParam;
			if (hDC != IntPtr.Zero)
			{
				this.WmPaint(hDC);
			}
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Called when WM_PAINT message is being processed.
		/// </summary>
		/// <param name="hDC">Handle to a device context.</param>
		private void WmPaint(IntPtr hDC)
		{
			// The surface is sized to the whole client area, and the full rectangle is drawn and
			// blitted, because no paint clip comes with a DC passed in.
			RectangleX rcClient = NativeHelper.GetClientRect(this.Handle);
			GDISurface surface = ((IRendererContext)_renderer).GetSurface(rcClient.Size);
			this.OnPaint(surface, rcClient, rcClient);
			surface.BitBlt(hDC, rcClient);
		}

		/// <summary>
		/// Called when WM_ERASEBKGND message is received.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmEraseBkgrd(ref Message m)
		{
			// Returning nonzero reports the background as erased, because OnPaint covers the whole
			// client area and a separate erase would only flicker.
			m.Result = new IntPtr(1);                     // handled
		}

		/// <summary>
		/// Processes PBM_SETPOS messages.
		/// </summary>
		/// <param name="m">A Message that receives necessary information about the message being processed.</param>
		private void PBmSetPos(ref Message m)
		{
			// In marquee style a position step advances the block by one chunk without forcing a
			// repaint; in other styles the fill width changes, so the whole control is
			// invalidated. Both then let the native control record the position.
			if (_control.Style == ProgressBarStyle.Marquee)
			{
				_marqueePos += _renderer.ChunkSize;
			}

			// invalidate everything
			if (_control.Style != ProgressBarStyle.Marquee)
				this.Invalidate();

			// default behavior
			base.WndProc(ref m);
		}

		/// <summary>
		/// Processes PBM_SETMARQUEE messages.
		/// </summary>
		/// <param name="m">A Message that receives necessary information about the message being processed.</param>
		private void PBmSetMarquee(ref Message m)
		{
			// default behavior
			base.WndProc(ref m);

			// WParam nonzero starts the marquee and LParam is the timer interval in milliseconds.
			bool show = (m.WParam != IntPtr.Zero);
			int speed = NativeHelper.TOINT32(m.LParam);
			_marqueePos = 0;

			// The timer is killed first so that restarting it never leaves two timers on this ID,
			// and stopping the marquee just leaves it killed.
			NativeMethods.KillTimer(this.Handle, (UIntPtr)PROGRESSBAR_TIMER_ID);
			if (show)
			{
				_marqueePos = 0;
				NativeMethods.SetTimer(this.Handle, (UIntPtr)PROGRESSBAR_TIMER_ID,
									speed, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Called when WM_NCCALCSIZE message is received.
		/// </summary>
		/// <param name="m">A Message, representing the message to process.</param>
		private void WmNcCalcSize(ref Message m)
		{
			// With wParam zero, lParam points at a single rectangle, which stays as it is.
			if (m.WParam == IntPtr.Zero)
			{
				m.Result = IntPtr.Zero;
				return;
			}
			NativeMethods.NCCALCSIZE_PARAMS nccalc_params = new NativeMethods.NCCALCSIZE_PARAMS();
			nccalc_params = (NativeMethods.NCCALCSIZE_PARAMS)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam,
														typeof(NativeMethods.NCCALCSIZE_PARAMS));
			// The parameters are written back unchanged. The client rectangle therefore stays the
			// same as the window rectangle and the control has no non-client area.
			System.Runtime.InteropServices.Marshal.StructureToPtr(nccalc_params, m.LParam, false);
			m.Result = (IntPtr)(NativeConstants.WVR_VALIDRECTS | NativeConstants.WVR_VREDRAW);
		}

		/// <summary>
		/// Processes WM_TIMER messages.
		/// </summary>
		/// <param name="m">A Message that receives necessary information about the message being processed.</param>
		private void WmTimer(ref Message m)
		{
			// Only the extender's own timer moves the marquee; any other timer ID goes to the
			// native control.
			int timerId = NativeHelper.TOINT32(m.WParam);
			if (timerId == PROGRESSBAR_TIMER_ID)
			{
				_marqueePos += _renderer.ChunkSize;
				this.Invalidate();
			}
			else
			{
				// default behavior
				base.WndProc(ref m);
			}
		}
		#endregion

		#region WinFormsControlExtender Members

		/// <summary>
		/// Refreshes the state of the extender control.
		/// </summary>
		public override void Refresh()
		{
			// default behavior
			base.Refresh();

			// redraw the nonclient frame
			if (this.IsExtended)
				this.UpdateNCMetrics();
		}

		/// <summary>
		/// Gets or sets the renderer object used by the extender control.
		/// </summary>
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				// The value must implement IProgressBarRenderer or the cast throws; painting uses
				// this typed copy.
				_renderer = (IProgressBarRenderer)value;
				base.Renderer = value;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the object and optionally releases
		/// the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_renderer = null;
				_control = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Renders the control.
		/// </summary>
		/// <param name="surface">Double-buffering Surface object.</param>
		/// <param name="client">Progress bar client rectangle.</param>
		/// <param name="clip">Clip rectangle to paint.</param>
		private void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			// draw the background
			_renderer.DrawProgressBar(surface, client, ProgressBarPart.Bar, ProgressBarStates.Normal);

			// clip?
			RectangleX rect = client;
			// The chunk is drawn and clipped inside the border: the client rectangle shrunk by the
			// renderer's BorderSize.
			rect.Deflate(_renderer.BorderSize);
			surface.IntersectClip(rect);

			if (_control.Style != ProgressBarStyle.Marquee)
			{
				// When Maximum is not greater than Minimum, no chunk is drawn, which also avoids a
				// division by zero.
				if (_control.Maximum > _control.Minimum)
				{
					// Values below Minimum are clamped to 0, and the width is rounded from percent
					// times inner width plus one. For example, Minimum 0, Maximum 100, Value 25
					// and inner width 199 give 0.25 × 200 = 50 pixels.
					float percent = (float)Math.Max(0, _control.Value - _control.Minimum) /
											(float)(_control.Maximum - _control.Minimum);

					RectangleX bounds = rect;
					bounds.Width = (int)Math.Round(percent * (bounds.Width + 1));

					// draw the chunk
					if (bounds.Width > 0)
					{
						_renderer.DrawProgressChunk(surface, bounds, ProgressBarPart.Chunk, 
							ProgressBarStates.Normal);
					}
				}
			}
			else
			{
				RectangleX bounds = rect;
				// The marquee block is always 40 pixels wide, and its offset wraps by one inner
				// width once it moves past the right edge.
				bounds.Width = MARQUEE_CHUNK_SIZE;
				if (_marqueePos > rect.Width)
				{
					_marqueePos -= rect.Width;
				}

				// The block is drawn at the origin and shifted by the transform, which is undone
				// right after so later drawing is not offset.
				surface.TranslateTransform(_marqueePos, 0);
				_renderer.DrawProgressChunk(surface, bounds, ProgressBarPart.Chunk, 
					ProgressBarStates.Normal);
				surface.TranslateTransform(-_marqueePos, 0);

				// When the block runs past the right edge, the overflow is drawn again from the
				// left. With an inner width of 200 and an offset of 180, the block covers 180 to
				// 220; it is clipped at 200, and a 20-pixel piece is drawn at the left.
				if (_marqueePos + (bounds.Width) > rect.Width)
				{
					RectangleX rect2 = new RectangleX(rect.Location, _marqueePos + bounds.Width - rect.Width,
													rect.Height);
					_renderer.DrawProgressChunk(surface, rect2, ProgressBarPart.Chunk, 
						ProgressBarStates.Normal);
				}
			}
		}

		/// <summary>
		/// Initializes the control that is being extended.
		/// </summary>
		/// <param name="handle">Handle to the control being extended.</param>
		protected override void InitializeControl(IntPtr handle)
		{
			// default behavior
			base.InitializeControl(handle);

			if (_control.Style == ProgressBarStyle.Marquee)
			{
				// A control that is already in marquee style when extended starts the timer at its
				// MarqueeAnimationSpeed, the same timer ID that PBM_SETMARQUEE uses.
				NativeMethods.SetTimer(handle, (UIntPtr)PROGRESSBAR_TIMER_ID,
									_control.MarqueeAnimationSpeed, IntPtr.Zero);
			}
			this.UpdateNCMetrics();
		}

		/// <summary>
		/// Restores the control to its original state.
		/// </summary>
		/// <param name="handle">A handle to the control that is being restored.</param>
		protected override void RestoreControl(IntPtr handle)
		{
			// default behavior
			base.RestoreControl(handle);
			if (_control.Style == ProgressBarStyle.Marquee)
			{
				// The marquee timer is stopped only for marquee style, and the metrics are
				// recomputed so the native frame comes back.
				NativeMethods.KillTimer(handle, (UIntPtr)PROGRESSBAR_TIMER_ID);
			}
			this.UpdateNCMetrics();
		}

		#endregion
	}
}
