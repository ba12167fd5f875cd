/*
 * Defines a four-sided set of border shades and a fixed table of shade patterns for classic 3D
 * edges, frames and buttons. Patterns with several rings are Border arrays, and patterns with one
 * ring are single Border values. All of them are built once in the static constructor and handed
 * out by getters, or by GetBorder, which maps a SystemBorderStyle to an array. The sides hold
 * symbolic BorderShade values, not colors, so nothing here depends on the current color scheme.
 */
using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{	
	/// <summary>
	/// Holds one shade per side. As a struct it is copied on assignment, so editing a copy never
	/// changes a stored single-ring pattern.
	/// </summary>
	internal struct Border 
	{ 
		public BorderShade Left;
		public BorderShade Top;
		public BorderShade Right;
		public BorderShade Bottom; 

		public Border(BorderShade left, BorderShade top, BorderShade right, BorderShade bottom)
		{
			Left   = left;
			Top    = top;
			Right  = right;
			Bottom = bottom;			
		}
	}

	internal sealed class SystemBorders {

		/// <summary>
		/// Runs once before any member is first used, so no getter can see an unset value. The
		/// larger patterns reuse the single rings. ClientEdge is SunkenOuter then SunkenInner, and
		/// PressedButton repeats those two rings. NormalButton is RaisedOuter then RaisedInner.
		/// FixedFrame adds a Fill ring after those two, SizableFrame adds a second Fill ring, and
		/// Dialog3D follows FixedFrame with SunkenOuter and SunkenInner.
		/// </summary>
		static SystemBorders()
		{
			_solidBorder    = new Border[]
				{
					new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow)
				};
			
			_staticEdge     = new Border[]
				{
					new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight)
				};

			_clientEdge     = new Border[]
				{
					new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight),
					new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light)
				};

			_sizableFrame   = new Border[]
				{
					new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
					new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow),
					new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill),
					new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill)
				};

			_fixedFrame     = new Border[]
				{
					new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
					new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow),
					new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill)
				};

			_dialog3d       = new Border[]
				{
					new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
					new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow),
					new Border(BorderShade.Fill, BorderShade.Fill, BorderShade.Fill, BorderShade.Fill),
					new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight),
					new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light)
				};

			_normalButton   = new Border[]
				{
					new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow),
					new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow)
				};

			_pressedButton  = new Border[]
				{
					new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight),
					new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light)
				};

			_flat = new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.Shadow, BorderShade.Shadow);
			_monoOuter = new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.DkShadow);
			_monoInner = new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.HiLight, BorderShade.HiLight);
			_raisedOuter = new Border(BorderShade.Light, BorderShade.Light, BorderShade.DkShadow, BorderShade.DkShadow);
			_sunkenOuter = new Border(BorderShade.Shadow, BorderShade.Shadow, BorderShade.HiLight, BorderShade.HiLight);
			_raisedInner = new Border(BorderShade.HiLight, BorderShade.HiLight, BorderShade.Shadow, BorderShade.Shadow);
			_sunkenInner = new Border(BorderShade.DkShadow, BorderShade.DkShadow, BorderShade.Light, BorderShade.Light);
		}

		/// <summary>
		/// Any style not tested falls back to SolidBorder, so None, Border and any undefined value
		/// cast to SystemBorderStyle all get the single dark-shadow ring. The array returned is the
		/// shared instance, not a copy, so writing into its elements changes the pattern for every
		/// later caller.
		/// </summary>
		public static Border[] GetBorder(SystemBorderStyle style)
		{
			if (style == SystemBorderStyle.ClientEdge)
				return _clientEdge;
			else
				if (style == SystemBorderStyle.StaticEdge)
				return _staticEdge;
			else
				if (style == SystemBorderStyle.FixedFrame)
				return _fixedFrame;
			else
				if (style == SystemBorderStyle.SizableFrame)
				return _sizableFrame;
			else
				if (style == SystemBorderStyle.Dialog3D)
				return _dialog3d;
			else
				return _solidBorder;
		}

		public static Border[] SolidBorder
		{
			get { return _solidBorder; }
		}

		public static Border[] StaticEdge
		{
			get { return _staticEdge; }
		}

		public static Border[] ClientEdge
		{
			get { return _clientEdge; }
		}

		public static Border[] SizableFrame
		{
			get { return _sizableFrame; }
		}

		public static Border[] FixedFrame
		{
			get { return _fixedFrame; }
		}

		public static Border[] Dialog3D
		{
			get { return _dialog3d; }
		}

		public static Border Flat
		{
			get { return _flat; }
		}

		public static Border MonoOuter
		{
			get { return _monoOuter; }
		}

		public static Border MonoInner
		{
			get { return _monoInner; }
		}

		public static Border RaisedOuter
		{
			get { return _raisedOuter; }
		}

		public static Border SunkenOuter
		{
			get { return _sunkenOuter; }
		}

		public static Border RaisedInner
		{
			get { return _raisedInner; }
		}

		public static Border SunkenInner
		{
			get { return _sunkenInner; }
		}

		public static Border[] NormalButton
		{
			get { return _normalButton; }
		}

		public static Border[] PressedButton
		{
			get { return _pressedButton; }
		}
		/// <summary>
		/// Shared arrays whose lengths are the ring counts: 1 for SolidBorder and StaticEdge, 2 for
		/// ClientEdge and both buttons, 3 for FixedFrame, 4 for SizableFrame and 5 for Dialog3D.
		/// </summary>
		private static Border[] _solidBorder;
		private static Border[] _staticEdge;
		private static Border[] _clientEdge;
		private static Border[] _sizableFrame;
		private static Border[] _fixedFrame;
		private static Border[] _dialog3d;
		private static Border[] _normalButton;
		private static Border[] _pressedButton;
		
		/// <summary>
		/// Single-ring patterns are returned by value, so each caller gets its own copy.
		/// </summary>
		private static Border _flat;
		private static Border _monoOuter;
		private static Border _monoInner;
		private static Border _raisedOuter;
		private static Border _sunkenOuter;
		private static Border _raisedInner;
		private static Border _sunkenInner;
	}
}
