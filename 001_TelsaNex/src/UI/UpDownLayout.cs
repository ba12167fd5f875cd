/*
 * Splits a rectangle into the two arrow halves of an up-down control and reports which half a
 * point falls in. PerformLayout must run before HitTest or the part properties return anything
 * useful; until then the parts hold field defaults.
 */
using System;
using TelsaNex.Drawing;

using TelsaNex.UI.Interop;

namespace TelsaNex.UI {
	/// <summary>
	/// Layout manager for the up/down arrow buttons.
	/// </summary>
	internal sealed class UpDownLayout : ILayoutManager {
		private RectangleX _bounds;
		private RectangleX _upRight;
		private RectangleX _downLeft;
		private UpDownType _type;

		/// <summary>
		/// Constructor
		/// </summary>
		public UpDownLayout(UpDownType type) {
			_type = type;
		}

		/// <summary>
		/// Arguments are edges: a vertical layout with Top 0 and Bottom 31 splits at 0 + 31 / 2 =
		/// 15, giving up/right 0–15 and down/left 15–31; a horizontal layout puts up/right on the
		/// right half.
		/// </summary>
		public void PerformLayout(RectangleX bounds) {
			_bounds = bounds;
			if (_type == UpDownType.Vertical) {
				_upRight = new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + bounds.Height / 2);
				_downLeft = new RectangleX(bounds.Left, bounds.Top + bounds.Height / 2, bounds.Right, bounds.Bottom);
			} else {
				_upRight = new RectangleX(bounds.Left + bounds.Width / 2, bounds.Top, bounds.Right, bounds.Bottom);
				_downLeft = new RectangleX(bounds.Left, bounds.Top, bounds.Left + bounds.Width / 2, bounds.Bottom);
			}
		}

		int ILayoutManager.HitTest(PointX mouse) {
			return (int) HitTest(mouse);
		}

		/// <summary>
		/// The up/right half is tested first, so it wins for any point that both halves contain.
		/// </summary>
		public UpDownHitCode HitTest(PointX mouse) {
			if (_upRight.Contains(mouse)) {
				return UpDownHitCode.UpRightArrow;
			}
			if (_downLeft.Contains(mouse)) {
				return UpDownHitCode.DownLeftArrow;
			}
			return UpDownHitCode.NoWhere;
		}

		/// <summary>
		/// Builds a new two-element array on each call, with up/right at index 0 and down/left at
		/// index 1.
		/// </summary>
		public RectangleX[] Parts {
			get {
                RectangleX[] rectangles = new RectangleX[2];
				rectangles[0] = _upRight;
				rectangles[1] = _downLeft;
				return rectangles;
			}
		}

		public RectangleX Bounds {
			get {
				return _bounds;
			}
		}

		public RectangleX UpRight {
			get {
				return _upRight;
			}
		}

		public RectangleX DownLeft {
			get {
				return _downLeft;
			}
		}

		public UpDownType Orientation {
			get {
				return _type;
			}
		}
	} // End class
} // End namespace
