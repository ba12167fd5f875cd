/*
 * A mutable integer point value type that converts implicitly to and from Point and Size, and
 * compares with or offsets by them. Because it is a struct, Offset, Snap and Scale change only the
 * copy they are called on.
 */
using System;
using System.Drawing;

namespace TelsaNex.Drawing {
	internal struct PointX {
		public PointX(int X, int Y) {
			_X = X;
			_Y = Y;
		}

		public PointX(PointX p) {
			_X = p._X;
			_Y = p._Y;
		}

		public PointX(Point p) {
			_X = p.X;
			_Y = p.Y;
		}

		public PointX(Size s) {
			_X = s.Width;
			_Y = s.Height;
		}

		private static PointX _empty = new PointX(0, 0);

		#region implicit conversion operators
		public static implicit operator Size(PointX p1) {
			return new Size(p1._X, p1._Y);
		}

		public static implicit operator PointX(Size s) {
			return new PointX(s.Width, s.Height);
		}

		public static implicit operator Point(PointX p1) {
			return new Point(p1._X, p1._Y);
		}

		public static implicit operator PointX(Point p1) {
			return new PointX(p1.X, p1.Y);
		}
		#endregion

		#region override Object members
		/// <summary>
		/// Only a boxed PointX can compare equal here. A boxed Point or Size with the same
		/// coordinates returns false, even though == accepts those types.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is PointX) {
				PointX point = (PointX)obj;
				return (_X == point._X && _Y == point._Y);
			} else {
				return false;
			}
		}

		/// <summary>
		/// XOR of the coordinates: (1,2) and (2,1) both hash to 3, and every point with X equal to
		/// Y hashes to 0.
		/// </summary>
		public override int GetHashCode() {
			return _X ^ _Y;
		}
		#endregion

		#region operator overloading
		public static bool operator == (PointX p1, PointX p2) {
			return ((p1._X == p2._X) && (p1._Y == p2._Y));
		}

		public static bool operator == (PointX p1, Point p2) {
			return ((p1._X == p2.X) && (p1._Y == p2.Y));
		}

		public static bool operator == (PointX p1, Size s) {
			return ((p1._X == s.Width) && (p1._Y == s.Height));
		}

		public static bool operator != (PointX p1, PointX p2) {
			return ((p1._X != p2._X) || (p1._Y != p2._Y));
		}

		public static bool operator != (PointX p1, Point p2) {
			return ((p1._X != p2.X) || (p1._Y != p2.Y));
		}

		public static bool operator != (PointX p1, Size s) {
			return ((p1._X != s.Width) || (p1._Y != s.Height));
		}

		public static PointX operator+(PointX p1, PointX p2) {
			return new PointX(p1._X + p2._X, p1._Y + p2._Y);
		}

		public static PointX operator+(PointX p1, Size p2) {
			return new PointX(p1._X + p2.Width, p1._Y + p2.Height);
		}

		public static PointX operator-(PointX p1, PointX p2) {
			return new PointX(p1._X - p2._X, p1._Y - p2._Y);
		}

		public static PointX operator-(PointX p1, Point p2) {
			return new PointX(p1._X - p2.X, p1._Y - p2.Y);
		}

		public static PointX operator-(Point p1, PointX p2) {
			return new PointX(p1.X - p2._X, p1.Y - p2._Y);
		}
		
		public static PointX operator-(PointX p1, Size p2) {
			return new PointX(p1._X - p2.Width, p1._Y - p2.Height);
		}
		#endregion

		public bool IsEmpty { get { return _X == 0 && _Y == 0; } }

		public static PointX Empty { get { return _empty; } }

		/// <summary>
		/// Moves each coordinate toward zero onto the grid, because % keeps the dividend's sign: 17
		/// on a grid of 5 becomes 15, and -7 becomes -5. A zero grid dimension throws
		/// DivideByZeroException. The snapped value is stored and a copy returned.
		/// </summary>
		public PointX Snap(Size sizGrid) {
			_X -= (_X % sizGrid.Width);
			_Y -= (_Y % sizGrid.Height);
			return this;
		}

		public PointX Snap(int nX, int nY) {
			_X -= (_X % nX);
			_Y -= (_Y % nY);
			return this;
		}

		public void Offset(int nDx, int nDy) {
			_X += nDx;
			_Y += nDy;
		}

		public void Offset(PointX p1) {
			_X += p1._X;
			_Y += p1._Y;
		}

		public void Offset(int nDelta) {
			_X += nDelta;
			_Y += nDelta;
		}

		/// <summary>
		/// Math.Round uses banker's rounding: 5 scaled by 0.5 gives 2.5 and becomes 2, while 7
		/// gives 3.5 and becomes 4.
		/// </summary>
		public void Scale(double fRatio) {
			_X = (int)Math.Round(_X * fRatio);
			_Y = (int)Math.Round(_Y * fRatio);
		}

		public int X { get { return _X; } set { _X = value; } }

		public int Y { get { return _Y; } set { _Y = value; } }

		internal int _X;
		internal int _Y;
	}
}
