/*
 * Paints a themed background and colours for an ordinary control. WM_ERASEBKGND is drawn into an
 * off-screen surface from the renderer and only the clip box is copied to the device context. When
 * the back colour is transparent, the parent background or a chosen background control is painted
 * there instead. The fore and back colours captured at construction decide which renderer system
 * colours to apply, and they are written back when the extension is removed.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using System.Drawing.Design;
   
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	internal sealed class SalControlExtender : WinFormsExtenderControl, ITransparentControl, IPaletteControl
	{
		#region Fields

		/// <summary>
		/// Kept separately from the base field, which Dispose clears on its own.
		/// </summary>
		private Control					_control;
		private Control					_bkgrdControl;
		private IRendererContext		_renderer;

		private Color					_foreColor;
		private Color					_backColor;		

		#endregion

		#region Constructors

		public SalControlExtender(Control control)
			: base(control)
		{
			_control					= control;
			// Captured once. Only system colours are later replaced, and RestoreControlColors
			// writes these originals back.
			_foreColor					= _control.ForeColor;
			_backColor					= _control.BackColor;
		}

		#endregion

		#region WindowExtender Members

		/// <summary>
		/// A value that is not an IPanelRenderer throws InvalidCastException before the base stores
		/// it.
		/// </summary>
		public override object Renderer
		{
			get{return _renderer;}
			set
			{
				_renderer	= (IPanelRenderer)value;
				base.Renderer = value;
			}
		}

		/// <summary>
		/// Colours are reapplied only while extended, after the invalidate.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh ();
			if(this.IsExtended)
				UpdateControlColors();
		}

		#endregion

		#region IPaletteControl Members

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		#endregion

		#region ITransparentControl Members

		Control ITransparentControl.BackgroundControl
		{
		get{return _bkgrdControl;}
		set{_bkgrdControl = value;}
		}
		#endregion

		#region IWindowTarget Members

		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
			case WinMessages.WM_ERASEBKGND:
				WmEraseBkgrd(ref m);
				break;
			default:
				base.WndProc(ref m);
				break;
			}
		}

		/// <summary>
		/// Handled only when the renderer erases backgrounds and a device context was supplied.
		/// Otherwise default handling runs. The result of 1 reports the background as erased even
		/// when the clip box is empty.
		/// </summary>
		private void WmEraseBkgrd(ref Message m)
		{
			if(_renderer.EraseControlBackground && m.WParam != IntPtr.Zero)
			{
				IntPtr hdc = m.WParam;
				NativeMethods.RECT rect;
				NativeMethods.GetClipBox(hdc, out rect);
				RectangleX clipRect = NativeHelper.ToRectangle(rect);
				if(clipRect.IsValid)
				{
					RectangleX clientRect = NativeHelper.GetClientRect(m.HWnd);
					// The surface is sized to the client area, and the clip box limits both the
					// drawing and the copy.
					GDISurface	surface = _renderer.GetSurface(clientRect.Size);
					surface.SelectClip(clipRect);

					OnPaintBackground(surface, clientRect, clipRect);
					surface.BitBlt(hdc, clipRect);
				}
			m.Result = new IntPtr(1);
			}
			else
				base.WndProc(ref m);
		}
		#endregion //IWindowTarget Members

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if(disposing && !IsDisposed)
			{
				_control					= null;
				_bkgrdControl			= null;
				_renderer					= null;
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Background order: a transparent colour paints the parent or, if it has a handle and is
		/// visible, the background control; KnownColor.Control uses the renderer's default brush;
		/// other system colours use the renderer's brush; anything else is filled solid. Any
		/// background image is drawn on top.
		/// </summary>
		internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GDIColor backColor = new GDIColor(_control.BackColor);
			if(backColor.IsTransparent)
			{
				Control parent = _control.Parent;
				if( _bkgrdControl != null && 
						_bkgrdControl.IsHandleCreated && 
						NativeMethods.IsWindowVisible(_bkgrdControl.Handle) )
					parent = _bkgrdControl;
				
				DrawParentBackground(surface, parent, client, clip);
			}
			else if(backColor.ColorIndex == KnownColor.Control)
				surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
			else if(backColor.IsSystemColor)
				surface.FillRectangle(clip, _renderer.GetSystemBrush(backColor.ColorIndex));
			else
				surface.FillRectangle(clip, backColor);

			if(_control.BackgroundImage != null)
			{
				RectangleX	tempRect	= _control.DisplayRectangle;
				SystemPaint.DrawBackgroundImage(surface, _control, tempRect, clip, tempRect.Location);
			}
		}

		private void UpdateControlColors()
		{
			try
			{
				// The back colour is overridden only when the renderer does not erase the
				// background itself. Any exception is swallowed, leaving the colours as they were.
				if(!_renderer.EraseControlBackground && _renderer.OverrideControlColors)
				if(_backColor.IsSystemColor)
					_control.BackColor	=		_renderer.GetSystemColor(_backColor.ToKnownColor()).ToColor();
				
				if(_renderer.OverrideControlColors)
					if(_foreColor.IsSystemColor)
						_control.ForeColor = _renderer.GetSystemColor(_foreColor.ToKnownColor()).ToColor ();
			} 
			catch {}
		}

		private void RestoreControlColors()
		{
			try 
			{
				if(!_renderer.EraseControlBackground && _renderer.OverrideControlColors)
					if(_backColor.IsSystemColor)
						_control.BackColor = _backColor;

				if(_renderer.OverrideControlColors)
					if(_foreColor.IsSystemColor)
						_control.ForeColor = _foreColor;
			} 
			catch{}
		}

		#endregion //Methods

		#region WinFormsExtenderControl Members

		/// <summary>
		/// Applies colours and repaints once a handle exists.
		/// </summary>
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);
			UpdateControlColors();
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl (handle);
			RestoreControlColors();
			Invalidate();
		}

		#endregion
	}
}
