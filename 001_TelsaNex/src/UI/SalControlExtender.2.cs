/*
 * Lets the renderer paint a WinForms control's background and swap its system colors for the
 * renderer's own. The constructor saves the control's ForeColor and BackColor. InitializeControl
 * and Refresh (when extended) apply renderer colors through UpdateControlColors, and
 * RestoreControl writes the saved colors back. WM_ERASEBKGND is sent to WmEraseBkgrd, which builds
 * the background on a renderer surface through OnPaintBackground and blits only the clip box to
 * the supplied DC.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	internal sealed class SalControlExtender : WinFormsExtenderControl, ITransparentControl, IPaletteControl
	{
		#region Fileds
		private Control			_control;			// Reference to the windows control.
		private Control			_bkgrdControl;		// Reference to the transparent background control.
		private IRendererContext _renderer;			// Reference to the window renderer object

		/// <summary>
		/// Saved at construction and never updated, so UpdateControlColors always maps the first
		/// colors rather than already-mapped ones, and RestoreControlColors can put them back.
		/// </summary>
		private Color			_foreColor;
		private Color			_backColor;
		#endregion

		#region Constructors
		public SalControlExtender(Control control) : base(control)
		{
			_control		= control;
			_foreColor		= _control.ForeColor;
			_backColor		= _control.BackColor;
		}
		#endregion

		#region Public Properties
		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (IPanelRenderer)value;
				base.Renderer = value;
			}
		}
		#endregion

		#region Overrides Methods
		public override void Refresh() 
		{
			base.Refresh();

			if(IsExtended)
			{
				UpdateControlColors();
			}
		}

		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		Control ITransparentControl.BackgroundControl
		{
			get { return _bkgrdControl; }
			set { _bkgrdControl = value; }
		}

		// This method handles all windows messages
		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
			case NativeConstants.WM_ERASEBKGND:
				WmEraseBkgrd(ref m);
				break;

			default:
				base.WndProc(ref m);
				break;
			}
		}
		#endregion

		#region Messages Handling
		private void WmEraseBkgrd(ref Message m)
		{
			// Takes over only when the renderer erases backgrounds and the message carries a DC;
			// otherwise default handling erases.
			if(_renderer.EraseControlBackground == true && m.WParam != IntPtr.Zero)
			{
				IntPtr hdc = m.WParam;
				NativeMethods.RECT clipRect;

				NativeMethods.GetClipBox(hdc, out clipRect);

				RectangleX clip = NativeHelper.ToRectangle(clipRect);

				// An empty clip box skips drawing but still reports the background as erased.
				if(clip.IsValid)
				{
					// Get the dimensions of the client area
					RectangleX rect	= NativeHelper.GetClientRect(m.HWnd);

					GDISurface surface = _renderer.GetSurface(rect.Size);
					surface.SelectClip(clip);

					// Fill the API surface with a memory bitmap
					OnPaintBackground(surface, rect, clip);

					surface.BitBlt(hdc, clip);
				}
				// Returning TRUE tells Windows the background is erased, so no default erase
				// paints over the surface.
				m.Result = (IntPtr)NativeConstants.TRUE;
			}
			else
			{
				base.WndProc(ref m);
			}
		}
		#endregion

		#region Overrides Dispose(Boolean)
		protected override void Dispose(bool disposing)
		{
			if(disposing && !this.IsDisposed)
			{
				_control			= null;
				_bkgrdControl		= null;
				_renderer			= null;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Overrides InitializeControl(IntPtr)
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			UpdateControlColors();
			Invalidate();
		}
		#endregion

		#region Overrides RestoreControl(IntPtr)
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			RestoreControlColors();
			Invalidate();
		}
		#endregion

		#region Methods
		internal void OnPaintBackground(GDISurface surface, RectangleX client, RectangleX clip)
		{
			GDIColor backColor = new GDIColor(_control.BackColor);

			// Draw the parent control if the back color of the panel is transparent 
			if (backColor.IsTransparent)
			{
				Control parent = _control.Parent;

				// Determines if the background control provides the right background
				if(_bkgrdControl != null && _bkgrdControl.IsHandleCreated &&
					NativeMethods.IsWindowVisible(_bkgrdControl.Handle))
				{
					parent = _bkgrdControl;
				}

				DrawParentBackground(surface, parent, client, clip);
			}
			else
			{
				// KnownColor.Control uses the renderer's default brush, other system colors use
				// the renderer's brush for that index, and custom colors are filled as given.
				if(backColor.ColorIndex == KnownColor.Control)
					surface.FillRectangle(clip, _renderer.DefaultBkgrdBrush);
				else if(backColor.IsSystemColor)
					surface.FillRectangle(clip, _renderer.GetSystemBrush(backColor.ColorIndex));
				else
					surface.FillRectangle(clip, backColor);
			}

			if(_control.BackgroundImage != null)
			{
				// The image is drawn over the fill, anchored at the DisplayRectangle origin.
				RectangleX outter =	(RectangleX)_control.DisplayRectangle;

				SystemPaint.DrawBackgroundImage(surface, _control, outter, clip, outter.Location);
			}
		}

		private void UpdateControlColors()
		{
			try
			{
				// BackColor is swapped only when the renderer does not paint the background
				// itself; ForeColor is swapped either way, but only for system colors when
				// overriding is on.
				if(_renderer.EraseControlBackground == false)
				{
					if(_renderer.OverrideControlColors == true && _backColor.IsSystemColor == true)
					{
						_control.BackColor = _renderer.GetSystemColor(_backColor.ToKnownColor()).ToColor();
					}
				}

				if(_renderer.OverrideControlColors == true && _foreColor.IsSystemColor == true)
				{
					_control.ForeColor = _renderer.GetSystemColor(_foreColor.ToKnownColor()).ToColor();
				}
			}
			catch{}
		}

		/// <summary>
		/// Uses the same conditions as UpdateControlColors, so only properties that method could
		/// change are reset to the saved colors.
		/// </summary>
		private void RestoreControlColors()
		{
			try
			{
				if(_renderer.EraseControlBackground == false)
				{
					if(_renderer.OverrideControlColors == true && _backColor.IsSystemColor == true)
					{
						_control.BackColor = _backColor;
					}
				}

				if(_renderer.OverrideControlColors == true && _foreColor.IsSystemColor == true)
				{
					_control.ForeColor = _foreColor;
				}
			}
			catch{}
		}
		#endregion
	}
}
