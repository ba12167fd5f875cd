/*
 * A mutable integer rectangle stored as four edges (left, top, right, bottom) instead of a
 * location plus size, so width and height are always computed as right minus left and bottom minus
 * top. Implicit conversions and mixed equality operators let it stand in for System.Drawing
 * Rectangle and RectangleF. Methods move, resize, scale and align it in place by editing the edges
 * directly. Nothing enforces right ≥ left or bottom ≥ top, so IsValid is the check that a
 * rectangle has positive size.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TelsaNex.Drawing
{

    #region RectangleX

    /// <summary>
    /// Sequential layout keeps the four instance ints in their declared order, so the value sits in
    /// memory as left, top, right, bottom.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] internal struct RectangleX
    {
        #region Public Constructors 

        /// <summary>
        /// Takes the four edges, not x, y, width and height: (10, 20, 30, 40) is 20 wide and 20
        /// high.
        /// </summary>
        public RectangleX(int l, int t, int r, int b)
        {
            _L = l; _T = t; _R = r; _B = b; 
        }

        /// <summary>
        /// Turns a location plus a size into edges: point (5, 5) with size 10×20 gives right 15 and
        /// bottom 25.
        /// </summary>
        public RectangleX(PointX p, Size s)
        {
            _L = p._X; _T = p._Y; _R = _L + s.Width; _B = _T + s.Height;
        }
        
        public RectangleX(int x,int y, Size s)
        {
            _L = x; _T = y; _R = _L + s.Width; _B = _T + s.Height;
        }

        public RectangleX(PointX p, int w, int h) 
        {
            _L = p._X; _T = p._Y; _R = _L + w; _B = _T + h; 
        }

        /// <summary>
        /// Constructors that take no location anchor the rectangle at the origin, so the given
        /// extent becomes the right and bottom edges.
        /// </summary>
        public RectangleX(int w, int h)
        {
            _L = 0; _T = 0; _R = w; _B = h;
        }
        
        public RectangleX(int wh)
        {
            _L = 0; _T = 0; _R = wh; _B = wh;
        }
        
        public RectangleX(PointX p1)
        {
            _L = 0; _T = 0; _R = p1.X; _B = p1.Y; 
        }

        public RectangleX(Size s) 
        {
            _L = 0; _T = 0; _R = s.Width; _B = s.Height;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The only instance state; width, height, size and every corner are derived from these
        /// four edges on each access.
        /// </summary>
        internal int _L;
        internal int _T;
        internal int _R;
        internal int _B;
        /// <summary>
        /// Shared all-zero value; because the type is a struct, Empty hands out a copy, and
        /// changing that copy leaves this field alone.
        /// </summary>
        internal static RectangleX _empty = new RectangleX(0, 0, 0, 0);

        #endregion

        #region Operators

        public override string ToString() 
        {
            // Shows location and size rather than the raw edges, so edges (10, 20, 30, 50) print
            // as X=10 Y=20 Width=20 Height=30.
            return string.Format("X={0} Y={1} Width={2} Height={3}", _L, _T, _R - _L, _B - _T);
        }

        public override bool Equals(Object obj)
        {
            if (obj is RectangleX)
            {
                RectangleX rc = (RectangleX)obj;
                return (_L == rc._L && _T == rc._T && _R == rc._R && _B == rc._B);
            }
            return false;
        }

        /// <summary>
        /// Mixes X, Y, Width and Height with shifts by 0, 13, 26 and 7 bits before XOR-ing them, so
        /// rectangles that differ only by swapped fields tend to hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return X ^ (Y << 13 | Y >> 19) ^ (Width << 26 | Width >> 6) ^ (Height << 7 | Height >> 25);
        }

        public static bool operator == (RectangleX r1, RectangleX r2)
        {
            return ((r1._L == r2._L) && (r1._T == r2._T) && (r1._R == r2._R) && (r1._B == r2._B));
        }

        /// <summary>
        /// Rectangle exposes Right and Bottom as location plus size, so comparing edges here
        /// matches converting the Rectangle first.
        /// </summary>
        public static bool operator == (Rectangle r1, RectangleX r2)
        {
            return ((r1.Left == r2._L) && (r1.Top == r2._T) && (r1.Right == r2._R) && (r1.Bottom == r2._B));
        }

        public static bool operator == (RectangleX r1, Rectangle r2) 
        {
            return ((r2.Left == r1._L) && (r2.Top == r1._T) && (r2.Right == r1._R) && (r2.Bottom == r1._B));
        }

        public static bool operator != (RectangleX r1, RectangleX r2)
        {
            return ((r1._L != r2._L) || (r1._T != r2._T) || 
                (r1._R != r2._R) || (r1._B != r2._B));
        }

        public static bool operator != (RectangleX r1, Rectangle r2)
        {
            return ((r2.Left != r1._L) || (r2.Top != r1._T) || 
                (r2.Right != r1._R) || (r2.Bottom!=r1._B));
        }

        public static bool operator != (Rectangle r1, RectangleX r2)
        {
            return ((r1.Left != r2._L) || (r1.Top != r2._T) || 
                (r1.Right != r2._R) || (r1.Bottom != r2._B));
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Turns edges back into location plus size, so edges (10, 20, 30, 50) become Rectangle(10,
        /// 20, 20, 30).
        /// </summary>
        public static implicit operator Rectangle(RectangleX r1)
        {
            return new Rectangle(r1._L, r1._T, r1._R - r1._L, r1._B - r1._T);
        }

        public static implicit operator RectangleF(RectangleX r1)
        {
            return new RectangleF((float)r1._L, (float)r1._T, (float)(r1._R - r1._L), (float)(r1._B - r1._T));
        }

        public static implicit operator RectangleX(Rectangle r1)
        {
            return new RectangleX(r1.Left, r1.Top, r1.Right, r1.Bottom);
        }

        public static implicit operator RectangleX(RectangleF r1)
        {
            // Each edge is cast to int, which truncates toward zero: 1.7 becomes 1 and -1.7
            // becomes -1, so a rectangle can shift or shrink by up to one unit per edge.
            return new RectangleX((int)r1.Left, (int)r1.Top, (int)r1.Right, (int)r1.Bottom);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only when all four edges are zero; a zero-size rectangle at (5, 5) is not empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _L == 0 && _T == 0 && _R == 0 && _B == 0;
            }
        }

        /// <summary>
        /// Requires strictly positive width and height, so zero-size and inverted rectangles both
        /// fail.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _R - _L > 0 && _B - _T > 0;
            }
        }

        public static RectangleX Empty
        {
            get
            {
                return _empty;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Moves the rectangle to the origin and keeps its size: (10, 20, 50, 60) becomes (0, 0,
        /// 40, 40).
        /// </summary>
        public void Normalize()
        {
            _R -= _L; _B -= _T; _L = 0; _T = 0;
        }

        /// <summary>
        /// The right and bottom edges count as inside: (0, 0, 10, 10) contains point (10, 10).
        /// </summary>
        public bool Contains(PointX p1)
        {
            return (p1._X >= _L && p1._X <= _R && p1._Y >= _T && p1._Y <= _B);
        }

        public bool Contains(int x, int y)
        {
            return (x >= _L && x <= _R && y >= _T && y <= _B);
        }

        public bool Contains(RectangleX r1)
        {
            return (r1._L >= _L && r1._R <= _R && r1._T >= _T && r1._B <= _B);
        }

        /// <summary>
        /// Uses strict comparisons, so two rectangles that only share an edge do not intersect,
        /// unlike Contains, which includes edges.
        /// </summary>
        public bool IntersectsWith(RectangleX rect)
        {
            return rect.X < _R && _L < rect._R && rect._T < _B && _T < rect._B;
        }

        /// <summary>
        /// Keeps the larger left and top and the smaller right and bottom: (0, 0, 10, 10) with (5,
        /// 5, 20, 20) gives (5, 5, 10, 10).
        /// </summary>
        public static RectangleX Intersect(RectangleX a, RectangleX b)
        {
            int l = Math.Max(a.X, b.X);
            int r = Math.Min(a._R, b._R);
            int t = Math.Max(a.Y, b.Y);
            int bb = Math.Min(a._B, b._B);

            // Touching rectangles give r equal to l, so the result is a zero-width rectangle on
            // the shared edge, not Empty.
            if (r >= l && bb >= t)
            {
                // Built as a Rectangle from location and size and turned back into edges by the
                // implicit conversion.
                return new Rectangle(l, t, r - l, bb - t);
            }
            else
            {
                return Empty;
            }
        }

        /// <summary>
        /// Pushes every edge outward, so Inflate(1) on a 10×10 rectangle gives 12×12; a negative
        /// amount moves the edges inward.
        /// </summary>
        public void Inflate(int nUnits)
        {
            _L -= nUnits; _T -= nUnits; _R += nUnits; _B += nUnits;
        }

        public void Inflate(int nX, int nY)
        {
            _L -= nX; _T -= nY; _R += nX; _B += nY;
        }

        public void Inflate(int l, int t, int r, int b)
        {
            _L -= l; _T -= t; _R += r; _B += b;
        }

        public void Inflate(Size sizDelta)
        {
            _L -= sizDelta.Width; _T -= sizDelta.Height; 
            _R += sizDelta.Width; _B += sizDelta.Height;
        }

        /// <summary>
        /// Each side of the margins moves its own edge outward; Deflate with the same margins
        /// undoes it.
        /// </summary>
        public void Inflate(Margins margins)
        {
            _L -= margins.Left; _T -= margins.Top; _R += margins.Right; _B += margins.Bottom;
        }

        /// <summary>
        /// The opposite of Inflate; deflating a side by more than half its size makes the rectangle
        /// inverted, and IsValid becomes false.
        /// </summary>
        public void Deflate(int nUnits)
        {
            _L += nUnits; _T += nUnits; _R -= nUnits; _B -= nUnits;
        }

        public void Deflate(int nX, int nY)
        {
            _L += nX; _T += nY; _R -= nX; _B -= nY;
        }

        public void Deflate(Size sizDelta)
        {
            _L += sizDelta.Width; _T += sizDelta.Height; 
            _R -= sizDelta.Width; _B -= sizDelta.Height;
        }

        public void Deflate(int l, int t, int r, int b)
        {
            _L += l; _T += t; _R -= r; _B -= b;
        }

        public void Deflate(Margins margins)
        {
            _L += margins.Left; _T += margins.Top; _R -= margins.Right; _B -= margins.Bottom;
        }

        /// <summary>
        /// Scales the edges, not only the size, so position scales too: (10, 10, 30, 30) by 1.5
        /// gives (15, 15, 45, 45). Math.Round uses banker's rounding by default, so 2.5 becomes 2.
        /// </summary>
        public void Scale(double fRatio)
        {
            _L = (int)Math.Round(_L * fRatio);
            _T = (int)Math.Round(_T * fRatio);
            _R = (int)Math.Round(_R * fRatio);
            _B = (int)Math.Round(_B * fRatio);
        }

        /// <summary>
        /// Moves only the right and bottom edges, so the top-left corner stays put and the size
        /// changes by the deltas.
        /// </summary>
        public void Grow(int nDx, int nDy)
        {
            _R += nDx; _B += nDy;
        }

        public void Grow(PointX delta)
        {
            _R += delta.X; _B += delta.Y;
        }

        public void Grow(Point delta)
        {
            _R += delta.X; _B += delta.Y;
        }

        public void Grow(Size sizDelta)
        {
            _R += sizDelta.Width; _B += sizDelta.Height;
        }

        /// <summary>
        /// Unlike the two-value overloads, this one moves all four edges outward, just as
        /// Inflate(l, t, r, b) does.
        /// </summary>
        public void Grow(int l, int t, int r, int b)
        {
            _L -= l; _T -= t; _R += r; _B += b;
        }

        /// <summary>
        /// Pulls only the right and bottom edges in; the four-value overload pulls every edge, as
        /// Deflate does.
        /// </summary>
        public void Shrink(int nDx, int nDy)
        {
            _R -= nDx; _B -= nDy;
        }

        public void Shrink(Size sizDelta)
        {
            _R -= sizDelta.Width; _B -= sizDelta.Height;
        }

        public void Shrink(int l, int t, int r, int b)
        {
            _L += l; _T += t; _R -= r; _B -= b;
        }

        /// <summary>
        /// Moves all four edges by the same amount, so the size stays the same.
        /// </summary>
        public void Offset(int nDx, int nDy)
        {
            _L += nDx; _T += nDy; _R += nDx; _B += nDy;
        }

        public void Offset(PointX p1)
        {
            _L += p1._X; _T += p1._Y; _R += p1._X; _B += p1._Y;
        }

        public void Offset(Size sizDelta)
        {
            _L += sizDelta.Width; _T += sizDelta.Height; _R += sizDelta.Width; _B += sizDelta.Height;
        }

        /// <summary>
        /// Every Align method records the current width and/or height first and rebuilds the
        /// opposite edge from it, so only position changes.
        /// </summary>
        public void AlignL(RectangleX rcSrc)
        {
            int width = _R - _L;

            _L = rcSrc._L;
            _R = _L + width;
        }

        public void AlignT(RectangleX rcSrc)
        {
            int height = _B - _T;

            _T = rcSrc._T;
            _B = _T + height;
        }

        public void AlignR(RectangleX rcSrc)
        {
            int width = _R - _L;

            _R = rcSrc._R;
            _L = _R - width;
        }

        public void AlignB(RectangleX rcSrc)
        {
            int height = _B - _T;

            _B = rcSrc._B;
            _T = _B - height;
        }

        public void AlignTL(RectangleX rcSrc)
        {
            int width = _R - _L;
            int height = _B - _T;

            _L = rcSrc._L;
            _T = rcSrc._T;
            _R = _L + width;
            _B = _T + height;
        }

        public void AlignTR(RectangleX rcSrc)
        {
            int width = _R - _L;
            int height = _B - _T;

            _R = rcSrc._R;
            _T = rcSrc._T;

            _L = _R - width;
            _B = _T + height;
        }

        public void AlignBR(RectangleX rcSrc)
        {
            int width = _R - _L;
            int height = _B - _T;

            _R = rcSrc._R;
            _B = rcSrc._B;
            _L = _R - width;
            _T = _B - height;
        }

        public void AlignBL(RectangleX rcSrc)
        {
            int width = _R - _L;
            int height = _B - _T;

            _L = rcSrc._L;
            _B = rcSrc._B;
            _R = _L + width;
            _T = _B - height;
        }

        /// <summary>
        /// Centers horizontally with integer division: source (0, 0, 10, 10) and a width of 3 give
        /// left (10 − 3) / 2 = 3. A wider rectangle gets a negative offset and overhangs both sides
        /// equally.
        /// </summary>
        public void AlignHC(RectangleX rcSrc)
        {
            int width = _R - _L;

            _L = rcSrc._L + (rcSrc.Width - width) / 2;
            _R = _L + width;
        }

        public void AlignVC(RectangleX rcSrc)
        {
            int height = _B - _T;

            _T = rcSrc._T + (rcSrc.Height - height) / 2;
            _B = _T + height;
        }

        public void AlignCC(RectangleX rcSrc)
        {
            int width = _R - _L;
            int height = _B - _T;

            _T = rcSrc._T + (rcSrc.Height - height) / 2;
            _B = _T + height;
            _L = rcSrc._L + (rcSrc.Width - width) / 2;
            _R = _L + width;
        }

        /// <summary>
        /// Uses the System.Drawing ContentAlignment values: bits 0–3 mark the top row, bits 4–7 the
        /// middle row and bits 8–11 the bottom row, with 1, 2 and 4 meaning left, center and right
        /// inside each group.
        /// </summary>
        public void Align(RectangleX rcSrc, ContentAlignment eAlignment)
        {
            int val = (int)eAlignment;

            // Picks the row first and shifts val so the column bits land in the low nibble:
            // MiddleRight (64) goes to AlignVC and becomes 4.
            if ((val & 15   ) != 0) AlignT (rcSrc);
            else if ((val & 3840 ) != 0) { val >>= 8; AlignB (rcSrc); }
            else { val >>= 4; AlignVC(rcSrc); }

            // A value with no known bits still gets vertical centering but no horizontal move,
            // because val is then none of 1, 2 or 4.
            if (val == 1) AlignL (rcSrc);
            else if (val == 4) AlignR (rcSrc);
            else if (val == 2) AlignHC(rcSrc);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting X moves the rectangle and keeps its width, while setting Left moves only the
        /// left edge and changes the width; Y and Top work the same way vertically.
        /// </summary>
        public int X
        {
            set
            {
                _R = value + (_R - _L);
                _L = value;
            }
            get
            {
                return _L;
            }
        }

        public int Left
        {
            set
            {
                _L = value;
            }
            get
            {
                return _L;
            }
        }

        public int Y
        {
            set
            {
                _B = value + (_B - _T);
                _T = value;
            }
            get
            {
                return _T;
            }
        }

        public int Top
        {
            set
            {
                _T = value;
            }
            get
            {
                return _T;
            }
        }

        public int Right
        {
            set 
            {
                _R = value;
            }
            get 
            {
                return _R;
            }
        }

        public int Bottom
        {
            set 
            {
                _B = value;
            }
            get 
            {
                return _B;
            }
        }

        /// <summary>
        /// Setting a corner moves only the two edges it touches, so the size changes; use Offset or
        /// X and Y to move without resizing.
        /// </summary>
        public PointX TopLeft
        {
            set
            {
                _L = value._X; _T = value._Y;
            }
            get
            {
                return new PointX(_L, _T);
            }
        }

        /// <summary>
        /// Like TopLeft, this setter moves the left and top edges and keeps the right and bottom
        /// edges, so the size changes. It does not keep the size the way Rectangle.Location does.
        /// </summary>
        public PointX Location
        {
            set
            {
                _L = value._X; _T = value._Y;
            }
            get
            {
                return new PointX(_L, _T);
            }
        }

        public PointX TopRight
        {
            set
            {
                _R = value.X; _T = value.Y;
            }
            get
            {
                return new PointX(_R, _T);
            }
        }

        public PointX BottomRight
        {
            set
            {
                _R = value._X; _B = value._Y;
            }
            get
            {
                return new PointX(_R, _B);
            }
        }

        public PointX BottomLeft
        {
            set
            {
                _L = value.X; _B = value.Y;
            }
            get
            {
                return new PointX(_L, _B);
            }
        }

        /// <summary>
        /// Keeps the left and top edges and moves the right and bottom ones to match the new size.
        /// </summary>
        public Size Size
        {
            set
            {
                _R = _L + value.Width; _B = _T + value.Height;
            }
            get
            {
                return new Size(_R - _L, _B - _T);
            }
        }

        public int Width
        {
            set
            {
                _R = _L + value;
            }
            get
            {
                return _R - _L;
            }
        }

        public int Height
        {
            set
            {
                _B = _T + value;
            }
            get
            {
                return _B - _T;
            }
        }
        #endregion
    } //struct RectangleX
    #endregion
}
