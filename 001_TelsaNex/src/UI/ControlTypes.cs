/*
 * Enumerations naming which kind of control gets a styling extension, and which part of a combo
 * box a point falls on.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;


namespace TelsaNex.UI
{
	/// <summary>
	/// Constains the list of exteneded controls
	/// </summary>
	internal enum ExtenderType
	{
		/// <summary>
		/// Control that is not exteneded.
		/// </summary>
		None,
		/// <summary>
		/// Values follow the declaration order from None = 0, so inserting a member shifts every
		/// later value. default(ExtenderType) is None.
		/// </summary>
		Custom,
		Form,
		Label,
		LinkLabel,
		Button,
		CheckBox,
		RadioButton,
		GroupBox,
		TextBox,
		MaskedTextBox,		
		RichTextBox,
		ComboBox,
		ComboLBox,
		ListBox,
		CheckedListBox,		
		PictureBox,
		Panel,
		UpDown,
		UpDownEdit,
		UpDownButtons,
		TabControl,
		TabPage,
		UserControl,
		ProgressBar,
		TrackBar,
		ToolBar,
		StatusBar,
		ToolStrip,
		ListView,
		TreeView,
		DateTimePicker,
		HScrollBar,
		VScrollBar,
		Splitter,
		MDIClient,
		DataGrid,
		DataGridView,
		PropertyGrid,
		BindingNavigator,
		PrintPreviewControl,
		MicrosoftReportViewer,
		CrystalReportViewer,
		GenericTextBox,
		GenericControl,
		ThemedControl,
		SalControl,
		GenericScrollableControl,
		UXThemeScrollableControl
	}

	internal enum ComboBoxHitCode
	{
		/// <summary>
		/// NoWhere is 0, so an unset hit code means outside the combo box.
		/// </summary>
		NoWhere = 0,
		ComboBox,
		Button
	}


}
