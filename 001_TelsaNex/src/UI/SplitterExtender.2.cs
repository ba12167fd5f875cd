/*
 * Takes over painting of a Windows Forms splitter so its client area and border are drawn by the
 * attached skin renderer. WndProc routes paint, print-client and non-client messages to handlers
 * that draw into the renderer's shared off-screen surface and then blit it onto the window DC.
 * Every handler dereferences the renderer, so it must be set through Renderer before these
 * messages arrive.
 */
#region Using directives

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;

#endregion

namespace TelsaNex.UI
{
	internal sealed class SplitterExtender : WinFormsExtenderControl, IPaletteControl
	{
		#region Class Data Members

		private Splitter		_control;
		private ISplitterRenderer	_renderer;
		private Color			_backColor;

		#endregion

		public SplitterExtender(Splitter control) : base(control)
		{
			this._control = control;
			// Captured before any skin colour is applied. RestoreControlColors puts this value
			// back, and UpdateControlColors maps this value rather than the current BackColor, so
			// repeated updates give the same result.
			this._backColor = _control.BackColor;
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case NativeMethods.WM_PAINT:
					this.WmPaint(ref m);
					break;

				case NativeMethods.WM_NCPAINT:
					this.WmNcPaint(ref m);
					break;

				case NativeMethods.WM_PRINTCLIENT:
					this.WmPrintClient(ref m);
					break;

				case NativeMethods.WM_NCCALCSIZE:
					this.WmNcCalcSize(ref m);
					break;

				default:
					base.WndProc (ref m);
					break;
			}
		}

		private void WmPaint(ref Message m)
		{
			// WM_PAINT may carry a device context in wParam; in that case painting goes straight
			// to it without BeginPaint.
			if (m.WParam != IntPtr.Zero)
			{
				this.WmPaint(m.WParam);
				return;
			}

			// Custom painting happens only when both the renderer and the extender allow
			// background erasing; otherwise the message falls through to the default handling.
			if (_renderer.EraseControlBackground && this.EraseBackground)
			{
				IntPtr			hDC = NativeMethods.BeginPaint(m.HWnd, out NativeMethods.PAINTSTRUCT ps);
				RectangleX		clip = NativeHelper.ToRectangle(ps.rcPaint);

				if (clip.IsValid)
				{
					RectangleX	client = NativeHelper.GetClientRect(m.HWnd);
					GDISurface		surface = ((IRendererContext)_renderer).GetSurface(client.Size);

					// Painting is double-buffered: the surface is sized to the whole client area
					// and clipped to the invalid rectangle, then only that rectangle is copied to
					// the screen DC.
					surface.SelectClip(clip);
					this.OnPaint(surface, client, clip);						
					surface.BitBlt(hDC, clip);
				}

				NativeMethods.EndPaint(m.HWnd, ref ps);
				m.Result = IntPtr.Zero;
				return;
			}

			base.WndProc (ref m);
		}

		private void WmNcPaint(ref Message m)
		{
			BorderStyle	borderStyle = _control.BorderStyle;

			if (borderStyle == BorderStyle.None)
			{
				base.DefWndProc(ref m);
				return;
			}

			IntPtr		hDC = NativeMethods.GetDCEx(m.HWnd, IntPtr.Zero, 3 /*DCX_WINDOW | DCX_CACHE*/);
			RectangleX	windowRect = NativeHelper.GetWindowRect(m.HWnd);
			GDISurface		surface = ((IRendererContext)_renderer).GetSurface(windowRect.Size);
		
			_renderer.DrawBorder(surface, windowRect, _control.BorderStyle);

			// Only a frame of 1 pixel for FixedSingle, or 2 for other styles, is copied onto the
			// window DC, which leaves the client area untouched. These widths must agree with the
			// inset that WmNcCalcSize applies from the system border metrics.
			if (borderStyle == BorderStyle.FixedSingle)
				surface.BitBlt(hDC, new Margins(1));
			else
				surface.BitBlt(hDC, new Margins(2));

			NativeMethods.ReleaseDC(m.HWnd, hDC);
			m.Result = IntPtr.Zero;
		}

		private void WmNcCalcSize(ref Message m)
		{
			if (_control.BorderStyle == BorderStyle.None)
			{
				base.DefWndProc(ref m);
				return;
			}

			NativeMethods.NCCALCSIZE_PARAMS	ncParams = new NativeMethods.NCCALCSIZE_PARAMS();
			// The rectangle in rgrc1 is shrunk by the border width on every side and written back
			// to lParam: the whole structure when wParam is non-zero, else the single rectangle. For
			// example, a 100x20 rectangle with a 2-pixel 3D border becomes 96x16.
			if (m.WParam == IntPtr.Zero)
				ncParams.rgrc1 = (NativeMethods.RECT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.RECT));
			else
				ncParams = (NativeMethods.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));

			RectangleX	rect = NativeHelper.ToRectangle(ncParams.rgrc1);

			if (_control.BorderStyle == BorderStyle.FixedSingle)
			{
				Size	border = SystemInformation.BorderSize;
				rect.Deflate(border.Width);
			}
			else
			{
				rect.Deflate(SystemInformation.Border3DSize.Width);
			}

			ncParams.rgrc1 = NativeHelper.FromRectangle(rect);
			if (m.WParam == IntPtr.Zero)
				Marshal.StructureToPtr(ncParams.rgrc1, m.LParam, false);
			else
				Marshal.StructureToPtr(ncParams, m.LParam, false);
			m.Result = new IntPtr(0x0600);
		}

		private void WmPrintClient(ref Message m)
		{
			// WM_PRINTCLIENT is handled here only when a target DC is supplied in wParam and
			// erasing is enabled; the whole client area is then rendered into that DC.
			if (_renderer.EraseControlBackground && EraseBackground && (m.WParam != IntPtr.Zero))
			{
				this.WmPaint(m.WParam);
				m.Result = IntPtr.Zero;
			}
			else
			{
				base.WndProc (ref m);
			}
		}

		/// <summary>
		/// Shared by WM_PAINT with a DC and by WM_PRINTCLIENT: it renders the full client rectangle
		/// with no clip and blits it into the given DC.
		/// </summary>
		private void WmPaint(IntPtr hDC)
		{
			RectangleX	client = NativeHelper.GetClientRect(this.Handle);
			GDISurface		surface = ((IRendererContext)_renderer).GetSurface(client.Size);

			this.OnPaint(surface, client, client);
			surface.BitBlt(hDC, client);
		}

		#region Control Properties

		public override object Renderer
		{
			get
			{
				return _renderer;
			}
			set
			{
				_renderer = (ISplitterRenderer)value;
				base.Renderer = value;
			}
		}

		public override void Refresh()
		{
			base.Refresh();

			if (this.IsExtended)
				this.UpdateControlColors();
		}

		#endregion

		#region IPaletteControl Implementation

		void IPaletteControl.UpdateControlColors()
		{
			this.UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			this.RestoreControlColors();
		}

		#endregion

		#region IDisposable Implementation

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_control	= null;
				_renderer	= null;
			}

			base.Dispose(disposing);
		}

		#endregion
		#region Drawing methods

		/// <summary>
		/// Picks the fill from BackColor. KnownColor.Control uses the renderer's default background
		/// brush, and any other system colour, such as SystemColors.Window, uses the renderer's
		/// brush for that colour index. A plain colour is filled as it is.
		/// </summary>
		internal void OnPaint(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GDIColor	color = new GDIColor(_control.BackColor);

			if (color.ColorIndex == KnownColor.Control)
				surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
			else if (color.IsSystemColor)
				surface.FillRectangle(clip, ((IRendererContext)_renderer).GetSystemBrush(color.ColorIndex));
			else
				surface.FillRectangle(clip, color);
		}

		#endregion
		#region Control Colors

		private void UpdateControlColors()
		{
			try
			{
				// Colours are swapped only when the renderer does not erase the background itself,
				// overriding is enabled and the original colour is a system colour. Any exception
				// is swallowed.
				if (!_renderer.EraseControlBackground || !this.EraseBackground)
					if (_renderer.OverrideControlColors  && _backColor.IsSystemColor)
						_control.BackColor = ((IRendererContext)_renderer).GetSystemColor(_backColor.ToKnownColor()).ToColor();
			}
			catch{}
		}

		private void RestoreControlColors()
		{
			try
			{
				if (!_renderer.EraseControlBackground || !this.EraseBackground)
					if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
						_control.BackColor = _backColor;
			}
			catch{}
		}

		#endregion
		#region Extender Overrides

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			this.UpdateNCMetrics();
			this.UpdateControlColors();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			this.UpdateNCMetrics();
			this.RestoreControlColors();
		}

		#endregion
	}
}
