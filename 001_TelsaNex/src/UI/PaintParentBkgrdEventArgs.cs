/*
 * Carried through a GCHandle in the lParam of the private 0x3900 message: a child asks its parent
 * to paint its own background into the child's surface, limited to the clip rectangle given in
 * the parent's coordinates.
 */
using System;
using System.Windows.Forms;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal sealed class PaintParentBkgrdEventArgs : EventArgs
	{
		private GDISurface _surface;
		private RectangleX _clip;

		public PaintParentBkgrdEventArgs(GDISurface surface, Control control, RectangleX clip)
		{
			_surface = surface;
			_clip = clip;
		}

		public PaintParentBkgrdEventArgs(GDISurface surface, IntPtr handle, RectangleX clip)
		{
			_surface = surface;
			_clip = clip;
		}

		internal GDISurface Surface
		{
			get { return _surface; }
		}

		internal RectangleX Clip
		{
			get { return _clip; }
		}
	}
}
