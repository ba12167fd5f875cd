/*
 * Contract for drawing a button's face, text, image and focus rectangle onto a GDISurface for a
 * given ButtonStates value. DrawImage also takes the text layout and passes the text rectangle
 * back through its ref parameter. IsTransparent is read-only.
 */
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.VisualStyles;
using TelsaNex.Drawing;


namespace TelsaNex.UI
{
	internal interface IButtonRenderer: IRendererContext
	{
		void DrawButton(GDISurface surface, RectangleX bounds, ButtonStates state);
		void DrawText(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format, GDIColor color, ButtonStates state);
		uint DrawImage(GDISurface surface, Image image, Rectangle bounds, ContentAlignment imageAlign, string text, GDIFont font, ContentAlignment textAlign, ref RectangleX textRect, TextImageRelation relation, bool enabled);
		void DrawFocusRectangle(GDISurface surface, string text, RectangleX bounds, GDIFont font, uint format);

		bool IsTransparent {get;}
	}

}
