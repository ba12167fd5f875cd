/*
 * Declares the render quality and sizing mode choices used with image boxes.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using TelsaNex.VisualStyles;

namespace TelsaNex.WinForms
{
        /// <summary>
        /// Values 0 to 3 are set explicitly and rise from LowQuality to HighQuality.
        /// </summary>
        internal enum ImageBoxRenderQuality
        {
                LowQuality = 0,
                AntiAliased = 1,
                MediumQuality = 2,
                HighQuality = 3
        }

        /// <summary>
        /// Only the first three values are explicit and the rest continue from 2, so Uniform is 3,
        /// AutoScale1 is 7 and AutoScale4 is 10.
        /// </summary>
        internal enum ImageBoxSizeMode
        {
                None = 0,
                Centered = 1,
                AutoSize = 2,
                Uniform,
                Stretch,
                FitHorizontal,
                FitVertical,
                AutoScale1,
                AutoScale2,
                AutoScale3,
                AutoScale4
        }
}
