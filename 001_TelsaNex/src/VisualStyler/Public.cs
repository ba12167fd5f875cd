/*
 * Declares a two-value focus-cue choice and a service interface mapping KnownColor values to
 * skinned Colors.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TelsaNex.VisualStyler
{
	public enum FocusCueAction
	{
		FocusOnText = 0,
		FocusOnControl = 1
	}

	public interface IDesignTimeColorsService
	{
		Color GetSkinnedColor(KnownColor systemColor);
	}
}
