/*
 * Restyles a WinForms UpDownBase: it draws its border and background, measures the frame itself
 * and answers the child controls' color messages. WM_NCCALCSIZE shrinks the client rectangle by
 * the border width, which depends on BorderStyle and the renderer, and WM_NCPAINT draws the
 * matching frame. The color handlers map the control's ForeColor and BackColor in three tiers: the
 * default Window/WindowText colors take the renderer's own colors, other system colors take the
 * renderer's version of that system color, and custom colors use one cached brush. Disabled and
 * read-only controls are painted with the renderer's disabled background.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	#region UpDownExtender
	internal sealed class UpDownExtender : WinFormsExtenderControl
	{
		/// <summary>
		/// Read for BorderStyle, colors, Enabled and ReadOnly on nearly every message; set by the
		/// constructor and cleared on dispose.
		/// </summary>
		private UpDownBase			_control;
		private IUpDownRenderer		_renderer;
		/// <summary>
		/// Brush for a non-system BackColor, made on demand by GetCustomBkgrdBrush; owned and
		/// disposed by this class.
		/// </summary>
		private GDIBrush			_customBkgrdBrush;

		#region Construction & Destruction

		public UpDownExtender(UpDownBase control) : base(control)
		{
			_control = control;
		}

		#endregion

		#region Properties
		public override bool IsCompositeControl
		{
			get
			{
				return true;
			}
		}
		public override object Renderer
		{
			get
			{
				return _renderer;
			}

			set
			{
				// The cast throws InvalidCastException for any object that is not an
				// IUpDownRenderer.
				_renderer = (IUpDownRenderer)value;
				base.Renderer = value;
			}
		}

		#endregion

		#region WndProc Methods
		
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeConstants.WM_PAINT:
					WmPaint(ref m);
					break;

				case NativeConstants.WM_NCPAINT:
					WmNcPaint(ref m);
					break;

				case NativeConstants.WM_NCCALCSIZE:
					WmNcCalcSize(ref m);
					break;

				case NativeConstants.WM_CTLCOLORSTATIC:
					WmCtlColorStatic(ref m);
					break;

				case NativeConstants.WM_CTLCOLOREDIT:
					WmCtlColorEdit(ref m);
					break;

				default:
					base.WndProc (ref m);
					break;
			}
		}
		
		private void WmPaint(ref Message m)
		{
			// Get the area to be painted.
			NativeMethods.PAINTSTRUCT ps;
			// EndPaint must pair with BeginPaint even when the invalid rectangle is empty.
			IntPtr hdc = NativeMethods.BeginPaint(m.HWnd, out ps);
			RectangleX rect = NativeHelper.ToRectangle(ps.rcPaint);

			// Update only if necessary.
			if (rect.IsValid)
			{
				// Get the window dimensions.
				RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
				
				// Create our double buffering surface.
				GDISurface surface = _renderer.GetSurface(rect.Size);

				// Paint the background image.
				surface.Attach(hdc);
				// The surface was sized to the invalid rectangle, and OnPaint fills only that clip
				// with the enabled or disabled background brush.
				OnPaint(surface, clientRect, rect);
				surface.Detach(hdc);
			}
			
			NativeMethods.EndPaint(m.HWnd, ref ps);
			m.Result = IntPtr.Zero;
		}

		private void WmNcPaint(ref Message m)
		{
			// No border means nothing to draw in the non-client area, so the default procedure
			// handles it and the design overlay is not refreshed.
			if (_control.BorderStyle == BorderStyle.None)
			{
				DefWndProc (ref m);
				return;
			}

			// Retrieve the Window's Device Context
			IntPtr hdc = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, NativeMethods.DCX_WINDOW | NativeMethods.DCX_CACHE);

			// Create our double buffering surface.
			RectangleX windowRect	= NativeHelper.GetWindowBounds(m.HWnd);
			RectangleX clientRect	= NativeHelper.GetClientBounds(m.HWnd);
			// The screen origin is kept so both rectangles can be moved back to screen coordinates
			// for the design overlay.
			PointX origin			= windowRect.Location;
			clientRect.Offset(-windowRect.X, -windowRect.Y);
			windowRect.Offset(-windowRect.X, -windowRect.Y);
			// Unlike WmPaint, this buffer covers the whole window, since the border runs around
			// every edge.
			GDISurface surface		= _renderer.GetSurface(windowRect.Size);

			// Exclude the ClientRect from everying we draw (including hittest)
			NativeMethods.ExcludeClipRect(hdc, clientRect.Left, clientRect.Top, clientRect.Right, clientRect.Bottom);

			// For some reason the XP draw for border sometimes draws a "3-d" border on a FixedSingle
			// rather than the single line border.
			if (_control.BorderStyle == BorderStyle.FixedSingle)
				surface.DrawRectangle(windowRect, _renderer.GetSystemColor(SystemColorIndex.WindowFrame));
			else
				_renderer.DrawBorder(surface, windowRect, UpDownStates.Normal);

			// Transfer our surface to the window's DC.
			surface.BitBlt(hdc);
            
			// Restore the clip region
			NativeMethods.SelectClipRgn (hdc, IntPtr.Zero);

			// ReleaseDC pairs with GetDCEx; the DC is not used afterwards.
			NativeMethods.ReleaseDC(m.HWnd, hdc);
			
			if (DesignOverlay != null)
			{
				// Undoes the earlier offset: a window at (200,120) gets windowRect back at
				// (200,120), and clientRect moves by the same amount.
				windowRect.Offset(origin.X, origin.Y);
				clientRect.Offset(origin.X, origin.Y);
				DesignOverlay.InvalidateOverlays (windowRect, clientRect);
			}
			
			m.Result = IntPtr.Zero;
		}

		/// <summary>
		/// Answers only disabled or read-only controls. When disabled only the background is set,
		/// and the text color is left as the DC has it. In each branch SetBkColor and the returned
		/// brush use the same color, so text cells match the filled area.
		/// </summary>
		private void WmCtlColorStatic(ref Message m)
		{
			GDIColor foreColor	= new GDIColor(_control.ForeColor);
			GDIColor backColor	= new GDIColor(_control.BackColor);
			IntPtr hdc			= m.WParam;

			if (!_control.Enabled)
			{
				// The default Window back color becomes the renderer's disabled color and brush;
				// other system colors go through the renderer, and custom colors use the cached
				// brush.
				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor (hdc, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				else
				{
					if (backColor.IsSystemColor)
					{
						NativeMethods.SetBkColor (hdc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
						m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
					}
					else
					{
						NativeMethods.SetBkColor (hdc, backColor.Value);
						m.Result = GetCustomBkgrdBrush(backColor).Handle;
					}
				}
				return;
			}

			if (_control.ReadOnly)
			{
				// Same text-color mapping as WmCtlColorEdit, so read-only text keeps its normal
				// color while the background takes the disabled tier.
				if (foreColor.ColorIndex == KnownColor.WindowText)
					NativeMethods.SetTextColor (hdc, _renderer.TextColor.Value);
				else if (foreColor.IsSystemColor)
					NativeMethods.SetTextColor (hdc, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
				else
					NativeMethods.SetTextColor (hdc, foreColor.Value);

				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor (hdc, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				else
				{
					if (backColor.IsSystemColor)
					{
						NativeMethods.SetBkColor (hdc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
						m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
					}
					else
					{
						NativeMethods.SetBkColor (hdc, backColor.Value);
						m.Result = GetCustomBkgrdBrush(backColor).Handle;
					}
				}
			}
		}

		private void WmCtlColorEdit(ref Message m)
		{
			IntPtr hdc			= m.WParam;
			GDIColor foreColor	= new GDIColor(_control.ForeColor);
			GDIColor backColor	= new GDIColor(_control.BackColor);

			// For example ForeColor WindowText takes the renderer's TextColor, ControlText takes
			// the renderer's ControlText color, and Red is used as is.
			if (foreColor.ColorIndex == KnownColor.WindowText)
			{
				// Handle the default System Color
				NativeMethods.SetTextColor (hdc, _renderer.TextColor.Value);
			}
			else if (foreColor.IsSystemColor)
			{
				// Handle a custom System Color
				NativeMethods.SetTextColor (hdc, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
			}
			else
			{
				NativeMethods.SetTextColor (hdc, foreColor.Value);
			}

			// Unlike the static case, the default Window color maps to the renderer's normal
			// BackColor and BkgrdBrush.
			if (backColor.ColorIndex == KnownColor.Window)
			{
				// Handle the default System Color
				NativeMethods.SetBkColor (hdc, _renderer.BackColor.Value);
				m.Result = _renderer.BkgrdBrush.Handle;
			}
			else if (backColor.IsSystemColor)
			{
				// Handle a custom System Color
				NativeMethods.SetBkColor (hdc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
				m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
			}
			else
			{
				NativeMethods.SetBkColor (hdc, backColor.Value);
				m.Result = GetCustomBkgrdBrush(backColor).Handle;
			}
		}

		private void WmNcCalcSize(ref Message m)
		{
			//We don't have a border, why do we worry?
			if (_control.BorderStyle == BorderStyle.None)
			{
				DefWndProc (ref m);
				return;
			}

			NativeMethods.NCCALCSIZE_PARAMS calcSize = new NativeMethods.NCCALCSIZE_PARAMS ();
			// WParam zero means LParam holds a single RECT, otherwise a full NCCALCSIZE_PARAMS;
			// only the first rectangle is adjusted and written back in the form it came in.
			if (m.WParam == IntPtr.Zero)
				calcSize.rgrc1 = (NativeMethods.RECT)System.Runtime.InteropServices.Marshal.PtrToStructure (m.LParam, typeof(NativeMethods.RECT));
			else
				calcSize = (NativeMethods.NCCALCSIZE_PARAMS)System.Runtime.InteropServices.Marshal.PtrToStructure (m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));
          
			// Inflate the clientArea by our border widths.
			RectangleX clientRectangle = NativeHelper.ToRectangle (calcSize.rgrc1);
			// Fixed3D shrinks the client by the renderer's BorderSize, or by
			// FormLayout.DefaultBorder3DWidth when that is 0; FixedSingle shrinks it by 1, the
			// width of the rectangle WmNcPaint draws.
			if (_control.BorderStyle == BorderStyle.Fixed3D)
			{
				if (_renderer.BorderSize == 0)
					clientRectangle.Inflate (-FormLayout.DefaultBorder3DWidth);
				else
					clientRectangle.Inflate (-_renderer.BorderSize);
			}
			else if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				clientRectangle.Inflate (-1);
			}
			calcSize.rgrc1 = NativeHelper.FromRectangle (clientRectangle);

			//Notify the actual resize
			if (m.WParam == IntPtr.Zero)
				System.Runtime.InteropServices.Marshal.StructureToPtr (calcSize.rgrc1, m.LParam, false);
			else
				System.Runtime.InteropServices.Marshal.StructureToPtr (calcSize, m.LParam, false);
            
			// The base procedure is not called, so the computed rectangle stands; WVR_VREDRAW asks
			// for a full redraw when the height changes.
			m.Result = new IntPtr (NativeConstants.WVR_VALIDRECTS | NativeConstants.WVR_VREDRAW);
		}

		#endregion

		#region Overrides
		/// <summary>
		/// WmNcCalcSize reads the renderer's BorderSize, so the frame is measured again after a
		/// refresh, but only while the control is extended.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh ();

			// Update the layout if necessary.
			if (IsExtended)
				UpdateNCMetrics ();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				// The custom brush is the only resource this class owns, so it is disposed; the
				// renderer is just released.
				if (_customBkgrdBrush != null)
					_customBkgrdBrush.Dispose();
				_renderer = null;
				_control = null;
				_customBkgrdBrush = null;
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Painting

		private void OnPaint (GDISurface surface, RectangleX client, RectangleX clip)
		{
			// Read-only and disabled controls share the disabled background.
			if (_control.Enabled && !_control.ReadOnly)
			{
				surface.FillRectangle(clip, _renderer.BkgrdBrush);
			}
			else
			{
				surface.FillRectangle(clip, _renderer.DisabledBkgrdBrush);
			}
		}
		
		#endregion
		
		#region Method Overrides
		
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);
			
			// A non-null Tag is copied to each direct child only, before the frame is measured.
			if (_control.Tag != null)
			{
				for (int i=0; i<_control.Controls.Count; i++)
					_control.Controls[i].Tag = _control.Tag;
			}
			// Measures the frame once the handle exists; RestoreControl does the same after the
			// base restore.
			UpdateNCMetrics ();
		}
		
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl (handle);
			UpdateNCMetrics ();
		}

		public GDIBrush GetCustomBkgrdBrush(GDIColor	backColor)
		{
			// An empty color yields null, and no brush is created or released.
			if (backColor.IsEmpty)
				return null;

			// One brush is cached: the first call creates it, the same color reuses it, and a
			// different color disposes the old one first. For example Beige twice gives one brush,
			// and Pink then replaces it. Callers must not keep the returned brush past a call with
			// another color.
			if (_customBkgrdBrush == null)
				_customBkgrdBrush = new GDIBrush (backColor);
			else if (backColor != _customBkgrdBrush.Color)
			{
				_customBkgrdBrush.Dispose ();
				_customBkgrdBrush = new GDIBrush (backColor);
			}
			return _customBkgrdBrush;
		}

		#endregion
	} 
	#endregion
}
