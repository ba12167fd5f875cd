/*
 * Lays out a horizontal scroll bar and converts between scroll values and thumb pixels. The bar
 * has two arrow buttons, the track between them, a thumb, and the two track segments on either
 * side of the thumb. PerformLayout sets the arrows and track from the bounds, and SetScrollInfo
 * clamps the range, page and position; both recompute the thumb, so the thumb gets a size only
 * once a track wider than 12 pixels exists. ScrollThumb moves the thumb by pixels during a drag,
 * and ThumbPosition maps its pixel offset back to a value.
 */
using System;
using System.Windows.Forms;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal sealed class HScrollBarLayout: IScrollBarLayout, ILayoutManager
	{
		private const int MINIMUM_SCROLLBAR_HEIGHT	= 6;
		private const int MINIMUM_THUMB_WIDTH		= 12;
		
		/// <summary>
		/// Indexed by ScrollBarHitCode values cast to int.
		/// </summary>
		private RectangleX[] _parts = new RectangleX[7];
		private RectangleX _bounds;
		private RectangleX _track;
		private ScrollBarStates	_state;
		
		private int _arrowWidth;				
		private int _minimum;
		private int _maximum;
		private int _pageSize;
		private int _pagePos;
		private int _position;
		private bool _visible;
		private bool _enabled;
		
		public HScrollBarLayout()
		{
			_minimum = 0;
			_maximum = 100;
			_arrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
		}
		
		
		/// <summary>
		/// The page is clamped to 0 through the range size (max - min + 1), and the position to min
		/// through max - (page - 1). For example, 0..99 with page 10 and pos 95 gives position 90.
		/// _pagePos keeps the raw page argument.
		/// </summary>
		public void SetScrollInfo(int min, int max, int pos, int page)
		{
			_minimum = min;
			_maximum = max;			
			_pagePos = page;
			int temp = _maximum - _minimum + 1;
			_pageSize = Math.Min(Math.Max(0, page), temp);
			_position = Math.Max(pos, _minimum);
			_position = Math.Min(_position, _maximum - Math.Max(_pageSize - 1, 0));
						
			_parts[(int)ScrollBarHitCode.Thumb] = this.CalculateThumbRectangle();			
		}
		
		/// <summary>
		/// Clamps the thumb's new left edge into the track and rebuilds the two track segments
		/// around it. _position is not changed; ThumbPosition derives the value from the thumb.
		/// </summary>
		public void ScrollThumb(PointX location)
		{
			RectangleX temp = _parts[(int)ScrollBarHitCode.Thumb];
			int x = location.X;
			if (x < _track.Left) 
				x = _track.Left;
			if (x + temp.Width > _track.Right)
				x = _track.Right - temp.Width;		
						
			_parts[(int)ScrollBarHitCode.Thumb].X = x;
			temp.X = x;		
			_parts[(int)ScrollBarHitCode.UpLeftTrack]   = new RectangleX(_track.Left, _track.Top, temp.Left, _track.Bottom);
			_parts[(int)ScrollBarHitCode.DownRightTrack] = new RectangleX(temp.Right, _track.Top, _track.Right, _track.Bottom);
		}
		
		/// <summary>
		/// Arrows and thumb are tested before the track segments, and any other point inside the
		/// bounds counts as the right-hand track.
		/// </summary>
		public ScrollBarHitCode HitTest(PointX mouse)
		{
			if (_bounds.Contains(mouse))
			{
				if (_parts[(int)ScrollBarHitCode.UpLeftArrow].Contains(mouse))
					return ScrollBarHitCode.UpLeftArrow;
				
				if (_parts[(int)ScrollBarHitCode.DownRightArrow].Contains(mouse))
					return ScrollBarHitCode.DownRightArrow;
				
				if (_parts[(int)ScrollBarHitCode.Thumb].Contains(mouse))
					return ScrollBarHitCode.Thumb;
				
				if (_parts[(int)ScrollBarHitCode.UpLeftTrack].Contains(mouse))
					return ScrollBarHitCode.UpLeftTrack;
				
				return ScrollBarHitCode.DownRightTrack;
			}
			return ScrollBarHitCode.NoWhere;
		}
							
		#region IScrollBarLayout Collection
		/// <summary>
		/// True when the thumb touches the right or left end of the track.
		/// </summary>
		public bool IsMaximumPos { get { return _parts[(int)ScrollBarHitCode.Thumb].Right == _track.Right; } }
		public bool IsMinimumPos { get{ return _parts[(int)ScrollBarHitCode.Thumb].Left == _track.Left; } }		
		public ScrollBarType Type { get{ return ScrollBarType.Horizontal; } }		
		
		public int	   Minimum { get { return _minimum; } }
		public int	   Maximum { get { return _maximum; } }
		public int	   PagePos { get { return _pagePos; } }
		public int		  Page { get { return _pageSize; } }
		public int	  Position { get { return _position; } }
		public int  ThumbPosition { get { return this.CalculateThumbPosition(); } }
		
		public RectangleX UpLeftArrow		{ get { return _parts[(int)ScrollBarHitCode.UpLeftArrow]; } }
		public RectangleX DownRightArrow	{ get { return _parts[(int)ScrollBarHitCode.DownRightArrow]; } }
		public RectangleX Thumb				{ get { return _parts[(int)ScrollBarHitCode.Thumb]; } }
		public RectangleX Track				{ get { return _track; } }
		
		public RectangleX UpLeftTrack		{ get { return _parts[(int)ScrollBarHitCode.UpLeftTrack]; } }
		public RectangleX DownRightTrack	{ get { return _parts[(int)ScrollBarHitCode.DownRightTrack]; } }
				
		public int ArrowSize
		{
			get{ return _arrowWidth; }
			set{ _arrowWidth = value; }
		}
		
		public bool Visible
		{
			get{ return _visible; }
			set{ _visible = value; }
		}
		
		public bool Enabled
		{
			get{ return _enabled; }
			set{ _enabled = value; }
		}
		
		public ScrollBarStates State
		{
			get{ return _state; }
			set{ _state = value; }
		}
		
		public void PerformLayout(RectangleX bounds)
		{			
			_bounds = bounds;
			int arrowSize = _arrowWidth;
			// When the bar is narrower than two arrows, each arrow gets half the width and the
			// track is empty; for example, width 20 with arrow 16 gives arrows of 10.
			if (bounds.Width < arrowSize * 2)
			{
				arrowSize = bounds.Width / 2;
			}
			_parts[(int)ScrollBarHitCode.UpLeftArrow] = 
					new RectangleX(bounds.Left, bounds.Top, bounds.Left + arrowSize, bounds.Bottom);
			_parts[(int)ScrollBarHitCode.DownRightArrow] =
					new RectangleX(bounds.Right - arrowSize, bounds.Top, bounds.Right, bounds.Bottom);
			_track = new RectangleX(bounds.Left + arrowSize, bounds.Top, bounds.Right - arrowSize, bounds.Bottom);
			
			_parts[(int)ScrollBarHitCode.Thumb] = this.CalculateThumbRectangle();
		}
		
		int ILayoutManager.HitTest(PointX mouse)
		{
			return (int)this.HitTest(mouse);
		}
		
		public RectangleX[] Parts { get { return _parts; } }

		public RectangleX Bounds { get {  return _bounds; } }
		
		#endregion
				
		#region Private Functions
		private RectangleX CalculateThumbRectangle()
		{			
			RectangleX thumb = RectangleX.Empty;
			// A thumb is built only for a valid page, a non-empty range and a track wider than 12
			// pixels. Otherwise the thumb is empty.
			if (_pageSize >= 0 && _pageSize <= _maximum && _maximum != _minimum && _track.Width > MINIMUM_THUMB_WIDTH)
			{				
				// Thumb width is (page - 1) over the range, times the track width, clamped to 12
				// through the track width; the long cast keeps the product from overflowing. For
				// example, 0..99, page 10, track 200 gives 9 * 200 / 99 = 18.
				int thumbWidth = (int)(((long) (_pageSize - 1) * _track.Width) / (_maximum - _minimum));
				if (thumbWidth < MINIMUM_THUMB_WIDTH) 
					thumbWidth = MINIMUM_THUMB_WIDTH;
				if (thumbWidth > _track.Width)
					thumbWidth = _track.Width;

				// The offset scales the free track by (pos - min) / (max - min - page), with the
				// divisor forced to 1 when it is zero. Continuing the example with pos 45: 182 *
				// 45 / 89 = 92.
				int t = (_maximum - _minimum - _pageSize);
				if (t == 0) t = 1;
				int thumbPos = (int)(((long) (_track.Width - thumbWidth) * (_position - _minimum)) / t);
				
				if (_track.Left + thumbPos + thumbWidth > _track.Right)
					thumbPos = _track.Width - thumbWidth;
								
				thumb = new RectangleX(_track.Left + thumbPos, _track.Top, _track.Left + thumbPos + thumbWidth, _track.Bottom);					
				_parts[(int)ScrollBarHitCode.UpLeftTrack]   = new RectangleX(_track.Left, _track.Top, thumb.Left, _track.Bottom);
				_parts[(int)ScrollBarHitCode.DownRightTrack] = new RectangleX(thumb.Right, _track.Top, _track.Right, _track.Bottom);
			}
			else
			{
				// With no thumb, the track is split into halves at its midpoint.
				_parts[(int)ScrollBarHitCode.UpLeftTrack]   = new RectangleX(_track.Left, _track.Top, _track.Left + (_track.Width / 2), _track.Bottom);
				_parts[(int)ScrollBarHitCode.DownRightTrack] = new RectangleX(_track.Left + _track.Width / 2, _track.Top, _track.Right, _track.Bottom);
			}
			return thumb;
		}
		
		/// <summary>
		/// The inverse of the thumb placement maps the thumb offset back through max - min - page +
		/// 1; thumb offset 92 in the example gives 92 * 90 / 182 = 45. A thumb filling the whole
		/// track yields the minimum.
		/// </summary>
		private int CalculateThumbPosition()
		{
			RectangleX thumb = _parts[(int)ScrollBarHitCode.Thumb];
			int d = _track.Width - thumb.Width;
			if (d != 0)
				return _minimum + (int)((long) (thumb.Left - _track.Left) * (_maximum - _minimum - _pageSize + 1) / d);
			return _minimum;		
		}
		#endregion
		
		public bool IsValid
		{
			// Visible, and either enabled or with a minimum and maximum both non-zero (&& binds
			// before ||).
			get{ return _visible && (_enabled || _minimum != 0 && _maximum != 0); }
		}
}
}
