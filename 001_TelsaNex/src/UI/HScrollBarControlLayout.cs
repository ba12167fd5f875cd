/*
 * Computes the pixel geometry of a horizontal scroll bar (two arrow buttons, the track between
 * them, the thumb, and the track pieces on each side) and maps between scroll values and thumb
 * pixels. PerformLayout sets the bounds and track, and SetScrollInfo clamps range, page and
 * position; both recompute the thumb, which stays empty until the track is wider than the minimum
 * thumb width. ScrollThumb moves the thumb in pixels during a drag without changing Position, and
 * ThumbPosition turns the thumb's pixel offset back into a scroll value. HitTest classifies a
 * point against the cached rectangles.
 */
using System;
using System.Windows.Forms;

using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;



namespace TelsaNex.UI
{
	internal sealed class HScrollBarControlLayout : IScrollBarLayout, ILayoutManager
	{
		/// <summary>
		/// Slots of _parts addressed by the index constants below; Parts hands out this same array,
		/// so callers see later updates.
		/// </summary>
		private const int					PART_COUNT		= 7;
		private const int					UPLEFT_ARROW	= 0;
		private const int					DOWNRIGHT_ARROW	= 1;
		private const int					THUMB			= 2;
		private const int					UPLEFT_TRACK	= 4;
		private const int					DOWNRIGHT_TRACK	= 5;

		private RectangleX[]				_parts;
		private RectangleX					_bounds;
		private RectangleX					_track;

		private ScrollBarStates				_state;

		private int							_arrowWidth;

		private int							_minimum;
		private int							_maximum;
		private int							_pageSize;
		/// <summary>
		/// _pagePos keeps the page exactly as passed to SetScrollInfo, while _pageSize holds the
		/// clamped value.
		/// </summary>
		private int							_pagePos;
		private int							_position;

		private bool						_visible;
		private bool						_enabled;


#region		Constructors

		public HScrollBarControlLayout()
		{
			_parts = new RectangleX[PART_COUNT];

			_minimum = 0;
			_maximum = 100;
			_arrowWidth = SystemInformation.HorizontalScrollBarArrowWidth;
		}

#endregion

		public void SetScrollInfo(int min, int max, int pos, int page)
		{
			_minimum = min;
			_maximum = max;

			_pagePos = page;

			// Example: min 0, max 100, page 10, pos 95 gives amount 101, _pageSize 10 and
			// _position min(95, 100 - 9) = 91, the last position at which a full page still fits.
			int amount = _maximum - _minimum + 1;

			_pageSize = Math.Min(Math.Max(0, page), amount);
			_position = Math.Max(pos, _minimum);
			_position = Math.Min(_position, _maximum - Math.Max(_pageSize - 1, 0));

			_parts[THUMB] = CalculateThumbRectangle();
		}

		public void ScrollThumb(PointX location)
		{
			// The thumb keeps its width; only its left edge moves, clamped so the thumb stays
			// inside the track.
			RectangleX thumb = _parts[THUMB];

			int left = location.X;

			if (left < _track.Left)
				left = _track.Left;

			if (left + thumb.Width > _track.Right)
				left = _track.Right - thumb.Width;

			_parts[THUMB].X = left;
			thumb.X = left;

			// The track pieces are rebuilt around the moved thumb so that HitTest reflects the
			// drag.
			_parts[UPLEFT_TRACK]		= new RectangleX(_track.Left, _track.Top, thumb.Left, _track.Bottom);
			_parts[DOWNRIGHT_TRACK]	= new RectangleX(thumb.Right, _track.Top, _track.Right, _track.Bottom);
		}

		public ScrollBarHitCode HitTest(PointX mouse)
		{
			if (_bounds.Contains(mouse))
			{
				// Checked in the order arrows, thumb, left track; any other point inside the
				// bounds counts as the right track.
				if (_parts[UPLEFT_ARROW].Contains(mouse))
					return ScrollBarHitCode.UpLeftArrow;

				if (_parts[DOWNRIGHT_ARROW].Contains(mouse))
					return ScrollBarHitCode.DownRightArrow;

				if (_parts[THUMB].Contains(mouse))
					return ScrollBarHitCode.Thumb;

				if (_parts[UPLEFT_TRACK].Contains(mouse))
					return ScrollBarHitCode.UpLeftTrack;

				return ScrollBarHitCode.DownRightTrack;
			}

			return ScrollBarHitCode.NoWhere;
		}





		#region		IScrollBarLayout

		public bool IsMaximumPos
		{
			// Both are judged by the thumb's pixel edges rather than by Position, so they also
			// hold during a drag.
			get { return (_parts[THUMB].Right == _track.Right); }
		}

		public bool IsMinimumPos
		{
			get { return (_parts[THUMB].Left == _track.Left); }
		}

		public ScrollBarType Type
		{
			get { return ScrollBarType.Horizontal; }
		}

		public int Minimum
		{
			get { return _minimum; }
		}

		public int Maximum
		{
			get { return _maximum; }
		}

		public int PagePos
		{
			get { return _pagePos; }
		}

		public int Page
		{
			get { return _pageSize; }
		}

		public int Position
		{
			get { return _position; }
		}

		public int ThumbPosition
		{
			get { return CalculateThumbPosition(); }
		}

		public RectangleX UpLeftArrow
		{
			get { return _parts[UPLEFT_ARROW]; }
		}

		public RectangleX DownRightArrow
		{
			get { return _parts[DOWNRIGHT_ARROW]; }
		}

		public RectangleX Thumb
		{
			get { return _parts[THUMB]; }
		}

		public RectangleX Track
		{
			get { return _track; }
		}

		public RectangleX UpLeftTrack
		{
			get { return _parts[UPLEFT_TRACK]; }
		}

		public RectangleX DownRightTrack
		{
			get { return _parts[DOWNRIGHT_TRACK]; }
		}

		public int ArrowSize
		{
			get { return _arrowWidth; }
			set { _arrowWidth = value; }
		}

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public ScrollBarStates State
		{
			get { return _state; }
			set { _state = value; }
		}

		public void PerformLayout(RectangleX bounds)
		{
			_bounds = bounds;

			int width = _arrowWidth;

			// Arrows shrink to half the bounds when both do not fit, e.g. width 30 with arrows of
			// 17 gives two 15-pixel arrows and an empty track.
			if (bounds.Width < (width * 2))
				width = bounds.Width / 2;

			_parts[UPLEFT_ARROW]		= new RectangleX(bounds.Left, bounds.Top, bounds.Left + width, bounds.Bottom);
			_parts[DOWNRIGHT_ARROW]	= new RectangleX(bounds.Right - width, bounds.Top, bounds.Right, bounds.Bottom);
			_track						= new RectangleX(bounds.Left + width,
														 bounds.Top,
														 bounds.Right - width,
														 bounds.Bottom);

			_parts[THUMB] = CalculateThumbRectangle();
		}

		int ILayoutManager.HitTest(PointX mouse)
		{
			return (int) this.HitTest(mouse);
		}

		public RectangleX[] Parts
		{
			get { return _parts; }
		}

		public RectangleX Bounds
		{
			get { return _bounds; }
		}
		#endregion

		#region		Privates

		private const int	MINIMUM_SCROLLBAR_HEIGHT = 6;
		private const int	MINIMUM_THUMB_WIDTH	= 15;


		private RectangleX CalculateThumbRectangle()
		{
			RectangleX thumb = RectangleX.Empty;

			// No thumb is produced when the page is negative or above Maximum, the range is empty,
			// or the track is no wider than MINIMUM_THUMB_WIDTH.
			if ((_pageSize >= 0) && (_pageSize <= _maximum) && (_maximum != _minimum) && (_track.Width > MINIMUM_THUMB_WIDTH))
			{
				// Thumb width is proportional to the page, in 64-bit arithmetic to avoid overflow;
				// e.g. track 200, range 0 to 100, page 10 gives 9 * 200 / 100 = 18 pixels.
				int thumbWidth	= (int) ((long) (_pageSize - 1) * _track.Width / ((long) _maximum - _minimum));

				if (thumbWidth < MINIMUM_THUMB_WIDTH)	thumbWidth = MINIMUM_THUMB_WIDTH;
				if (thumbWidth > _track.Width)			thumbWidth = _track.Width;

				// Denominator for the position fraction; zero is replaced by 1 to avoid dividing
				// by zero.
				int pos = _maximum - _minimum - _pageSize;

				if (pos == 0) pos = 1;

				// Continuing the example, position 45 gives (200 - 18) * 45 / 90 = 91 pixels from
				// the track's left edge.
				int thumbPos = (int) ((long) (_track.Width - thumbWidth) * ((long) _position - _minimum) / pos);

				if (_track.Left + thumbPos + thumbWidth > _track.Right)
					thumbPos = _track.Width - thumbWidth;


				thumb = new RectangleX(_track.Left + thumbPos,
									   _track.Top,
									   _track.Left + thumbPos + thumbWidth, _track.Bottom);

				_parts[UPLEFT_TRACK]		= new RectangleX(_track.Left, _track.Top, thumb.Left, _track.Bottom);
				_parts[DOWNRIGHT_TRACK]	= new RectangleX(thumb.Right, _track.Top, _track.Right, _track.Bottom);
			}
			else
			{
				// With no thumb, the track splits into two equal halves so track hit-testing still
				// works.
				_parts[UPLEFT_TRACK]		= new RectangleX(_track.Left,
															 _track.Top,
															 _track.Left + _track.Width / 2, _track.Bottom);
				_parts[DOWNRIGHT_TRACK]	= new RectangleX(_track.Left + _track.Width / 2,
															 _track.Top, _track.Right, _track.Bottom);
			}

			return thumb;
		}

		private int CalculateThumbPosition()
		{
			RectangleX thumb = _parts[THUMB];

			// Inverse of the thumb placement, rounded: a thumb at offset 182 in a 200-pixel track
			// with an 18-pixel thumb gives 0 + round(182 * 91 / 182) = 91, the highest position.
			int width = _track.Width - thumb.Width;

			if (width != 0)
			{
				return _minimum +
					   (int) Math.Round((double) (thumb.Left - _track.Left) *
					   					(double) (_maximum - _minimum - _pageSize + 1) / width);
			}
			else
			{
				return _minimum;
			}
		}


		#endregion
	}
}
