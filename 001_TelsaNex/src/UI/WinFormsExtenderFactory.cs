/*
 * Decides which styling helper, if any, each Windows Forms control gets, and builds it. A control
 * type is resolved first by its exact Type, then by its full name in a case-insensitive table, and
 * then by its nearest registered base class, stopping at Control. Listed names and whole vendor
 * namespaces are excluded along the way. CreateControlExtender maps the resolved ExtenderType to a
 * concrete extender, and CreateFormExtender builds one for any form whose type is not excluded.
 * The tables are built once in the static constructor, can be changed at run time through the
 * Register methods, and checking exclusions can switch scroll-bar styling off through a shared
 * static flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelsaNex.UI
{
	internal sealed class WinFormsExtenderFactory
	{
		/// <summary>
		/// The namespace constants are prefixes that IsExcludedTypeName tests, while the full type
		/// names fill the registered-name and exclusion tables; all of them are compared against
		/// Type.FullName.
		/// </summary>
		private const string NAMESPACE_C1_WIN								= "C1.Win.";
		private const string NAMESPACE_EXCEED								= "Xceed.";
		private const string NAMESPACE_SYNCFUSION							= "Syncfusion.Windows.Forms";
		private const string TYPENAME_C1_FLEXGRID							= "C1.Win.C1FlexGrid.C1FlexGrid";
		private const string TYPENAME_C1_FLEXGRIDCLASSIC					= "C1.Win.C1FlexGrid.Classic.C1FlexGridClassic";
		private const string TYPENAME_C1_TRUEDBGRID							= "C1.Win.C1TrueDBGrid.C1TrueDBGrid";
		private const string TYPENAME_C1_TEXTBOX							= "C1.Win.C1Input.C1TextBox";
		private const string TYPENAME_C1_DATEDIT							= "C1.Win.C1Input.C1DateEdit";
		private const string TYPENAME_C1_NUMERICEDIT						= "C1.Win.C1Input.C1NumericEdit";
		private const string TYPENAME_C1_COMMANDDOCK						= "C1.Win.C1Command.C1CommandDock";
		private const string TYPENAME_C1_DOCKINGTABPAGE						= "C1.Win.C1Command.C1DockingTabPage";
		private const string TYPENAME_C1_NAVBARPANEL						= "C1.Win.C1Command.C1NavBarPanel";
		private const string TYPENAME_C1_OUTPAGE							= "C1.Win.C1Command.C1OutPage";
		private const string TYPENAME_C1_TOOLBAR							= "C1.Win.C1Command.C1ToolBar";
		private const string TYPENAME_C1_INPUTPANEL							= "C1.Win.C1InputPanel.C1InputPanel";
		private const string TYPENAME_PPJ_SALLINE							= "PPJ.Runtime.Windows.SalLine";
		private const string TYPENAME_PPJ_SALFRAME							= "PPJ.Runtime.Windows.SalFrame";
		private const string TYPENAME_PPJ_C1FLEXGRIDEX						= "PPJ.Runtime.Windows.C1FlexGridEx";
		private const string TYPENAME_WINFORMS_REPORTVIEWER					= "Microsoft.Reporting.WinForms.ReportViewer";
		/// <summary>
		/// The full name of a nested type, where Type.FullName separates the outer and inner class
		/// with '+'; it is matched by name rather than by Type.
		/// </summary>
		private const string TYPENAME_WINFORMS_UPDOWNBUTTONS				= "System.Windows.Forms.UpDownBase+UpDownButtons";
		private const string TYPENAME_CRYSTAL_CRYSTALREPORTVIEWER			= "CrystalDecisions.Windows.Forms.CrystalReportViewer";
		private const string TYPENAME_CRYSTAL_PAGECONTROL					= "CrystalDecisions.Windows.Forms.PageControl";
		private const string TYPENAME_CRYSTAL_PAGEVIEW						= "CrystalDecisions.Windows.Forms.PageView";
		private const string TYPENAME_CRYSTAL_DOCUMENTCONTROL				= "CrystalDecisions.Windows.Forms.DocumentControl";
		/// <summary>
		/// Built-in control extenders.
		/// </summary>
		private static Dictionary<Type, ExtenderType> _registeredTypes;
		/// <summary>
		/// User specified control extenders.
		/// </summary>
		private static Dictionary<string, ExtenderType> _registeredNames;

		/// <summary>
		/// Contains names of non-native control extenders, that MUST be excluded from skinning.
		/// </summary>
		private static Dictionary<string, ExtenderType> _excludedNames;

		/// <summary>
		/// IsExcludedTypeName sets this whenever it checks a name beginning with "C1": true when
		/// that name starts with "C1.Win.", false otherwise. While it is true,
		/// CreateControlExtender builds nothing for VScrollBar and HScrollBar. It is shared by all
		/// threads and holds only the latest such result.
		/// </summary>
		private static bool _isC1Active					= false;

		private static object _synchObject;

		#region Constructor/Destructor
		static WinFormsExtenderFactory()
		{
			_synchObject				= new object();
			_registeredTypes			= CreateRegisteredControlTypes();
			_registeredNames			= CreateRegisteredControlNames();
			_excludedNames				= CreateExcludedControlNames();
		}
		#endregion

		#region Public extender initialization methods
		/// <summary>
		/// Returns null for a form whose full type name is excluded, so callers must handle a
		/// missing extender. The check can also change _isC1Active: a form class named "C1.Win.Foo"
		/// sets it to true.
		/// </summary>
		public static FormExtender CreateFormExtender(Form form, WindowStyles styles)
		{
			string typeName = form.GetType().FullName;
			if(!IsExcludedTypeName(typeName))
				return new FormExtender(form, styles);
			return null;
		}

		/// <summary>
		/// Creates an instance of control extender for the specified control.
		/// </summary>
		public static WinFormsExtenderControl CreateControlExtender(Control control)
		{
			Type controlType				= control.GetType();
			WinFormsExtenderControl extender	= null;

			// GetExtenderType does all the matching, and the switch only casts the control and
			// wraps it. Values with no case, such as Form and PictureBox from the type table,
			// leave extender null, which is what callers get for a control that stays unstyled.
			ExtenderType extenderType		= GetExtenderType(controlType);
			if(extenderType != ExtenderType.None)
			{
				// Each case casts to a concrete class, so a name registered through
				// RegisterControlType with a value whose class the control does not derive from
				// throws InvalidCastException here.
				switch(extenderType)
				{
					case ExtenderType.Label:
						extender = new LabelExtender((Label)control);
						break;
					case ExtenderType.LinkLabel:
						extender = new LinkLabelExtender((LinkLabel)control);
						break;
					case ExtenderType.Button:
						extender = new ButtonExtender((Button)control);
						break;
					case ExtenderType.CheckBox:
						extender = new CheckBoxExtender((CheckBox)control);
						break;
					case ExtenderType.RadioButton:
						extender = new RadioButtonExtender((RadioButton)control);
						break;
					case ExtenderType.GroupBox:
						extender = new GroupBoxExtender((GroupBox)control);
						break;
					case ExtenderType.ComboBox:
						extender = new ComboBoxExtender((ComboBox)control);
						break;
					case ExtenderType.ListBox:
						extender = new ListBoxExtender((ListBox)control);
						break;
					case ExtenderType.CheckedListBox:
						extender = new ListBoxExtender((ListBox)control);
						break;
					case ExtenderType.TextBox:
						extender = new TextBoxExtender((TextBoxBase)control);
						break;
					case ExtenderType.MaskedTextBox:
						extender = new TextBoxExtender((TextBoxBase)control);
						break;
					case ExtenderType.RichTextBox:
						extender = new RichTextBoxExtender((RichTextBox)control);
						break;
					case ExtenderType.VScrollBar:
						// Skipped while the latest C1 name check found a "C1.Win." type, which
						// leaves the scroll bar unstyled.
						if(_isC1Active) break;
						extender = new VScrollBarExtender((VScrollBar)control);
						break;
					case ExtenderType.HScrollBar:
						if(_isC1Active) break;
						extender = new HScrollBarExtender((HScrollBar)control);
						break;
					case ExtenderType.Panel:
						extender = new PanelExtender((Panel)control);
						break;
					case ExtenderType.TabControl:
						extender = new TabControlExtender((TabControl)control);
						break;
					case ExtenderType.TabPage:
						extender = new TabPageExtender((TabPage)control);
						break;
					case ExtenderType.UpDown:
						extender = new UpDownExtender((UpDownBase)control);
						break;
					case ExtenderType.UpDownButtons:
						extender = new UpDownButtonExtender(control);
						break;
					case ExtenderType.ProgressBar:
						extender = new ProgressBarExtender((ProgressBar)control);
						break;
					case ExtenderType.StatusBar:
						extender = new StatusBarExtender((StatusBar)control);
						break;
					case ExtenderType.ListView:
						extender = new ListViewExtender((ListView)control);
						break;
					case ExtenderType.TreeView:
						extender = new TreeViewExtender((TreeView)control);
						break;
					case ExtenderType.ToolBar:
						extender = new ToolBarExtender((ToolBar)control);
						break;
					case ExtenderType.TrackBar:
						extender = new TrackBarExtender((TrackBar)control);
						break;
					case ExtenderType.MDIClient:
						extender = new MDIClientExtender((MdiClient)control);
						break;
					case ExtenderType.Splitter:
						extender = new SplitterExtender((Splitter)control);
						break;
					case ExtenderType.UserControl:
						extender = new UserControlExtender((UserControl)control);
						break;
					case ExtenderType.ToolStrip:
						extender = new ToolStripExtender((ToolStrip)control);
						break;
					case ExtenderType.BindingNavigator:
						extender = new ToolStripExtender((BindingNavigator)control);
						break;
					case ExtenderType.DateTimePicker:
						extender = new DateTimePickerExtender((DateTimePicker)control);
						break;
					case ExtenderType.DataGrid:
						extender = new DataGridExtender((DataGrid)control);
						break;
					case ExtenderType.DataGridView:
						extender = new DataGridViewExtender((DataGridView)control);
						break;
					case ExtenderType.PropertyGrid:
						extender = new PropertyGridExtender((PropertyGrid)control);
						break;
					case ExtenderType.PrintPreviewControl:
						extender = new PrintPreviewExtender((PrintPreviewControl)control);
						break;
					case ExtenderType.MicrosoftReportViewer:
						extender = new CompositeControlExtender(control);
						break;
					case ExtenderType.CrystalReportViewer:
						extender = new CompositeControlExtender(control);
						break;
					case ExtenderType.SalControl:
						extender = new SalControlExtender(control);
						break;
					case ExtenderType.GenericScrollableControl:
						extender = new GenericScrollableControlExtender(control);
						break;
					case ExtenderType.GenericControl:
						extender = new GenericControlExtender(control);
						break;
					case ExtenderType.GenericTextBox:
						// The built-in C1 input names map here. Only controls that actually derive
						// from TextBox get an extender; anything else returns null instead of
						// failing a cast.
						if(control is TextBox) extender = new GenericTextBoxExtender((TextBox)control);
						break;
					case ExtenderType.UXThemeScrollableControl:
						extender = new UXThemeScrollableControlExtender(control);
						break;
				}
			}
			return extender;
		}
		#endregion

		#region Public type name helper methods
		/// <summary>
		/// Example: a class MyButton deriving from Button is in neither table, so the base walk
		/// checks MyButton, then Button, and returns ExtenderType.Button. A class deriving straight
		/// from Control finds nothing and yields None, which TryGetValue leaves in its out
		/// parameter on a miss.
		/// </summary>
		public static ExtenderType GetExtenderType(Type controlType)
		{
			ExtenderType extenderType;

			if(!_registeredTypes.TryGetValue(controlType, out extenderType))
			{
				// A name found here is returned without any exclusion check, so the built-in C1
				// names are styled even though their prefix is otherwise excluded.
				// RegisterExcludedTypeName removes names from this table, so an excluded name
				// cannot be found here.
				if(!_registeredNames.TryGetValue(controlType.FullName, out extenderType))
				{
					Type baseType	= controlType;
					// Control itself is never looked up. On a miss the out value resets to None at
					// each step, so only a registered ancestor changes the result.
					while(baseType != typeof(Control))
					{
						if(_registeredTypes.TryGetValue(baseType, out extenderType))
							break;
						baseType = baseType.BaseType;
					}
					// Runs after the walk, so an excluded name or vendor prefix wins over an
					// inherited match. For example, "Xceed.Grid.GridControl" returns None even if
					// it derives from a registered control.
					if(IsExcludedTypeName(controlType.FullName))
						return ExtenderType.None;
				}
			}
			else if(_excludedNames != null && _excludedNames.ContainsKey(controlType.FullName))
				return ExtenderType.None;

			// An exact Type match is checked only against the explicit exclusion list, never
			// against the vendor prefixes.
			return extenderType;
		}

		/// <summary>
		/// Adds the name to the exclusion list, replacing any earlier entry, and removes it from
		/// the registered names so that GetExtenderType's name lookup can no longer return a
		/// styling value for it.
		/// </summary>
		public static void RegisterExcludedTypeName(string typeName)
		{
			lock(_synchObject)
			{
				if(_excludedNames == null)
				{
					_excludedNames = new Dictionary<string, ExtenderType>(StringComparer.OrdinalIgnoreCase);
				}
				_excludedNames[typeName]	= ExtenderType.None;
				if(_registeredNames.ContainsKey(typeName))
				{
					_registeredNames.Remove(typeName);
				}
			}
		}

		/// <summary>
		/// Adds a mapping only if the full name is absent, so built-in names and earlier
		/// registrations win and a later call with a different value does nothing. Name matches
		/// skip exclusion checks, so registering a name after excluding it makes it styled again.
		/// </summary>
		public static void RegisterControlType(Type type, ExtenderType extenderType)
		{
			lock(_synchObject)
			{
				if(!_registeredNames.ContainsKey(type.FullName))
				{
					_registeredNames[type.FullName]		= extenderType;
				}
			}
		}

		/// <summary>
		/// The first characters are compared case-sensitively as a cheap gate, then the whole
		/// prefix is compared ignoring case. A name that passes a gate returns only that prefix
		/// result, so "C1Foo" returns false even if it is on the exclusion list.
		/// </summary>
		public static bool IsExcludedTypeName(string typeName)
		{
			int length				= typeName.Length;

			if(length > 1 && typeName[0] == 'C' && typeName[1] == '1')
			{
				_isC1Active			= typeName.StartsWith(NAMESPACE_C1_WIN, StringComparison.OrdinalIgnoreCase);
				return _isC1Active;
			}
			if(length > 2 && typeName[0] == 'X' && typeName[1] == 'c'  && typeName[2] == 'e')
			{
				return typeName.StartsWith(NAMESPACE_EXCEED, StringComparison.OrdinalIgnoreCase);
			}
			if(length > 3 && typeName[0] == 'S' && typeName[1] == 'y'  && typeName[2] == 'n' && typeName[3] == 'c')
			{
				return typeName.StartsWith(NAMESPACE_SYNCFUSION, StringComparison.OrdinalIgnoreCase);
			}
			// Outside the three vendor prefixes, a name is excluded only when it appears in the
			// exclusion list, compared ignoring case.
			return (_excludedNames != null && _excludedNames.ContainsKey(typeName));
		}

		/// <summary>
		/// True for any value other than None, including values such as Form that
		/// CreateControlExtender has no case for.
		/// </summary>
		public static bool CanExtend(Type controlType)
		{
			ExtenderType extenderType = GetExtenderType(controlType);
			return (extenderType != ExtenderType.None);
		}
		#endregion

		#region Private helper methods
		/// <summary>
		/// This table is keyed by exact Type, and derived classes reach it through the base walk in
		/// GetExtenderType. Several classes share one value, for example CheckedListBox with
		/// ListBox and the strip classes with ToolStrip.
		/// </summary>
		private static Dictionary<Type, ExtenderType> CreateRegisteredControlTypes()
		{
			Dictionary<Type, ExtenderType> registeredTypes	= new Dictionary<Type, ExtenderType>();

			registeredTypes[typeof(Label)]					= ExtenderType.Label;
			registeredTypes[typeof(LinkLabel)]				= ExtenderType.LinkLabel;
			registeredTypes[typeof(Button)]					= ExtenderType.Button;
			registeredTypes[typeof(RadioButton)]			= ExtenderType.RadioButton;
			registeredTypes[typeof(CheckBox)]				= ExtenderType.CheckBox;
			registeredTypes[typeof(GroupBox)]				= ExtenderType.GroupBox;
			registeredTypes[typeof(ComboBox)]				= ExtenderType.ComboBox;
			registeredTypes[typeof(TextBox)]				= ExtenderType.TextBox;
			registeredTypes[typeof(RichTextBox)]			= ExtenderType.RichTextBox;
			registeredTypes[typeof(ListBox)]				= ExtenderType.ListBox;
			registeredTypes[typeof(CheckedListBox)]			= ExtenderType.ListBox;
			registeredTypes[typeof(Panel)]					= ExtenderType.Panel;
			registeredTypes[typeof(PictureBox)]				= ExtenderType.PictureBox;
			registeredTypes[typeof(VScrollBar)]				= ExtenderType.VScrollBar;
			registeredTypes[typeof(HScrollBar)]				= ExtenderType.HScrollBar;
			registeredTypes[typeof(MdiClient)]				= ExtenderType.MDIClient;
			registeredTypes[typeof(ListView)]				= ExtenderType.ListView;
			registeredTypes[typeof(TreeView)]				= ExtenderType.TreeView;
			registeredTypes[typeof(TabControl)]				= ExtenderType.TabControl;
			registeredTypes[typeof(TabPage)]				= ExtenderType.TabPage;
			registeredTypes[typeof(ToolBar)]				= ExtenderType.ToolBar;
			registeredTypes[typeof(StatusBar)]				= ExtenderType.StatusBar;
			registeredTypes[typeof(TrackBar)]				= ExtenderType.TrackBar;
			registeredTypes[typeof(NumericUpDown)]			= ExtenderType.UpDown;
			registeredTypes[typeof(DomainUpDown)]			= ExtenderType.UpDown;
			registeredTypes[typeof(ProgressBar)]			= ExtenderType.ProgressBar;
			registeredTypes[typeof(UserControl)]			= ExtenderType.UserControl;
			registeredTypes[typeof(Splitter)]				= ExtenderType.Splitter;
			registeredTypes[typeof(Form)]					= ExtenderType.Form;
			registeredTypes[typeof(DataGrid)]				= ExtenderType.DataGrid;
			registeredTypes[typeof(DataGridView)]			= ExtenderType.DataGridView;
			registeredTypes[typeof(BindingNavigator)]		= ExtenderType.BindingNavigator;
			registeredTypes[typeof(PropertyGrid)]			= ExtenderType.PropertyGrid;
			registeredTypes[typeof(MaskedTextBox)]			= ExtenderType.TextBox;
			registeredTypes[typeof(FlowLayoutPanel)]		= ExtenderType.Panel;
			registeredTypes[typeof(TableLayoutPanel)]		= ExtenderType.Panel;
			registeredTypes[typeof(SplitterPanel)]			= ExtenderType.Panel;
			registeredTypes[typeof(ToolStrip)]				= ExtenderType.ToolStrip;
			registeredTypes[typeof(DateTimePicker)]			= ExtenderType.DateTimePicker;
			registeredTypes[typeof(StatusStrip)]			= ExtenderType.ToolStrip;
			registeredTypes[typeof(MenuStrip)]				= ExtenderType.ToolStrip;
			registeredTypes[typeof(ContextMenuStrip)]		= ExtenderType.ToolStrip;
			registeredTypes[typeof(ToolStripDropDownMenu)]	= ExtenderType.ToolStrip;
			registeredTypes[typeof(PrintPreviewControl)]	= ExtenderType.PrintPreviewControl;
			
			return registeredTypes;
		}
		private static Dictionary<string, ExtenderType> CreateRegisteredControlNames()
		{
			// Keys ignore case and name types that are matched by full name, so no reference to
			// their assemblies is needed.
			Dictionary<string, ExtenderType> registeredNames	= new Dictionary<string, ExtenderType>(StringComparer.OrdinalIgnoreCase);

			// Registering C1 Control Names.
			registeredNames[TYPENAME_C1_TEXTBOX]				= ExtenderType.GenericTextBox;
			registeredNames[TYPENAME_C1_NUMERICEDIT]			= ExtenderType.GenericTextBox;
			registeredNames[TYPENAME_C1_DATEDIT]				= ExtenderType.GenericTextBox;

			// Registering Third-party Control Names.
			registeredNames[TYPENAME_WINFORMS_UPDOWNBUTTONS]	= ExtenderType.UpDownButtons;
			registeredNames[TYPENAME_WINFORMS_REPORTVIEWER]		= ExtenderType.MicrosoftReportViewer;
			registeredNames[TYPENAME_CRYSTAL_CRYSTALREPORTVIEWER]	= ExtenderType.CrystalReportViewer;

			// Registering Naviagation/Docking Control Names.
			registeredNames[TYPENAME_C1_COMMANDDOCK]			= ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_DOCKINGTABPAGE]			= ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_INPUTPANEL]				= ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_NAVBARPANEL]			= ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_OUTPAGE]				= ExtenderType.GenericControl;
			registeredNames[TYPENAME_C1_TOOLBAR]				= ExtenderType.GenericControl;
			
			// Registering Scrollable Control Names.
			registeredNames[TYPENAME_C1_FLEXGRID]				= ExtenderType.UXThemeScrollableControl;
			registeredNames[TYPENAME_C1_FLEXGRIDCLASSIC]		= ExtenderType.UXThemeScrollableControl;
			registeredNames[TYPENAME_C1_TRUEDBGRID]				= ExtenderType.UXThemeScrollableControl;

			return registeredNames;
		}
		private static Dictionary<string, ExtenderType> CreateExcludedControlNames()
		{
			// Only key presence is read; the stored None value is never used.
			Dictionary<string, ExtenderType> excludedNames	= new Dictionary<string, ExtenderType>(StringComparer.OrdinalIgnoreCase);

			// Excluding the 3rd party crystal reports control
			excludedNames[TYPENAME_CRYSTAL_PAGECONTROL]			= ExtenderType.None;
			excludedNames[TYPENAME_CRYSTAL_PAGEVIEW]			= ExtenderType.None;
			excludedNames[TYPENAME_CRYSTAL_DOCUMENTCONTROL]		= ExtenderType.None;

			return excludedNames;
		}
		#endregion

		#region Property Accessor methods
		/// <summary>
		/// Both properties return the live dictionaries, so changes made through them affect later
		/// lookups directly and bypass the registration lock.
		/// </summary>
		public static Dictionary<Type, ExtenderType> RegisteredTypes
		{
			get { return _registeredTypes; }
		}
		public static Dictionary<string, ExtenderType> ExcludedNames
		{
			get { return _excludedNames; }
		}
		#endregion
	}
}
