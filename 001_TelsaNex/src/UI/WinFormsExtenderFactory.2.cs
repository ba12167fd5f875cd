/*
 * Decides which extender kind a WinForms control gets from its runtime type, and builds that
 * extender. Lookup tries the exact Type table, then a case-insensitive table of full type names,
 * then walks up the base types. A name exclusion check can turn the answer into None. The static
 * constructor fills all three tables before first use, and the register methods change them under
 * _synchObject. IsExcludedTypeName also sets _isC1Active, which CreateControlExtender reads. So
 * whether scrollbars get extended depends on the last 'C1'-prefixed name that was checked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelsaNex.UI
{
	internal sealed class WinFormsExtenderFactory
	{
		// namespaces
		private const string NAMESPACE_C1_WIN = "C1.Win."; // should always begin with C1
		/// <summary>
		/// IsExcludedTypeName compares these prefixes case-insensitively, after a cheap test of the
		/// first characters. A type whose full name starts with one of them is treated as excluded
		/// unless an earlier table lookup has already matched it.
		/// </summary>
		private const string NAMESPACE_EXCEED = "Xceed."; // should always begin with X.
		private const string NAMESPACE_SYNCFUSION = "Syncfusion.Windows.Forms";

		// typenames
		private const string TYPENAME_C1_FLEXGRID = "C1.Win.C1FlexGrid.C1FlexGrid";
		private const string TYPENAME_C1_FLEXGRIDCLASSIC = "C1.Win.C1FlexGrid.Classic.C1FlexGridClassic";
		private const string TYPENAME_C1_TRUEDBGRID = "C1.Win.C1TrueDBGrid.C1TrueDBGrid";
		private const string TYPENAME_C1_TEXTBOX = "C1.Win.C1Input.C1TextBox";
		private const string TYPENAME_C1_DATEDIT = "C1.Win.C1Input.C1DateEdit";
		private const string TYPENAME_C1_NUMERICEDIT = "C1.Win.C1Input.C1NumericEdit";
		private const string TYPENAME_C1_COMMANDDOCK = "C1.Win.C1Command.C1CommandDock";
		private const string TYPENAME_C1_DOCKINGTABPAGE = "C1.Win.C1Command.C1DockingTabPage";
		private const string TYPENAME_C1_NAVBARPANEL = "C1.Win.C1Command.C1NavBarPanel";
		private const string TYPENAME_C1_OUTPAGE = "C1.Win.C1Command.C1OutPage";
		private const string TYPENAME_C1_TOOLBAR = "C1.Win.C1Command.C1ToolBar";
		private const string TYPENAME_C1_INPUTPANEL = "C1.Win.C1InputPanel.C1InputPanel";
		private const string TYPENAME_PPJ_SALLINE = "PPJ.Runtime.Windows.SalLine";
		private const string TYPENAME_PPJ_SALFRAME = "PPJ.Runtime.Windows.SalFrame";
		private const string TYPENAME_PPJ_C1FLEXGRIDEX = "PPJ.Runtime.Windows.C1FlexGridEx";
		private const string TYPENAME_WINFORMS_REPORTVIEWER = "Microsoft.Reporting.WinForms.ReportViewer";
		/// <summary>
		/// Type.FullName writes a nested type with '+', so this string matches the UpDownButtons
		/// type nested in UpDownBase. Only the name table can find that type.
		/// </summary>
		private const string TYPENAME_WINFORMS_UPDOWNBUTTONS = "System.Windows.Forms.UpDownBase+UpDownButtons";
		private const string TYPENAME_CRYSTAL_CRYSTALREPORTVIEWER = "CrystalDecisions.Windows.Forms.CrystalReportViewer";
		private const string TYPENAME_CRYSTAL_PAGECONTROL = "CrystalDecisions.Windows.Forms.PageControl";
		private const string TYPENAME_CRYSTAL_PAGEVIEW = "CrystalDecisions.Windows.Forms.PageView";
		private const string TYPENAME_CRYSTAL_DOCUMENTCONTROL = "CrystalDecisions.Windows.Forms.DocumentControl";

		/// <summary>
		/// Keyed by exact Type, so a subclass misses here and is only found by the base-type walk
		/// in GetExtenderType.
		/// </summary>
		private static Dictionary<Type, ExtenderType> _registeredTypes;
		/// <summary>
		/// Keyed by Type.FullName and compared case-insensitively. It covers control types that are
		/// named only as strings here.
		/// </summary>
		private static Dictionary<string, ExtenderType> _registeredNames;
		private static Dictionary<string, ExtenderType> _excludedNames;
		/// <summary>
		/// Set only by IsExcludedTypeName when a name beginning with 'C1' is checked. It is true if
		/// that name started with "C1.Win.". Other names leave it unchanged.
		/// </summary>
		private static bool _isC1Active;
		private static object _synchObject = new object();

		/// <summary>
		/// The tables are built before any static member runs, so the lookups below can use them
		/// without null checks. The exception is _excludedNames, which is still tested for null.
		/// </summary>
		static WinFormsExtenderFactory()
		{
			_registeredTypes = CreateRegisteredControlTypes();
			_registeredNames = CreateRegisteredControlNames();
			_excludedNames = CreateExcludedControlNames();
		}

		public WinFormsExtenderFactory()
		{
		}

		/// <summary>
		/// Only the name exclusion is checked here. For example, a form type under "C1.Win." or
		/// "Xceed." gets null. Form maps to ExtenderType.Form, and CreateControlExtender has no
		/// case for that kind, so forms only get an extender through this method.
		/// </summary>
		public static FormExtender CreateFormExtender(Form form, WindowStyles styles)
		{
			string typeName = form.GetType().FullName;
			if(!IsExcludedTypeName(typeName))
				return new FormExtender(form, styles);
			else
				return null;
		}

		/// <summary>
		/// Returns null for None and for any kind without a case below. Each cast relies on the
		/// mapping matching the control's class. A subclass found through the base walk, such as a
		/// class derived from TreeView, is cast to that base class.
		/// </summary>
		public static WinFormsExtenderControl CreateControlExtender(Control control)
		{
			Type type = control.GetType();
			WinFormsExtenderControl result = null;
			ExtenderType extenderType = GetExtenderType(type);
			switch(extenderType)
			{
				case ExtenderType.None:
					break;
				case ExtenderType.Label:
					result = new LabelExtender((Label)control);
					break;
				case ExtenderType.LinkLabel:
					result = new LinkLabelExtender((LinkLabel)control);
					break;
				case ExtenderType.Button:
					result = new ButtonExtender((Button)control);
					break;
				case ExtenderType.CheckBox:
					result = new CheckBoxExtender((CheckBox)control);
					break;
				case ExtenderType.RadioButton:
					result = new RadioButtonExtender((RadioButton)control);
					break;
				case ExtenderType.GroupBox:
					result = new GroupBoxExtender((GroupBox)control);
					break;
				case ExtenderType.ComboBox:
					result = new ComboBoxExtender((ComboBox)control);
					break;
				case ExtenderType.ListBox:
					result = new ListBoxExtender((ListBox)control);
					break;
				case ExtenderType.CheckedListBox:
					result = new ListBoxExtender((ListBox)control);
					break;
				case ExtenderType.TextBox:
					result = new TextBoxExtender((TextBoxBase)control);
					break;
				case ExtenderType.MaskedTextBox:
					result = new TextBoxExtender((TextBoxBase)control);
					break;
				case ExtenderType.RichTextBox:
					result = new RichTextBoxExtender((RichTextBox)control);
					break;
				case ExtenderType.VScrollBar:
					// Scrollbars are skipped while _isC1Active is true, which happens after a
					// "C1.Win." name was checked. For example,
					// IsExcludedTypeName("C1.Win.C1FlexGrid.C1FlexGrid") sets the flag, and a
					// VScrollBar then gets null.
					if(!_isC1Active)
						result = new VScrollBarExtender((VScrollBar)control);
					break;
				case ExtenderType.HScrollBar:
					if(!_isC1Active)
						result = new HScrollBarExtender((HScrollBar)control);
					break;
				case ExtenderType.Panel:
					result = new PanelExtender((Panel)control);
					break;
				case ExtenderType.TabControl:
					result = new TabControlExtender((TabControl)control);
					break;
				case ExtenderType.TabPage:
					result = new TabPageExtender((TabPage)control);
					break;
				case ExtenderType.UpDown:
					result = new UpDownExtender((UpDownBase)control);
					break;
				case ExtenderType.UpDownButtons:
					// The control is passed untyped because this kind is only reached through the
					// UpDownButtons name string.
					result = new UpDownButtonExtender(control);
					break;
				case ExtenderType.ProgressBar:
					result = new ProgressBarExtender((ProgressBar)control);
					break;
				case ExtenderType.StatusBar:
					result = new StatusBarExtender((StatusBar)control);
					break;
				case ExtenderType.ListView:
					result = new ListViewExtender((ListView)control);
					break;
				case ExtenderType.TreeView:
					result = new TreeViewExtender((TreeView)control);
					break;
				case ExtenderType.ToolBar:
					result = new ToolBarExtender((ToolBar)control);
					break;
				case ExtenderType.TrackBar:
					result = new TrackBarExtender((TrackBar)control);
					break;
				case ExtenderType.MDIClient:
					result = new MDIClientExtender((MdiClient)control);
					break;
				case ExtenderType.Splitter:
					result = new SplitterExtender((Splitter)control);
					break;
				case ExtenderType.UserControl:
					result = new UserControlExtender((UserControl)control);
					break;
				case ExtenderType.ToolStrip:
					result = new ToolStripExtender((ToolStrip)control);
					break;
				case ExtenderType.BindingNavigator:
					result = new ToolStripExtender((BindingNavigator)control);
					break;
				case ExtenderType.DateTimePicker:
					result = new DateTimePickerExtender((DateTimePicker)control);
					break;
				case ExtenderType.DataGrid:
					result = new DataGridExtender((DataGrid)control);
					break;
				case ExtenderType.DataGridView:
					result = new DataGridViewExtender((DataGridView)control);
					break;
				case ExtenderType.PropertyGrid:
					result = new PropertyGridExtender((PropertyGrid)control);
					break;
				case ExtenderType.PrintPreviewControl:
					result = new PrintPreviewExtender((PrintPreviewControl)control);
					break;
				case ExtenderType.MicrosoftReportViewer:
					// Both report viewer kinds share CompositeControlExtender.
					result = new CompositeControlExtender(control);
					break;
				case ExtenderType.CrystalReportViewer:
					result = new CompositeControlExtender(control);
					break;
				case ExtenderType.SalControl:
					result = new SalControlExtender(control);
					break;
				case ExtenderType.GenericScrollableControl:
					result = new GenericScrollableControlExtender(control);
					break;
				case ExtenderType.GenericControl:
					result = new GenericControlExtender(control);
					break;
				case ExtenderType.GenericTextBox:
					// This kind comes from the C1 input names in the name table. The extender is
					// only built when the control also derives from the WinForms TextBox;
					// otherwise the result stays null.
					if(control is System.Windows.Forms.TextBox)
						result = new GenericTextBoxExtender((System.Windows.Forms.TextBox)control);
					break;
				case ExtenderType.UXThemeScrollableControl:
					result = new UXThemeScrollableControlExtender(control);
					break;
			}
			return result;
		}

		/// <summary>
		/// Precondition: controlType is Control or derives from it. The base walk moves up BaseType
		/// until it reaches typeof(Control), and Control itself is never looked up. If nothing
		/// matches, extenderType keeps the enum's default value from the failed TryGetValue. For
		/// example, class MyGrid : DataGridView misses both tables, and the walk finds
		/// DataGridView. The type's full name is then checked for exclusion.
		/// </summary>
		public static ExtenderType GetExtenderType(Type controlType)
		{
			ExtenderType extenderType;
			// An exact type hit skips the name table and the walk, but is still checked against
			// _excludedNames.
			if(!_registeredTypes.TryGetValue(controlType, out extenderType))
			{
				if(!_registeredNames.TryGetValue(controlType.FullName, out extenderType))
				{
					// The first pass looks up controlType again, which already missed. Each later
					// pass tries the next base class until one is registered.
					for(Type baseType = controlType; (baseType != typeof(Control)); baseType = baseType.BaseType)
					{
						if(_registeredTypes.TryGetValue(baseType, out extenderType))
							break;
					}
					// Exclusion is applied after the walk, so a Label subclass whose namespace
					// starts with "Xceed." gets None. This call can also change _isC1Active.
					if(IsExcludedTypeName(controlType.FullName))
						return ExtenderType.None;
				}
			}
			else if((_excludedNames != null) && _excludedNames.ContainsKey(controlType.FullName))
				return ExtenderType.None;
			return extenderType;
		}

		/// <summary>
		/// Adds the name to the exclusion table and drops it from the name table, under the lock.
		/// After this, exact-type hits and name lookups for that name give None.
		/// </summary>
		public static void RegisterExcludedTypeName(string typeName)
		{
			lock(_synchObject)
			{
				if(_excludedNames == null)
					_excludedNames = new Dictionary<string, ExtenderType>(System.StringComparer.OrdinalIgnoreCase);
				// The indexer overwrites, so registering the same name twice has no further
				// effect.
				_excludedNames[typeName] = ExtenderType.None;
				if(_registeredNames.ContainsKey(typeName))
					_registeredNames.Remove(typeName);
			}
		}

		/// <summary>
		/// The first registration for a full name wins, and later calls for that name are ignored,
		/// including names already in the built-in table. Exact types are checked first, so
		/// registering typeof(Button) here changes nothing.
		/// </summary>
		public static void RegisterControlType(Type type, ExtenderType extenderType)
		{
			lock(_synchObject)
			{
				if(!_registeredNames.ContainsKey(type.FullName))
					_registeredNames[type.FullName] = extenderType;
			}
		}

		/// <summary>
		/// Reads typeName.Length first, so a null name throws NullReferenceException. Examples:
		/// "C1.Win.C1FlexGrid.C1FlexGrid" gives true and sets _isC1Active; "C1Tools.X" gives false
		/// and clears it; "Xceed.Grid.GridControl" gives true.
		/// </summary>
		public static bool IsExcludedTypeName(string typeName)
		{
			int length = typeName.Length;
			// Each prefix branch returns without looking in _excludedNames. So a name registered
			// as excluded that starts with 'C1', "Xce" or "Sync" gets only the prefix test.
			if((length > 1) && (typeName[0] == 'C') && (typeName[1] == '1'))
			{
				_isC1Active = typeName.StartsWith(NAMESPACE_C1_WIN, StringComparison.OrdinalIgnoreCase);
				return _isC1Active;
			}
			else if((length > 2) && (typeName[0] == 'X') && (typeName[1] == 'c') && (typeName[2] == 'e'))
				return typeName.StartsWith(NAMESPACE_EXCEED, StringComparison.OrdinalIgnoreCase);
			else if((length > 3) && (typeName[0] == 'S') && (typeName[1] == 'y') && (typeName[2] == 'n') && (typeName[3] == 'c'))
				return typeName.StartsWith(NAMESPACE_SYNCFUSION, StringComparison.OrdinalIgnoreCase);
			else
				return ((_excludedNames != null) && _excludedNames.ContainsKey(typeName));
		}

		/// <summary>
		/// A true result does not promise CreateControlExtender returns non-null. Form, a
		/// GenericTextBox kind on a control that is not a TextBox, and scrollbars while _isC1Active
		/// is true all map to a kind but yield null.
		/// </summary>
		public static bool CanExtend(Type controlType)
		{
			return (GetExtenderType(controlType) != ExtenderType.None);
		}

		/// <summary>
		/// Several classes share one kind. For example, CheckedListBox maps to ListBox, and
		/// FlowLayoutPanel, TableLayoutPanel and SplitterPanel map to Panel. Subclasses of any
		/// listed class are found by the base walk.
		/// </summary>
		private static Dictionary<Type, ExtenderType> CreateRegisteredControlTypes()
		{
			Dictionary<Type, ExtenderType> registeredTypes = new Dictionary<Type, ExtenderType>();
			//all form
			registeredTypes[typeof(System.Windows.Forms.Label)] = ExtenderType.Label;
			registeredTypes[typeof(System.Windows.Forms.LinkLabel)] = ExtenderType.LinkLabel;
			registeredTypes[typeof(System.Windows.Forms.Button)] = ExtenderType.Button;
			registeredTypes[typeof(System.Windows.Forms.RadioButton)] = ExtenderType.RadioButton;
			registeredTypes[typeof(System.Windows.Forms.CheckBox)] = ExtenderType.CheckBox;
			registeredTypes[typeof(System.Windows.Forms.GroupBox)] = ExtenderType.GroupBox;
			registeredTypes[typeof(System.Windows.Forms.ComboBox)] = ExtenderType.ComboBox;
			registeredTypes[typeof(System.Windows.Forms.TextBox)] = ExtenderType.TextBox;
			registeredTypes[typeof(System.Windows.Forms.RichTextBox)] = ExtenderType.RichTextBox;
			registeredTypes[typeof(System.Windows.Forms.ListBox)] = ExtenderType.ListBox;
			registeredTypes[typeof(System.Windows.Forms.CheckedListBox)] = ExtenderType.ListBox;
			registeredTypes[typeof(System.Windows.Forms.Panel)] = ExtenderType.Panel;
			registeredTypes[typeof(System.Windows.Forms.PictureBox)] = ExtenderType.PictureBox;
			registeredTypes[typeof(System.Windows.Forms.VScrollBar)] = ExtenderType.VScrollBar;
			registeredTypes[typeof(System.Windows.Forms.HScrollBar)] = ExtenderType.HScrollBar;
			registeredTypes[typeof(System.Windows.Forms.MdiClient)] = ExtenderType.MDIClient;
			registeredTypes[typeof(System.Windows.Forms.ListView)] = ExtenderType.ListView;
			registeredTypes[typeof(System.Windows.Forms.TreeView)] = ExtenderType.TreeView;
			registeredTypes[typeof(System.Windows.Forms.TabControl)] = ExtenderType.TabControl;
			registeredTypes[typeof(System.Windows.Forms.TabPage)] = ExtenderType.TabPage;
			registeredTypes[typeof(System.Windows.Forms.ToolBar)] = ExtenderType.ToolBar;
			registeredTypes[typeof(System.Windows.Forms.StatusBar)] = ExtenderType.StatusBar;
			registeredTypes[typeof(System.Windows.Forms.TrackBar)] = ExtenderType.TrackBar;
			registeredTypes[typeof(System.Windows.Forms.NumericUpDown)] = ExtenderType.UpDown;
			registeredTypes[typeof(System.Windows.Forms.DomainUpDown)] = ExtenderType.UpDown;
			registeredTypes[typeof(System.Windows.Forms.ProgressBar)] = ExtenderType.ProgressBar;
			registeredTypes[typeof(System.Windows.Forms.UserControl)] = ExtenderType.UserControl;
			registeredTypes[typeof(System.Windows.Forms.Splitter)] = ExtenderType.Splitter;
			registeredTypes[typeof(System.Windows.Forms.Form)] = ExtenderType.Form;
			registeredTypes[typeof(System.Windows.Forms.DataGrid)] = ExtenderType.DataGrid;
			registeredTypes[typeof(System.Windows.Forms.DataGridView)] = ExtenderType.DataGridView;
			registeredTypes[typeof(System.Windows.Forms.BindingNavigator)] = ExtenderType.BindingNavigator;
			registeredTypes[typeof(System.Windows.Forms.PropertyGrid)] = ExtenderType.PropertyGrid;
			registeredTypes[typeof(System.Windows.Forms.MaskedTextBox)] = ExtenderType.TextBox;
			registeredTypes[typeof(System.Windows.Forms.FlowLayoutPanel)] = ExtenderType.Panel;
			registeredTypes[typeof(System.Windows.Forms.TableLayoutPanel)] = ExtenderType.Panel;
			registeredTypes[typeof(System.Windows.Forms.SplitterPanel)] = ExtenderType.Panel;
			registeredTypes[typeof(ToolStrip)] = ExtenderType.ToolStrip;
			registeredTypes[typeof(DateTimePicker)] = ExtenderType.DateTimePicker;
			registeredTypes[typeof(StatusStrip)] = ExtenderType.ToolStrip;
			registeredTypes[typeof(MenuStrip)] = ExtenderType.ToolStrip;
			registeredTypes[typeof(ContextMenuStrip)] = ExtenderType.ToolStrip;
			registeredTypes[typeof(ToolStripDropDownMenu)] = ExtenderType.ToolStrip;
			registeredTypes[typeof(System.Windows.Forms.PrintPreviewControl)] = ExtenderType.PrintPreviewControl;
			return registeredTypes;
		}

		/// <summary>
		/// Built with OrdinalIgnoreCase, so lookups here ignore the case of the full type name.
		/// </summary>
		private static Dictionary<string, ExtenderType> CreateRegisteredControlNames()
		{
			Dictionary<string, ExtenderType> registeredNames = new Dictionary<string, ExtenderType>(System.StringComparer.OrdinalIgnoreCase);
			registeredNames[TYPENAME_C1_TEXTBOX] = ExtenderType.GenericTextBox;
			registeredNames[TYPENAME_C1_NUMERICEDIT] = ExtenderType.GenericTextBox;
			registeredNames[TYPENAME_C1_DATEDIT] = ExtenderType.GenericTextBox;
			registeredNames[TYPENAME_WINFORMS_UPDOWNBUTTONS] = ExtenderType.UpDownButtons;
			registeredNames[TYPENAME_WINFORMS_REPORTVIEWER] = ExtenderType.MicrosoftReportViewer;
			registeredNames[TYPENAME_CRYSTAL_CRYSTALREPORTVIEWER] = ExtenderType.CrystalReportViewer;
			registeredNames[TYPENAME_C1_COMMANDDOCK] = ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_DOCKINGTABPAGE] = ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_INPUTPANEL] = ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_NAVBARPANEL] = ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_OUTPAGE] = ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_TOOLBAR] = ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_FLEXGRID] = ExtenderType.UXThemeScrollableControl;
			registeredNames[TYPENAME_C1_FLEXGRIDCLASSIC] = ExtenderType.UXThemeScrollableControl;
			registeredNames[TYPENAME_C1_TRUEDBGRID] = ExtenderType.UXThemeScrollableControl;
			return registeredNames;
		}

		/// <summary>
		/// These Crystal child controls get None, while the CrystalReportViewer that contains them
		/// maps to its own kind through the name table.
		/// </summary>
		private static Dictionary<string, ExtenderType> CreateExcludedControlNames()
		{
			Dictionary<string, ExtenderType> excludedNames = new Dictionary<string, ExtenderType>(System.StringComparer.OrdinalIgnoreCase);
			excludedNames[TYPENAME_CRYSTAL_PAGECONTROL] = ExtenderType.None;
			excludedNames[TYPENAME_CRYSTAL_PAGEVIEW] = ExtenderType.None;
			excludedNames[TYPENAME_CRYSTAL_DOCUMENTCONTROL] = ExtenderType.None;
			return excludedNames;
		}

		/// <summary>
		/// Both properties return the live dictionaries rather than copies, so a change made
		/// through them alters later lookups.
		/// </summary>
		public static Dictionary<Type, ExtenderType> RegisteredTypes
		{
			get {return _registeredTypes;}
		}

		public static Dictionary<string, ExtenderType> ExcludedNames
		{
			get {return _excludedNames;}
		}
	}
}
