/*
 * Three hit-test results for a combo box; NoWhere is the zero default.
 */
#region Using directives

using System.Windows.Forms;

#endregion

namespace TelsaNex.UI
{
	internal enum ComboBoxHitCode
	{
		NoWhere		= 0,
		ComboBox	= 1,
		Button		= 2
	}
}
