/*
 * Keeps a fixed catalog of border looks, each built from rings of four side shades. A static
 * constructor builds every entry once, and the properties and GetBorder then hand out those same
 * instances. Element 0 of each multi-ring array has the same shades as RaisedOuter or SunkenOuter,
 * and element 1 matches the matching Inner value. So the arrays go from the outer ring inward.
 */
using System;

namespace TelsaNex.Drawing
{
	/// <summary>
	/// One ring of a border, with a BorderShade for each side. The constructor takes the sides in
	/// left, top, right, bottom order, so swapped arguments still compile but draw the wrong edges.
	/// </summary>
	internal struct Border
	{
		public BorderShade Left;
		public BorderShade Top;
		public BorderShade Right;
		public BorderShade Bottom;

		public Border(BorderShade left, BorderShade top, BorderShade right, BorderShade bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}
	}

	internal sealed class SystemBorders
	{
		/// <summary>
		/// These arrays are shared: readonly only stops the field being reassigned, so writing to
		/// an element changes the look for every later caller.
		/// </summary>
		private static readonly Border[] _solidBorder;
		private static readonly Border[] _staticEdge;
		private static readonly Border[] _clientEdge;
		private static readonly Border[] _sizableFrame;
		private static readonly Border[] _fixedFrame;
		private static readonly Border[] _dialog3d;

		private static readonly Border[] _normalButton;
		private static readonly Border[] _pressedButton;

		//Single Color
		private static readonly Border _flat;

		//Mono
		private static readonly Border _monoOuter;
		private static readonly Border _monoInner;

		//Sunken & Raised
		private static readonly Border _raisedOuter;
		private static readonly Border _sunkenOuter;

		private static readonly Border _raisedInner;
		private static readonly Border _sunkenInner;

		static SystemBorders()
		{
			_solidBorder = new Border[] {new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow)};
			// One sunken ring, with the same shades as SunkenOuter: darker on left and top,
			// lighter on right and bottom.
			_staticEdge = new Border[] {new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight)};
			// Two rings, the SunkenOuter shades followed by the SunkenInner shades. PressedButton
			// below uses the same pair.
			_clientEdge = new Border[]
			{new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight),
				new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light)};
			// The raised outer and inner rings followed by two Fill rings. FixedFrame below stops
			// after one Fill ring, so a sizable frame is one ring thicker.
			_sizableFrame = new Border[]
			{new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
				new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow),
				new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill),
				new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill)};
			_fixedFrame = new Border[]
			{new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
				new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow),
				new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill)};
			// Five rings: the raised pair, one Fill ring, then the sunken pair. This gives a
			// raised frame around a sunken interior.
			_dialog3d = new Border[]
			{new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
				new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow),
				new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill),
				new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight),
				new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light)};

			// Shades equal RaisedOuter then RaisedInner. Swapping to PressedButton flips light and
			// dark to show the pressed state.
			_normalButton = new Border[]
			{new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
				new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow)};
			_pressedButton = new Border[]
			{new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight),
				new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light)};

			_flat = new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.Shadow, BorderShade.Shadow);

			_monoOuter = new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow);
			_monoInner = new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.HiLight, BorderShade.HiLight);

			_raisedOuter = new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow);
			_sunkenOuter = new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight);

			_raisedInner = new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow);
			_sunkenInner = new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light);
		}

		/// <summary>
		/// Tests the five named styles in turn. Any other value, including one outside the enum,
		/// falls through to the single dark solid ring, so this method never returns null. The
		/// array returned is the shared instance.
		/// </summary>
		public static Border[] GetBorder(SystemBorderStyle style)
		{
			if(style == SystemBorderStyle.ClientEdge)
				return _clientEdge;
			else if(style == SystemBorderStyle.StaticEdge)
				return _staticEdge;
			else if(style == SystemBorderStyle.FixedFrame)
				return _fixedFrame;
			else if(style == SystemBorderStyle.SizableFrame)
				return _sizableFrame;
			else if(style == SystemBorderStyle.Dialog3D)
				return _dialog3d;
			else
				return _solidBorder;
		}

		#region Get Properties

		public static Border[] SolidBorder
		{
			get {return _solidBorder;}
		}

		public static Border[] StaticEdge
		{
			get {return _staticEdge;}
		}

		public static Border[] ClientEdge
		{
			get {return _clientEdge;}
		}

		public static Border[] SizableFrame
		{
			get {return _sizableFrame;}
		}

		public static Border[] FixedFrame
		{
			get {return _fixedFrame;}
		}

		public static Border[] Dialog3D
		{
			get {return _dialog3d;}
		}

		/// <summary>
		/// Border is a struct, so these single-ring properties return a copy, and changing the
		/// result does not touch the stored value. The array properties behave differently.
		/// </summary>
		public static Border Flat
		{
			get {return _flat;}
		}

		public static Border MonoOuter
		{
			get {return _monoOuter;}
		}

		public static Border MonoInner
		{
			get {return _monoInner;}
		}

		public static Border RaisedOuter
		{
			get {return _raisedOuter;}
		}

		public static Border SunkenOuter
		{
			get {return _sunkenOuter;}
		}

		public static Border RaisedInner
		{
			get {return _raisedInner;}
		}

		public static Border SunkenInner
		{
			get {return _sunkenInner;}
		}

		public static Border[] NormalButton
		{
			get {return _normalButton;}
		}

		public static Border[] PressedButton
		{
			get {return _pressedButton;}
		}

		#endregion
	}
}
