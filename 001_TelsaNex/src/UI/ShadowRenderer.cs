/*
 * Paints the drop shadows of all shadow windows of a skin context. ShadowStyle (a VisualStyler
 * ShadowStyle value: None, Small, Medium, Bold) sets how wide the shadow is and how opaque its
 * layered window is. DrawShadow fills the shadow window with rings that darken towards the owner,
 * one pixel per step on each shadowed edge.
 */
using System;
using System.Drawing;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal sealed class ShadowRenderer : IDisposable
	{
		private static readonly int[] ShadowSizes = { 0, 4, 6, 8 };
		private static readonly byte[] ShadowOpacities = { 0, 64, 80, 96 };

		private int _shadowStyle;
		private GDISurface _surface;

		public int ShadowStyle
		{
			get { return _shadowStyle; }
			set { _shadowStyle = Math.Max(0, Math.Min(value, ShadowSizes.Length - 1)); }
		}

		public int ShadowSize
		{
			get { return ShadowSizes[_shadowStyle]; }
		}

		public byte Opacity
		{
			get { return ShadowOpacities[_shadowStyle]; }
		}

		public GDISurface GetSurface(Size size)
		{
			if (_surface == null)
				_surface = new GDISurface(size);
			else
				_surface.Size = size;
			return _surface;
		}

		/// <summary>
		/// Each ring is one pixel narrower on the shadowed edges and a step darker, from light
		/// grey at the outer edge to black next to the owner.
		/// </summary>
		public void DrawShadow(GDISurface surface, RectangleX bounds, ShadowEdges edges)
		{
			int size = ShadowSize;
			int l = (edges & ShadowEdges.Left) != 0 ? 1 : 0;
			int t = (edges & ShadowEdges.Top) != 0 ? 1 : 0;
			int r = (edges & ShadowEdges.Right) != 0 ? 1 : 0;
			int b = (edges & ShadowEdges.Bottom) != 0 ? 1 : 0;

			for (int i = 0; i < size; i++)
			{
				int level = 255 - 255 * (i + 1) / size;
				surface.FillRectangle(bounds, new GDIColor(level, level, level));
				bounds.Deflate(l, t, r, b);
			}
		}

		public void Dispose()
		{
			if (_surface != null)
			{
				_surface.Dispose();
				_surface = null;
			}
		}
	}
}
