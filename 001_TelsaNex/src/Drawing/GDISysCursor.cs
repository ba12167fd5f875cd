/*
 * Keeps one shared GDICursor for each standard cursor shape, each created from a fixed numeric
 * identifier and exposed through a read-only getter. The static constructor runs before any member
 * is first touched, so the first access builds all fourteen at once. Every later access returns
 * those same instances, and nothing here disposes or replaces them.
 */
using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
	internal sealed class GDISysCursor {

		/// <summary>
		/// The identifiers fall into two runs, 32512 to 32516 and 32642 to 32651, with 32647 left
		/// out. A cursor added here also needs its own field and getter below.
		/// </summary>
		static GDISysCursor()
		{
			_arrow     = new GDICursor(32512u);
			_ibeam     = new GDICursor(32513u);
			_wait      = new GDICursor(32514u);
			_cross     = new GDICursor(32515u);
			_upArrow   = new GDICursor(32516u);
			_sizeNWSE  = new GDICursor(32642u);
			_sizeNESW  = new GDICursor(32643u);
			_sizeWE    = new GDICursor(32644u);
			_sizeNS    = new GDICursor(32645u);
			_sizeAll   = new GDICursor(32646u);
			_no        = new GDICursor(32648u);
			_hand      = new GDICursor(32649u);
			_appStarting = new GDICursor(32650u);
			_help      = new GDICursor(32651u);
		}

		public static GDICursor Arrow
		{
			get { return _arrow; }
		}

		public static GDICursor IBeam
		{
			get { return _ibeam; }
		}

		public static GDICursor Wait
		{
			get { return _wait; }
		}

		public static GDICursor Cross
		{
			get { return _cross; }
		}

		public static GDICursor UpArrow
		{
			get { return _upArrow; }
		}

		public static GDICursor SizeNWSE
		{
			get { return _sizeNWSE; }
		}

		public static GDICursor SizeNESW
		{
			get { return _sizeNESW; }
		}

		public static GDICursor SizeWE
		{
			get { return _sizeWE; }
		}

		public static GDICursor SizeNS
		{
			get { return _sizeNS; }
		}

		public static GDICursor SizeAll
		{
			get { return _sizeAll; }
		}

		public static GDICursor No
		{
			get { return _no; }
		}

		public static GDICursor Hand
		{
			get { return _hand; }
		}

		public static GDICursor AppStarting
		{
			get { return _appStarting; }
		}

		public static GDICursor Help
		{
			get { return _help; }
		}
		/// <summary>
		/// These fields are assigned only by the static constructor, so each property always
		/// returns the same object.
		/// </summary>
		private static GDICursor _arrow;
		private static GDICursor _ibeam;
		private static GDICursor _wait;
		private static GDICursor _cross;
		private static GDICursor _upArrow;
		private static GDICursor _sizeNWSE;
		private static GDICursor _sizeNESW;
		private static GDICursor _sizeWE;
		private static GDICursor _sizeNS;
		private static GDICursor _sizeAll;
		private static GDICursor _no;
		private static GDICursor _hand;
		private static GDICursor _appStarting;
		private static GDICursor _help;		
	}

}
