/*
 * The widths of the four sides of a frame (sizing, content and caption margins of a skin part,
 * the non-client area of a window). Width and Height are the sums of the opposite sides.
 */
namespace TelsaNex.Drawing
{
	internal struct Margins
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Margins(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public Margins(int all) : this(all, all, all, all)
		{
		}

		public static Margins FromLTRB(int left, int top, int right, int bottom)
		{
			return new Margins(left, top, right, bottom);
		}

		public static Margins Empty
		{
			get { return new Margins(0); }
		}

		public int Width
		{
			get { return Left + Right; }
		}

		public int Height
		{
			get { return Top + Bottom; }
		}

		public bool IsEmpty()
		{
			return Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
		}

		public void Offset(int delta)
		{
			Left += delta; Top += delta; Right += delta; Bottom += delta;
		}
	}
}
