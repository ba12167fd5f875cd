/*
 * Declares a single lookup that maps a KnownColor value to a skinned Color.
 */
using System.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.VisualStyler;

namespace TelsaNex.VisualStyler.Design
{
        public interface IDesignTimeColorsService
        {
                Color GetSkinnedColor(KnownColor systemColor);
        }
}
