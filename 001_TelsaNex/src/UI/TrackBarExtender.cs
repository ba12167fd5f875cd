using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// A custom TrackBarExtender class that decides how to draw a
	/// TrackBar
	/// based on the visual style renderer
	/// </summary>
	internal sealed class TrackBarExtender : WinFormsExtenderControl
	{
		#region Constants

		/// <summary>
		/// Reflected WM_CTLCOLORSTATIC message
		/// </summary>
		private const int SM_REFLECT_CTLCOLORSTATIC = 0x9138;

		/// <summary>
		/// Reflected notification message
		/// </summary>
		private const int SM_REFLECT_NOTIFY = 0x9400;

		/// <summary>
		/// Custom draw item: tick marks
		/// </summary>
		private const int TBCD_TICS = 1;

		/// <summary>
		/// Custom draw item: thumb
		/// </summary>
		private const int TBCD_THUMB = 2;

		/// <summary>
		/// Custom draw item: channel
		/// </summary>
		private const int TBCD_CHANNEL = 3;

		/// <summary>
		/// TrackBar style that paints the parent background
		/// </summary>
		private const int TBS_TRANSPARENTBKGND = 0x1000;

		#endregion

		#region Fields

		/// <summary>
		/// TrackBar being extended
		/// </summary>
		private TrackBar _control;

		/// <summary>
		/// Renderer to use when painting
		/// </summary>
		private ITrackBarRenderer _renderer;

		/// <summary>
		/// Thumb rectangle
		/// </summary>
		private RectangleX _thumbRect;

		/// <summary>
		/// Draw transparent flag
		/// </summary>
		private bool _drawTransparent;

		#endregion

		#region Constructors

		public TrackBarExtender(TrackBar control) :
			base(control)
		{
			_control = control;
			_drawTransparent = ( _control.Parent is TabPage || _control.Parent is GroupBox );
			_control.ParentChanged += control_ParentChanged;
		}

		void control_ParentChanged(object sender, EventArgs e)
		{
			if (_control.Parent != null)
			{
				_drawTransparent = (_control.Parent is TabPage || _control.Parent is GroupBox);
			}
		}

		#endregion

		#region Methods

		public override void Refresh()
		{
			base.Refresh ();
			if (IsExtended) RefreshControl();
		}

		/// <summary>
		/// Gets or sets the renderer.
		/// </summary>
		public override object Renderer
		{
			get
			{
				return _renderer;
			}
			set
			{
				_renderer = (ITrackBarRenderer) value;
				base.Renderer = value;
			}
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case (SM_REFLECT_CTLCOLORSTATIC):
					WmCtlColorStatic(ref m);
					break;
				case (SM_REFLECT_NOTIFY):
					SmReflectNmCustomDraw(ref m);
					break;
				case (NativeMethods.WM_MOVE):
					WmMove(ref m);
					break;
				default :
					base.WndProc (ref m);
					break;
			}
		}

		private void WmEraseBkgrd(ref Message m)
		{
			IntPtr hdc = m.WParam;
			RectangleX bounds = NativeHelper.GetClientRect( m.HWnd );
			GDISurface surf = _renderer.GetSurface(bounds.Size);
			surf.FillRectangle(bounds, _renderer.BkgrdBrush);
			surf.BitBlt( hdc, bounds );
			m.Result = new IntPtr( 1 );
		}

		private void WmCtlColorStatic(ref Message m)
		{
			if (_drawTransparent)
			{
				// Check if control is being drawn transparent and return a NULL_BRUSH in that case.
				m.Result = NativeMethods.GetStockObject(NativeMethods.NULL_BRUSH);
				return;
			}

			GDIColor gdiColor = new GDIColor(_control.BackColor);
			if(gdiColor.ColorIndex == System.Drawing.KnownColor.Control)
			{
				m.Result = _renderer.BkgrdBrush.Handle;
			}
			else
			{
				if(gdiColor.IsSystemColor)
				{
					m.Result = _renderer.GetSystemBrush(gdiColor.ColorIndex).Handle;
				}
			}
		}

		/// <summary>
		/// Paints the parent background if TrackBar is inside a parent that does not clip its children.
		/// </summary>
		/// <param name="m">Windows message</param>
		private void WmMove(ref Message m)
		{
			base.WndProc (ref m);
			if (_drawTransparent)
			{
				RefreshControl();
			}
		}

		/// <summary>
		/// SM_REFLECT_NM_CUSTOMDRAW
		/// </summary>
		/// <param name="m">Windows message</param>
		private void SmReflectNmCustomDraw(ref Message m)
		{
			NativeMethods.NMHDR nm = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
			switch ( nm.code )
			{
				case(NativeMethods.NM_CUSTOMDRAW):
					NativeMethods.NMCUSTOMDRAW nmcd = (NativeMethods.NMCUSTOMDRAW)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMCUSTOMDRAW));
					switch ( nmcd.dwDrawStage )
					{
						case ( NativeMethods.CDDS_PREPAINT ):
							m.Result = (IntPtr)(NativeMethods.CDRF_NOTIFYITEMDRAW);
							break;

						case (NativeMethods.CDDS_ITEMPREPAINT):
						{
							RectangleX bounds = NativeHelper.GetClientRect(m.HWnd);
							GDISurface surf = _renderer.GetSurface(bounds.Size);
							surf.Attach(nmcd.hdc);
							int dwItemSpec = (int)nmcd.dwItemSpec.ToInt64();
							switch ( dwItemSpec )
							{
								case (TBCD_TICS):
								{
									if (_drawTransparent)
									{
										// Paint the parent background if needed.
										DrawParentBackground(surf, _control.Parent, bounds, bounds);
									}
									m.Result = (IntPtr)NativeMethods.CDRF_DODEFAULT;
									break;
								}

								case (TBCD_CHANNEL):
								{
									if (nmcd.rc.IsValid)
									{
										RectangleX partRect = NativeHelper.ToRectangle(nmcd.rc);
										TrackBarParts part = (_control.Orientation == Orientation.Horizontal) ? TrackBarParts.Track : TrackBarParts.TrackVert;
										if (_drawTransparent && !_thumbRect.IsEmpty)
										{
											surf.SelectClip(_thumbRect);
											// Paint the parent background if needed.
											DrawParentBackground(surf, _control.Parent, bounds, _thumbRect);
											surf.ResetClip();
										}
										_renderer.DrawTrackBar(surf, partRect, part, TrackBarStates.Normal);
									}
									m.Result = (IntPtr)NativeMethods.CDRF_SKIPDEFAULT;
									break;
								}

								case (TBCD_THUMB):
								{
									if (nmcd.rc.IsValid)
									{
										RectangleX partRect = NativeHelper.ToRectangle(nmcd.rc);
										_thumbRect = partRect;
										if (_drawTransparent)
										{
											surf.SelectClip(partRect);
											// Paint parent background if needed.
											DrawParentBackground(surf, _control.Parent, bounds, partRect);
											surf.ResetClip();
										}
										TrackBarParts part;
										// Check the TrackBar orientation.
										if (_control.Orientation == Orientation.Horizontal)
										{
											// TrackBar orientation is horizontal, hence sets Top or Bottom thumb part.
											if (_control.TickStyle == TickStyle.TopLeft)
												part = TrackBarParts.ThumbTop;
											else if(_control.TickStyle == TickStyle.Both)
												part = TrackBarParts.Thumb;
											else
												part = TrackBarParts.ThumbBottom;
										}
										else
										{
											// TrackBar orientation is Vertical, hence sets Left or Right thumb part.
											if (_control.TickStyle == TickStyle.TopLeft)
												part = TrackBarParts.ThumbLeft;
											else if (_control.TickStyle == TickStyle.Both)
												part = TrackBarParts.ThumbVert;
											else
												part = TrackBarParts.ThumbRight;
										}

										// Check the TrackBar state.
										TrackBarThumbStates state;
										if(!_control.Enabled)
										{
											state = TrackBarThumbStates.Disabled ;
										}
										else if( (nmcd.uItemState & NativeMethods.CDIS_SELECTED) != 0)
										{
											state = TrackBarThumbStates.Pressed;
										}
										else if(_control.Focused)
										{
											state = TrackBarThumbStates.Focused;
										}
										else
										{
											state = TrackBarThumbStates.Normal;
										}
										_renderer.DrawThumb(surf, partRect, part, state);
									}
									m.Result = (IntPtr)NativeMethods.CDRF_SKIPDEFAULT;
									break;
								}

								default :
									break;
							}
							surf.Detach(nmcd.hdc);
							break;
						}
						
						default:
							// TrackBar needs to draw its own background.
							m.Result = new IntPtr(0);
							break;
					}
					break;

				default :
					base.WndProc (ref m);
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(!IsDisposed)
				{
					_control.ParentChanged -= control_ParentChanged;
					_renderer = null;
					_control = null;
				}
			}
			base.Dispose (disposing);
		}

		private void RefreshControl()
		{
			if(IsHandleCreated)
			{
				NativeMethods.SendMessageW(Handle, NativeMethods.TBM_SETRANGEMAX, 1, _control.Maximum);
			}
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl (handle);
			int style = NativeHelper.GetWindowLongInt(handle, NativeMethods.GWL_STYLE);
			// the TrackBar paints its parent background itself when it has the TBS_TRANSPARENTBKGND style.
			if( ( style & TBS_TRANSPARENTBKGND ) != 0)
			{
				_drawTransparent = false;
			}
			RefreshControl();
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl (handle);
			RefreshControl();
			Invalidate();
		}

		#endregion
	}
}
