/*
 * A mutable integer point that converts implicitly to and from System.Drawing.Point and Size,
 * compares with them, and supports addition and subtraction that mix the three types. Offset,
 * Scale and Snap change the value in place; since it is a struct, only the variable they are
 * called on changes.
 */
using System;
using System.Drawing;

namespace TelsaNex.Drawing
{
	internal struct PointX
	{
		#region Fields

		internal int _X, _Y;
		/// <summary>
		/// Empty returns a copy of this value, so changing the result never alters _empty.
		/// </summary>
		private static PointX _empty = new PointX(0, 0);

		#endregion

		#region Constructors

		public PointX(int X, int Y)
		{
			_X = X;
			_Y = Y;
		}

		public PointX(PointX p)
		{
			_X = p._X;
			_Y = p._Y;
		}
	
		public PointX(Point p)
		{
			_X = p.X;
			_Y = p.Y;
		}
	
		/// <summary>
		/// Width becomes X and Height becomes Y.
		/// </summary>
		public PointX(Size s)
		{
			_X = s.Width;
			_Y = s.Height;
		}

		#endregion

		#region Casting operators

		public static implicit operator Size(PointX p1)
		{
			return new Size(p1._X, p1._Y);
		}

		public static implicit operator PointX(Size s)
		{
			return new PointX(s.Width, s.Height);
		}
		
		public static implicit operator Point(PointX p1)
		{
			return new Point(p1._X, p1._Y);
		}

		public static implicit operator PointX(Point p1)
		{
			return new PointX(p1.X, p1.Y);
		}

		#endregion

		#region Equality operators

		public override bool Equals(object obj)
		{
			// Only a boxed PointX can be equal, so a Point with the same coordinates gives false
			// here even though == with a Point gives true.
			if(obj is PointX)
			{
				PointX p = (PointX)obj;
				return _X == p._X && _Y == p._Y;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Equal points always get equal hashes, but swapped coordinates collide: (3,5) and
			// (5,3) both give 6.
			return _X ^ _Y;
		}

		public static bool operator == (PointX p1, PointX p2)
		{
			return p1._X == p2._X && p1._Y == p2._Y;
		}

		public static bool operator == (PointX p1, Point p2)
		{
			return p1._X == p2.X && p1._Y == p2.Y;
		}
		
		public static bool operator == (PointX p1, Size s)
		{
			return p1._X == s.Width && p1._Y == s.Height;
		}
		
		public static bool operator != (PointX p1, PointX p2)
		{
			return p1._X != p2._X || p1._Y != p2._Y;
		}

		public static bool operator != (PointX p1, Point p2)
		{
			return p1._X != p2.X || p1._Y != p2.Y;
		}

		public static bool operator != (PointX p1, Size s)
		{
			return p1._X != s.Width || p1._Y != s.Height;
		}

		#endregion

		#region Arithmetic operators

		public static PointX operator + (PointX p1, PointX p2)
		{
			return new PointX(p1._X + p2._X, p1._Y + p2._Y);
		}

		public static PointX operator + (PointX p1, Size p2)
		{
			return new PointX(p1._X + p2.Width, p1._Y + p2.Height);
		}

		public static PointX operator - (PointX p1, PointX p2)
		{
			return new PointX(p1._X - p2._X, p1._Y - p2._Y);
		}
	
		public static PointX operator - (PointX p1, Point p2)
		{
			return new PointX(p1._X - p2.X, p1._Y - p2.Y);
		}
		
		/// <summary>
		/// Lets a Point be on the left side and still produce a PointX.
		/// </summary>
		public static PointX operator - (Point p1, PointX p2)
		{
			return new PointX(p1.X - p2._X, p1.Y - p2._Y);
		}

		public static PointX operator - (PointX p1, Size p2)
		{
			return new PointX(p1._X - p2.Width, p1._Y - p2.Height);
		}

		#endregion

		#region Properties

		public bool IsEmpty
		{
			get { return _X == 0 && _Y == 0; }
		}
	
		public static PointX Empty
		{
			get { return _empty; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Subtracting the remainder moves each coordinate toward zero, onto a multiple of the
		/// grid. For example, (13,-7) with grid (5,5) becomes (10,-5). A zero width or height
		/// throws DivideByZeroException. The method changes this value and returns the result.
		/// </summary>
		public PointX Snap(Size sizGrid)
		{
			_X -= (_X % sizGrid.Width);
			_Y -= (_Y % sizGrid.Height);
			return this;
		}

		public PointX Snap(int nX, int nY)
		{
			_X -= (_X % nX);
			_Y -= (_Y % nY);
			return this;
		}

		public void Offset(int nDx, int nDy)
		{
			_X += nDx;
			_Y += nDy;
		}

		public void Offset(PointX p1)
		{
			_X += p1._X;
			_Y += p1._Y;
		}

		public void Offset(int nDelta)
		{
			_X += nDelta;
			_Y += nDelta;
		}

		public void Scale(double fRatio)
		{
			// Math.Round by default rounds a midpoint to the even number, so (5,7) scaled by 0.5
			// gives (2.5,3.5) and becomes (2,4).
			_X = (int)Math.Round(_X * fRatio);
			_Y = (int)Math.Round(_Y * fRatio);
		}

		#endregion

		#region Accessors

		public int X
		{
			get { return _X; }
			set { _X = value; }
		}

		public int Y
		{
			get { return _Y; }
			set { _Y = value; }
		}

		#endregion
	}
}
