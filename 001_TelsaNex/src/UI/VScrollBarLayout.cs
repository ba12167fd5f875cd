/*
 * Computes the pixel geometry of a vertical scroll bar: top and bottom arrow buttons, the track
 * between them, the thumb, and the track pieces above and below it. PerformLayout fixes the bounds
 * and track, and SetScrollInfo clamps range, page and position; both rebuild the thumb rectangle,
 * so either may run first, but no thumb appears until the track is taller than the minimum thumb
 * height. During a drag ScrollThumb moves only the thumb's pixels, and ThumbPosition converts its
 * offset back to a scroll value by integer truncation. HitTest and the part properties read the
 * cached rectangles.
 */
using System;
using System.Windows.Forms;


using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;


namespace TelsaNex.UI
{
	internal sealed class VScrollBarLayout : IScrollBarLayout, ILayoutManager
	{
		/// <summary>
		/// Part slots shared with the horizontal layout; Parts returns this array itself, not a
		/// copy.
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

		private TelsaNex.VisualStyles.ScrollBarStates _state;

		private int							_arrowHeight;

		private int							_minimum;
		private int							_maximum;
		private int							_pageSize;
		/// <summary>
		/// Holds the page as passed to SetScrollInfo; _pageSize holds the clamped value used for
		/// geometry.
		/// </summary>
		private int							_pagePos;
		private int							_position;

		private bool						_visible;
		private bool						_enabled;

#region		Constructors

		public VScrollBarLayout()
		{
			_parts = new RectangleX[PART_COUNT];

			_minimum = 0;
			_maximum = 100;
			_arrowHeight = SystemInformation.VerticalScrollBarArrowHeight;
		}

#endregion

		public void SetScrollInfo(int min, int max, int pos, int page)
		{
			_minimum = min;
			_maximum = max;

			_pagePos = page;

			// Example: min 10, max 50, page 100, pos 5 gives amount 41, _pageSize 41 and _position
			// max(5, 10) = 10, then min(10, 50 - 40) = 10, so a page covering the whole range pins
			// the position at the minimum.
			int amount = _maximum - _minimum + 1;

			_pageSize = Math.Min(Math.Max(0, page), amount);
			_position = Math.Max(pos, _minimum);
			_position = Math.Min(_position, _maximum - Math.Max(_pageSize - 1, 0));

			_parts[THUMB] = CalculateThumbRectangle();
		}

		public void ScrollThumb(PointX location)
		{
			RectangleX thumb = _parts[THUMB];

			// Only the thumb's top edge moves, clamped so the thumb's full height stays within the
			// track.
			int top = location.Y;

			if (top < _track.Top)
				top = _track.Top;

			if (top + thumb.Height > _track.Bottom)
				top = _track.Bottom - thumb.Height;

			_parts[THUMB].Y = top;
			thumb.Y = top;

			// Track pieces above and below the thumb are rebuilt so hit-testing follows the
			// dragged thumb.
			_parts[UPLEFT_TRACK]		= new RectangleX(_track.Left, _track.Top, _track.Right, thumb.Top);
			_parts[DOWNRIGHT_TRACK]	= new RectangleX(_track.Left, thumb.Bottom, _track.Right, _track.Bottom);
		}

		public ScrollBarHitCode HitTest(PointX mouse)
		{
			if (_bounds.Contains(mouse))
			{
				// Tested in the order arrows, thumb, upper track; any other point within the
				// bounds is the lower track.
				if (_parts[UPLEFT_ARROW].Contains(mouse))
					return ScrollBarHitCode.UpLeftArrow;

				if (_parts[DOWNRIGHT_ARROW].Contains(mouse))
					return ScrollBarHitCode.DownRightArrow;

				if (_parts[THUMB].Contains(mouse))
					return ScrollBarHitCode.Thumb;

				if (_parts[UPLEFT_TRACK].Contains(mouse))
					return ScrollBarHitCode.UpLeftTrack;
				else
					return ScrollBarHitCode.DownRightTrack;
			}

			return ScrollBarHitCode.NoWhere;
		}




		#region		IScrollBarLayout

		public ScrollBarType Type
		{
			get { return ScrollBarType.Vertical; }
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
			get { return _arrowHeight; }
			set { _arrowHeight = value; }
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

			int height = _arrowHeight;

			// Arrow height is halved when two arrows do not fit, e.g. height 20 with arrows of 17
			// gives two 10-pixel arrows and an empty track.
			if (bounds.Height < (height * 2))
				height = bounds.Height / 2;

			_parts[UPLEFT_ARROW]		= new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + height);
			_parts[DOWNRIGHT_ARROW]	= new RectangleX(bounds.Left, bounds.Bottom - height, bounds.Right, bounds.Bottom);
			_track						= new RectangleX(bounds.Left,
														 bounds.Top + height,
														 bounds.Right,
														 bounds.Bottom - height);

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

		public bool IsValid
		{
			// True when the bar is visible and either enabled or given a range whose minimum and
			// maximum are both non-zero.
			get { return (_visible && (_enabled || (_minimum != 0 && _maximum != 0))); }
		}
		#endregion

		#region		Privates

		private const int	MINIMUM_SCROLLBAR_WIDTH	= 12;
		private const int	MINIMUM_THUMB_HEIGHT = 12;


		private RectangleX CalculateThumbRectangle()
		{
			RectangleX thumb = RectangleX.Empty;

			// No thumb unless the page is between 0 and Maximum, the range is non-empty, and the
			// track is taller than MINIMUM_THUMB_HEIGHT.
			if ((_pageSize >= 0) && (_pageSize <= _maximum) && (_maximum != _minimum) && (_track.Height > MINIMUM_THUMB_HEIGHT))
			{
				// Example: track 300, range 0 to 200, page 20 gives 19 * 300 / 200 = 28 pixels,
				// then clamped to at least 12 and at most the track height.
				int thumbHeight	= (int) ((long) (_pageSize - 1) * (long) _track.Height / (_maximum - _minimum));

				if (thumbHeight < MINIMUM_THUMB_HEIGHT)
					thumbHeight = MINIMUM_THUMB_HEIGHT;

				if (thumbHeight > _track.Height)
					thumbHeight = _track.Height;

				// Zero is replaced by 1 so an exactly full range does not divide by zero.
				int pos = _maximum - _minimum - _pageSize;

				if (pos == 0)
					pos = 1;


				// Continuing the example, position 90 gives (300 - 28) * 90 / 180 = 136 pixels
				// below the track top.
				int thumbPos = (int) ((long) (_track.Height - thumbHeight) * (long) (_position - _minimum) / pos);

				if (_track.Top + thumbPos + thumbHeight > _track.Bottom)
					thumbPos = _track.Height - thumbHeight;

				thumb = new RectangleX(_track.Left,
									   _track.Top + thumbPos,
									   _track.Right, _track.Top + thumbPos + thumbHeight);

				_parts[UPLEFT_TRACK]		= new RectangleX(_track.Left, _track.Top, _track.Right, thumb.Top);
				_parts[DOWNRIGHT_TRACK]	= new RectangleX(_track.Left, thumb.Bottom, _track.Right, _track.Bottom);
			}
			else
			{
				// Without a thumb, the track is split into equal upper and lower halves so that
				// track hits still resolve.
				_parts[UPLEFT_TRACK]		= new RectangleX(_track.Left,
															 _track.Top,
															 _track.Right, _track.Top + _track.Height / 2);
				_parts[DOWNRIGHT_TRACK]	= new RectangleX(_track.Left, _track.Top + _track.Height / 2, _track.Right, _track.Bottom);
			}

			return thumb;
		}


		private int CalculateThumbPosition()
		{
			RectangleX thumb = _parts[THUMB];

			// Free travel of the thumb; with it, an offset of 136 out of 272 maps to 0 + 136 * 181
			// / 272 = 90 after integer truncation.
			int height = _track.Bottom - thumb.Height - _track.Top;

			if (height != 0)
			{
				return _minimum +
					  (int) ((long) (thumb.Top - _track.Top) * (long) (_maximum - _minimum - _pageSize + 1) / height);
			}
			else
			{
				return _minimum;
			}
		}


		#endregion
	}
}
