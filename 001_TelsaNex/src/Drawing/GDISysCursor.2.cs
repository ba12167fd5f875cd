/*
 * Provides one shared GDICursor per named system cursor. Each is built from a fixed numeric id
 * when the class is first used. Every property read returns that same instance, so callers share
 * cursors and never create their own.
 */
namespace TelsaNex.Drawing
{
	/// <summary>Defines value types for system cursors.</summary>
	internal sealed class GDISysCursor
	{
		/// <summary>
		/// Static initializers run once, before the first property access, so each cursor object
		/// exists for the whole program run.
		/// </summary>
		private static GDICursor _arrow = new GDICursor(32512u);
		private static GDICursor _ibeam = new GDICursor(32513u);
		private static GDICursor _wait = new GDICursor(32514u);
		private static GDICursor _cross = new GDICursor(32515u);
		private static GDICursor _upArrow = new GDICursor(32516u);
		private static GDICursor _sizeNWSE = new GDICursor(32642u);
		private static GDICursor _sizeNESW = new GDICursor(32643u);
		private static GDICursor _sizeWE = new GDICursor(32644u);
		private static GDICursor _sizeNS = new GDICursor(32645u);
		private static GDICursor _sizeAll = new GDICursor(32646u);
		private static GDICursor _no = new GDICursor(32648u);
		private static GDICursor _hand = new GDICursor(32649u);
		private static GDICursor _appStarting = new GDICursor(32650u);
		private static GDICursor _help = new GDICursor(32651u);

		/// <summary>
		/// The getters only hand out the cached field and never allocate, so two reads of Arrow
		/// compare as the same reference.
		/// </summary>
		public static GDICursor Arrow { get { return _arrow; } }
		public static GDICursor IBeam { get { return _ibeam; } }
		public static GDICursor Wait { get { return _wait; } }
		public static GDICursor Cross { get { return _cross; } }
		public static GDICursor UpArrow { get { return _upArrow; } }
		public static GDICursor SizeNWSE { get { return _sizeNWSE; } }
		public static GDICursor SizeNESW { get { return _sizeNESW; } }
		public static GDICursor SizeWE { get { return _sizeWE; } }
		public static GDICursor SizeNS { get { return _sizeNS; } }
		public static GDICursor SizeAll { get { return _sizeAll; } }
		public static GDICursor No { get { return _no; } }
		public static GDICursor Hand { get { return _hand; } }
		public static GDICursor AppStarting { get { return _appStarting; } }
		public static GDICursor Help { get { return _help; } }
	}
}
