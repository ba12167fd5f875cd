/*
 * Loads one skin from a style file and holds the theme element for each common control and for the
 * window frame. Each element is made of a main part and named sub-parts. A constructor passes the
 * file to CreateSkin, which clones the file information and runs InitializeStyleContent. That
 * method reads the metrics, globals and every element, then patches a few metrics and parts the
 * file leaves unset. The constructor that takes a VisualStyleFile then fills a case-insensitive
 * table from section name to part, served by Elements. Properties hand the elements to drawing
 * code, GetSystemColors flattens the metric colors into an array, and Dispose releases the
 * elements and drops every reference.
 */
using System;
using System.IO;
using System.Collections;

using TelsaNex.Drawing;

namespace TelsaNex.VisualStyles
{
	/// <summary>
	/// Owns the elements and metrics it reads from the file. Callers dispose it to release them,
	/// and after disposal the element, metrics, globals and Elements properties return null.
	/// </summary>
	internal sealed class VisualStyleSkin : IDisposable
	{
		#region Member Variables
		
		/// <summary>
		/// Holds a clone of the file's information, so it stays readable after the file object is
		/// disposed.
		/// </summary>
		private VisualStyleInfo _information = null;
		private VisualStyleGlobals _globals = null;
		private VisualStyleMetrics _metrics = null;
		private VisualStyleElement _label = null;
		private VisualStyleElement _button = null;
		private VisualStyleElement _checkBox = null;
		private VisualStyleElement _radioButton = null;
		private VisualStyleElement _groupBox = null;
		private VisualStyleElement _comboBox = null;
		private VisualStyleElement _edit = null;
		private VisualStyleElement _listBox = null;
		/// <summary>
		/// Unlike the other elements, both scroll bars are assembled by hand, and they share one
		/// arrow part object in their first two part slots.
		/// </summary>
		private VisualStyleElement _horzScrollBar = null;
		private VisualStyleElement _vertScrollBar = null;
		private VisualStyleElement _spin = null;
		private VisualStyleElement _toolBar = null;
		private VisualStyleElement _status = null;
		private VisualStyleElement _listView = null;
		private VisualStyleElement _treeView = null;
		private VisualStyleElement _header = null;
		private VisualStyleElement _progress = null;
		private VisualStyleElement _tab = null;
		private VisualStyleElement _dateTime = null;
		private VisualStyleElement _trackBar = null;
		private VisualStyleElement _window = null;

		/// <summary>
		/// Case-insensitive map from section name to an element's main part, a sub-part, the
		/// metrics or the globals. It is null until CreateSchemaCache runs and again after Dispose.
		/// </summary>
		private Hashtable _schemaCache = null; 
		
		private string _name;
		private string _version;
		/// <summary>
		/// True when the close button glyph width differs from the minimize or maximize glyph
		/// width. It stays false when the close glyph rectangle is empty.
		/// </summary>
		private bool _isCustomCapButtons = false;

		#endregion

		#region Dynamic Methods

		/// <summary>
		/// Reads the skin from a file path. The file object is disposed as soon as CreateSkin
		/// returns, so every element must already be loaded by then.
		/// </summary>
		public VisualStyleSkin(string fileName)
		{
			using (VisualStyleFile file = new VisualStyleFile(fileName))
			{
				this.CreateSkin(file);
			}
		}

		/// <summary>
		/// Reads the skin from an open stream. The VisualStyleFile wrapper is disposed once
		/// CreateSkin returns.
		/// </summary>
		public VisualStyleSkin(Stream stream)
		{
			using (VisualStyleFile file = new VisualStyleFile(stream))
			{
				this.CreateSkin(file);
			}
		}
		
		/// <summary>
		/// Builds from a file the caller owns and keeps open. This constructor also fills the name
		/// table, which dereferences the elements CreateSkin has just loaded, so the two calls must
		/// run in this order.
		/// </summary>
		public VisualStyleSkin(VisualStyleFile file)
		{
			this.CreateSkin(file);

			// Initialize schema Cache
			this.CreateSchemaCache();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Calls Dispose(false), which releases nothing because the body of Dispose(bool) runs only
		/// when disposing is true.
		/// </summary>
		~VisualStyleSkin()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Disposes the elements, then suppresses finalization since nothing is left for the
		/// finalizer to do.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed = false;
		/// <summary>
		/// The body runs at most once, because _disposed is set only at the end of a disposing call
		/// and repeat calls fall through. The metrics and each element are disposed first, then all
		/// references are dropped.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (disposing && !_disposed) 
			{
				//
				// Release all resources
				//
				if (_metrics != null)
					_metrics.Dispose();
				if (_label != null)
					_label.Dispose();
				if (_button != null)
					_button.Dispose();
				if (_checkBox != null)
					_checkBox.Dispose();
				if (_radioButton != null)
					_radioButton.Dispose();
				if (_groupBox != null)
					_groupBox.Dispose();
				if (_comboBox != null)
					_comboBox.Dispose();
				if (_edit != null)
					_edit.Dispose();
				if (_listBox != null)
					_listBox.Dispose();
				// The two scroll bars hold the same arrow part object in their part arrays.
				if (_horzScrollBar != null)
					_horzScrollBar.Dispose();
				if (_vertScrollBar != null)
					_vertScrollBar.Dispose();
				if (_spin != null)
					_spin.Dispose();
				if (_toolBar != null)
					_toolBar.Dispose();
				if (_status != null)
					_status.Dispose();
				if (_listView != null)
					_listView.Dispose();
				if (_treeView != null)
					_treeView.Dispose();
				if (_header != null)
					_header.Dispose();
				if (_progress != null)
					_progress.Dispose();
				if (_tab != null)
					_tab.Dispose();
				if (_trackBar != null)
					_trackBar.Dispose();
				if (_dateTime != null)
					_dateTime.Dispose();
				if (_window != null)
					_window.Dispose();
				//
				// clear hashtable
				//
				if (_schemaCache != null) 
					_schemaCache.Clear();
				// The table only holds references to parts owned by the elements above, so
				// clearing it disposes nothing by itself.
				_schemaCache = null;

				//
				// Clear cached skin element references
				//
				_globals = null;
				// Nulling the fields makes the properties return null after disposal rather than
				// objects that were already disposed.
				_metrics = null;
				_label = null;
				_button = null;
				_checkBox = null;
				_radioButton = null;
				_groupBox = null;
				_comboBox = null;
				_edit = null;
				_listBox = null;
				_horzScrollBar = null;
				_vertScrollBar = null;
				_spin = null;
				_toolBar = null;
				_status = null;
				_listView = null;
				_treeView = null;
				_header = null;
				_progress = null;
				_tab = null;
				_dateTime = null;
				_trackBar = null;
				_window = null;

				// Set only on the disposing path, so a later Dispose() returns without touching
				// the fields that are now null.
				_disposed = true;
			}
		}

		#endregion

		/// <summary>
		/// Clones the file information and records the name and version before loading the content.
		/// It must run while the file is still open.
		/// </summary>
		private void CreateSkin(VisualStyleFile file)
		{
			_information = (VisualStyleInfo)file.Information.Clone();
			// Name comes from the information's FileName.
			_name = file.Information.FileName;
			_version = file.Version;
			
			this.InitializeStyleContent(file);
		}

		/// <summary>
		/// Reads every element from the open file, builds the two scroll bars from shared parts,
		/// then patches metrics and parts the file leaves unset. Each GetThemeElement call takes
		/// the main section name followed by sub-part names. The element's Parts array keeps the
		/// sub-parts in that argument order, which the fixed indexes below and in CreateSchemaCache
		/// rely on.
		/// </summary>
		private void InitializeStyleContent(VisualStyleFile file)
		{
			// Initialize System metrics
			_metrics = file.GetThemeMetrics();

			// Initialize globals elements			
			_globals = file.GetThemeGlobals();

			// Initialize label elements			
			_label = file.GetThemeElement("LABEL");

			// Initialize button elements			
			_button = file.GetThemeElement("BUTTON.PUSHBUTTON");

			// Initialize radio button elements			
			_radioButton = file.GetThemeElement("BUTTON.RADIOBUTTON");

			// Initialize check box elements
			_checkBox = file.GetThemeElement("BUTTON.CHECKBOX");

			// Initialize group box elements
			_groupBox = file.GetThemeElement("BUTTON.GROUPBOX");

			// Initialize combo box elements			
			_comboBox = file.GetThemeElement("COMBOBOX",
				"COMBOBOX.DROPDOWNBUTTON",
				"COMBOBOX(HOT)",
				"COMBOBOX(DISABLED)");

			// Initialize edit elements			
			_edit = file.GetThemeElement("EDIT");

			// Initialize list box elements			
			_listBox = file.GetThemeElement("LISTBOX");
			
			// Initialize spin box elements			
			_spin = file.GetThemeElement("SPIN",
				"SPIN.UP",
				"SPIN.DOWN",
				"SPIN.UPHORZ",
				"SPIN.DOWNHORZ");
			
			// Initialize toolbar elements			
			_toolBar = file.GetThemeElement("TOOLBAR",
				"TOOLBAR.BUTTON",
				"TOOLBAR.DROPDOWNBUTTON",
				"TOOLBAR.SPLITBUTTON",
				"TOOLBAR.SPLITBUTTONDROPDOWN",
				"TOOLBAR.SEPARATOR",
				"TOOLBAR.SEPARATORVERT",
				"TOOLBAR.GRIPPER",
				"TOOLBAR.GRIPPERVERT");

			// Initialize status bar elements			
			_status = file.GetThemeElement("STATUS",
				"STATUS.PANE",
				"STATUS.GRIPPERPANE",
				"STATUS.GRIPPER");

			// Initialize list view elements			
			_listView = file.GetThemeElement("LISTVIEW",
				"LISTVIEW.LISTITEM",
				"LISTVIEW.LISTGROUP",
				"LISTVIEW.LISTDETAIL",
				"LISTVIEW.LISTSORTEDDETAI",
				"LISTVIEW.EMPTYTEXT");

			// Initialize tree view elements
			_treeView = file.GetThemeElement("TREEVIEW",
				"TREEVIEW.TREEITEM",
				"TREEVIEW.GLYPH",
				"TREEVIEW.BRANCH");

			// Initialize header elements			
			_header = file.GetThemeElement("HEADER",
				"HEADER.HEADERITEM",
				"HEADER.HEADERITEMLEFT",
				"HEADER.HEADERITEMRIGHT",
				"HEADER.HEADERSORTARROW");

			// Initialize progress bar elements
			_progress = file.GetThemeElement("PROGRESS",
				"PROGRESS.BAR",
				"PROGRESS.BARVERT",
				"PROGRESS.CHUNK",
				"PROGRESS.CHUNKVERT");

			// Initialize tab elements
			_tab = file.GetThemeElement("TAB",
				"TAB.TABITEM",
				"TAB.TABITEMLEFTEDGE",
				"TAB.TABITEMRIGHTEDGE",
				"TAB.TABITEMBOTHEDGE",
				"TAB.TOPTABITEM",
				"TAB.TOPTABITEMLEFTEDGE",
				"TAB.TOPTABITEMRIGHTEDGE",
				"TAB.TOPTABITEMBOTHEDGE",
				"TAB.PANE",
				"TAB.BODY",
				"TAB.BOTTOMTABITEM",
				"TAB.BOTTOMTABITEMLEFTEDGE",
				"TAB.BOTTOMTABITEMRIGHTEDGE",
				"TAB.BOTTOMTABITEMBOTHEDGE",
				"TAB.BOTTOMPANE",
				"TAB.BOTTOMBODY");

			// Initialize date-time-picker elements
			_dateTime = file.GetThemeElement("DATETIMEPICKER",
				"DATETIMEPICKER.DROPDOWNBUTTON");

			// Initialize track bar elements
			_trackBar = file.GetThemeElement("TRACKBAR",
				"TRACKBAR.TRACK",
				"TRACKBAR.TRACKVERT",
				"TRACKBAR.THUMB",
				"TRACKBAR.THUMBBOTTOM",
				"TRACKBAR.THUMBTOP",
				"TRACKBAR.THUMBVERT",
				"TRACKBAR.THUMBLEFT",
				"TRACKBAR.THUMBRIGHT",
				"TRACKBAR.TICS",
				"TRACKBAR.TICSVERT");

			// Initialize window elements
			_window = file.GetThemeElement("WINDOW",
				"WINDOW.CAPTION",
				"WINDOW.SMALLCAPTION",
				"WINDOW.MINCAPTION",
				"WINDOW.SMALLMINCAPTION",
				"WINDOW.MAXCAPTION",
				"WINDOW.SMALLMAXCAPTION",
				"WINDOW.FRAMELEFT",
				"WINDOW.FRAMERIGHT",
				"WINDOW.FRAMEBOTTOM",
				"WINDOW.SMALLFRAMELEFT",
				"WINDOW.SMALLFRAMERIGHT",
				"WINDOW.SMALLFRAMEBOTTOM",
				"WINDOW.SYSBUTTON",
				"WINDOW.MDISYSBUTTON",
				"WINDOW.MINBUTTON",
				"WINDOW.MDIMINBUTTON",
				"WINDOW.MAXBUTTON",
				"WINDOW.CLOSEBUTTON",
				"WINDOW.SMALLCLOSEBUTTON",
				"WINDOW.MDICLOSEBUTTON",
				"WINDOW.RESTOREBUTTON",
				"WINDOW.MDIRESTOREBUTTON",
				"WINDOW.HELPBUTTON",
				"WINDOW.MDIHELPBUTTON",
				"WINDOW.DIALOG",
				"SCROLLBAR.SIZEBOX");

			// Initialize scroll bar elements			
			VisualStylePart arrow = file.GetThemePart("SCROLLBAR.ARROWBTN");
			// The scroll bar sections are read part by part because one arrow button section
			// serves both directions.
			VisualStylePart scrollBar = file.GetThemePart("SCROLLBAR");
			
			// The two empty names reserve slots 0 and 1, which are then filled with the shared
			// arrow part. Slots 2 to 5 hold the thumb, gripper, lower track and upper track in
			// argument order.
			VisualStylePart[] horzParts = file.GetThemeParts(
				"", "",
				"SCROLLBAR.THUMBBTNHORZ",
				"SCROLLBAR.GRIPPERHORZ", 
				"SCROLLBAR.LOWERTRACKHORZ",
				"SCROLLBAR.UPPERTRACKHORZ");
			// Both arrow slots point to the one arrow part object read above.
			horzParts[0] = arrow;
			horzParts[1] = arrow;
			_horzScrollBar = new VisualStyleElement(scrollBar, horzParts);

			// The main SCROLLBAR section is read again for the vertical bar, while the arrow part
			// is reused from the horizontal setup.
			VisualStylePart vertScrollBar = file.GetThemePart("SCROLLBAR");
			VisualStylePart[] vertParts = file.GetThemeParts(
				"", "",
				"SCROLLBAR.THUMBBTNVERT",
				"SCROLLBAR.GRIPPERVERT", 
				"SCROLLBAR.LOWERTRACKVERT",
				"SCROLLBAR.UPPERTRACKVERT");
			// This is the same arrow part object the horizontal bar holds, so a change to it shows
			// in both bars.
			vertParts[0] = arrow;
			vertParts[1] = arrow;
			_vertScrollBar = new VisualStyleElement(vertScrollBar, vertParts);

			//
			// This part is a workaround for AppWorkspace in VB2005 style 
			//
			if(!file.Sections["SYSMETRICS"].Contains("APPWORKSPACE"))
			{ // not set correctly
				// When the SYSMETRICS section has no APPWORKSPACE key, the workspace color falls
				// back to the button shadow color.
				_metrics.AppWorkspace = _metrics.BtnShadow;
			}

			// Workaround for VB2005 CaptionHeight
			if(_metrics.CaptionHeightAdjust == 0)
			{
				// A zero adjustment is replaced by the full caption height. CaptionHeight 18 with
				// an adjust of 0 gives an adjust of 18, while any nonzero adjust is kept as read.
				_metrics.CaptionHeightAdjust = _metrics.CaptionHeight;
			}

			// Workaround for VB2005 WindowDialogHeight
			if(_metrics.SMCaptionHeightAdjust == 0)
			{
				// Applies the same rule to the small caption: SMCaptionHeight 15 with an adjust of
				// 0 gives an adjust of 15.
				_metrics.SMCaptionHeightAdjust = _metrics.SMCaptionHeight;
			}

			// Check Tab empty space. Manually set it to sizing tile.
			if(file.Sections.Contains("TAB.BODY"))
			{
				// Index 9 is TAB.BODY, the tenth sub-name passed when the tab element was loaded
				// above.
				VisualStylePart tabBody = _tab.Parts[9];
				
				// Only an unset sizing type is forced to Tile; a value the file sets is kept.
				if(!file.Sections["TAB.BODY"].Contains("SIZINGTYPE"))
					tabBody.SizingType = SizingType.Tile;
			
				// The body bitmap's transparency is copied onto the part. When no bitmap is
				// returned, the part keeps its current setting.
				GDIBitmap bitmap = VisualStyleRenderer.GetBitmap(tabBody);
				if (bitmap != null)
					tabBody.Transparent = bitmap.Transparent;
			}

			//
			// check if window caption button size is constant
			//
			RectangleX glyph = VisualStyleRenderer.GetGlyphRectangle(_window.Parts[17]);
			// Part 17 is WINDOW.CLOSEBUTTON. When its glyph rectangle is empty, the flag stays
			// false and the other two glyphs are never read.
			if (!glyph.IsEmpty)
			{
				RectangleX minGlyph = VisualStyleRenderer.GetGlyphRectangle(_window.Parts[14]);
				RectangleX maxGlyph = VisualStyleRenderer.GetGlyphRectangle(_window.Parts[16]);
				// True if the close glyph width differs from either the minimize width (part 14)
				// or the maximize width (part 16). For example, widths 13, 13 and 11 give true,
				// while 13, 13 and 13 give false.
				_isCustomCapButtons = ((glyph.Width != minGlyph.Width) || glyph.Width != maxGlyph.Width);
			}

			//
			// Border only parts must be painted manually.
			//
			_listBox.Element.BorderOnly = true;
			// The flag goes on the main part of each element, not on its sub-parts.
			_edit.Element.BorderOnly = true;
			_listView.Element.BorderOnly = true;
			_treeView.Element.BorderOnly = true;
			_dateTime.Element.BorderOnly = true;

			// The combo box main part gets empty content margins whatever the file set.
			_comboBox.Element.ContentMargins = Margins.Empty;
		}

		/// <summary>
		/// Fills the name table from the already loaded elements, so it must follow CreateSkin. Not
		/// every sub-part gets a key: the list view sub-parts, the tree item and branch, and the
		/// bottom tab parts are reachable only through the element properties.
		/// </summary>
		private void CreateSchemaCache()
		{
			// Hashing and comparison both ignore case, so "window.caption" and "WINDOW.CAPTION"
			// find the same entry.
			_schemaCache = new Hashtable(CaseInsensitiveHashCodeProvider.DefaultInvariant, StringComparer.OrdinalIgnoreCase);
			
			// Values mix types: these two keys hold the globals and metrics objects, while the
			// rest hold parts.
			_schemaCache["GLOBALS"] = _globals;
			_schemaCache["SYSMETRICS"] = _metrics;

			// Buttons
			_schemaCache["LABEL"] = _label.Element;					
			_schemaCache["BUTTON.PUSHBUTTON"] = _button.Element;
			_schemaCache["BUTTON.RADIOBUTTON"] = _radioButton.Element;
			_schemaCache["BUTTON.CHECKBOX"] = _checkBox.Element;
			_schemaCache["BUTTON.GROUPBOX"] = _groupBox.Element;
			
			// ComboBox parts
			_schemaCache["COMBOBOX"] = _comboBox.Element;
			// Combo parts 0 to 2 follow the three sub-names passed when the combo element was
			// loaded.
			_schemaCache["COMBOBOX.DROPDOWNBUTTON"] = _comboBox.Parts[0];
			_schemaCache["COMBOBOX(HOT)"] = _comboBox.Parts[1];
			_schemaCache["COMBOBOX(DISABLED)"] = _comboBox.Parts[2];
			
			// TextBox
			_schemaCache["EDIT"] = _edit.Element;
			
			// ListBox
			_schemaCache["LISTBOX"] = _listBox.Element;
			
			// ScrollBar
			_schemaCache["SCROLLBAR"] = _vertScrollBar.Element;
			// The bare SCROLLBAR key, set just above, names the vertical bar's main part. The
			// indexer overwrites a repeated key rather than throwing, and ARROWBTN is set again
			// below from the vertical slot, which holds the same shared arrow object.
			_schemaCache["SCROLLBAR.ARROWBTN"] = _horzScrollBar.Parts[0];
			// Slot 1 is skipped because it holds the second reference to the arrow part.
			_schemaCache["SCROLLBAR.THUMBBTNHORZ"] = _horzScrollBar.Parts[2];
			_schemaCache["SCROLLBAR.GRIPPERHORZ"] = _horzScrollBar.Parts[3];
			_schemaCache["SCROLLBAR.LOWERTRACKHORZ"] = _horzScrollBar.Parts[4];
			_schemaCache["SCROLLBAR.UPPERTRACKHORZ"] = _horzScrollBar.Parts[5];

			_schemaCache["SCROLLBAR.ARROWBTN"] = _vertScrollBar.Parts[0];
			_schemaCache["SCROLLBAR.THUMBBTNVERT"] = _vertScrollBar.Parts[2];
			_schemaCache["SCROLLBAR.GRIPPERVERT"] = _vertScrollBar.Parts[3];
			_schemaCache["SCROLLBAR.LOWERTRACKVERT"] = _vertScrollBar.Parts[4];
			_schemaCache["SCROLLBAR.UPPERTRACKVERT"] = _vertScrollBar.Parts[5];

			// Spin
			_schemaCache["SPIN"] = _spin.Element;
			_schemaCache["SPIN.UP"] = _spin.Parts[0];
			_schemaCache["SPIN.DOWN"] = _spin.Parts[1];
			_schemaCache["SPIN.UPHORZ"] = _spin.Parts[2];
			_schemaCache["SPIN.DOWNHORZ"] = _spin.Parts[3];
			
			// ToolBar			
			_schemaCache["TOOLBAR"] = _toolBar.Element;
			_schemaCache["TOOLBAR.BUTTON"] = _toolBar.Parts[0];
			_schemaCache["TOOLBAR.DROPDOWNBUTTON"] = _toolBar.Parts[1];
			_schemaCache["TOOLBAR.SPLITBUTTON"] = _toolBar.Parts[2];
			_schemaCache["TOOLBAR.SPLITBUTTONDROPDOWN"] = _toolBar.Parts[3];          
			_schemaCache["TOOLBAR.SEPARATOR"] = _toolBar.Parts[4];
			_schemaCache["TOOLBAR.SEPARATORVERT"] = _toolBar.Parts[5];
			_schemaCache["TOOLBAR.GRIPPER"] = _toolBar.Parts[6];
			_schemaCache["TOOLBAR.GRIPPERVERT"] = _toolBar.Parts[7];

			// StatusBar
			_schemaCache["STATUS"] = _status.Element;
			_schemaCache["STATUS.PANE"] = _status.Parts[0];
			_schemaCache["STATUS.GRIPPERPANE"] = _status.Parts[1];
			_schemaCache["STATUS.GRIPPER"] = _status.Parts[2];
		
			// ListView
			_schemaCache["LISTVIEW"] = _listView.Element;
			
			// TreeView
			_schemaCache["TREEVIEW"] = _treeView.Element;
			// Only the glyph is keyed; index 1 skips TREEITEM at index 0.
			_schemaCache["TREEVIEW.GLYPH"] = _treeView.Parts[1];
			
			// Header
			_schemaCache["HEADER"] = _header.Element;
			_schemaCache["HEADER.HEADERITEM"] = _header.Parts[0];
			_schemaCache["HEADER.HEADERITEMLEFT"] = _header.Parts[1];
			_schemaCache["HEADER.HEADERITEMRIGHT"] = _header.Parts[2];
			_schemaCache["HEADER.HEADERSORTARROW"] = _header.Parts[3];

			// Progress
			_schemaCache["PROGRESS"] = _progress.Element;
			_schemaCache["PROGRESS.BAR"] = _progress.Parts[0];
			_schemaCache["PROGRESS.BARVERT"] = _progress.Parts[1];
			_schemaCache["PROGRESS.CHUNK"] = _progress.Parts[2];
			_schemaCache["PROGRESS.CHUNKVERT"] = _progress.Parts[3];

			// Tab
			_schemaCache["TAB"] = _tab.Element;
			// Only parts 0 to 9 are keyed, so the bottom tab parts at indexes 10 to 15 have no
			// entry.
			_schemaCache["TAB.TABITEM"] = _tab.Parts[0];
			_schemaCache["TAB.TABITEMLEFTEDGE"] = _tab.Parts[1];
			_schemaCache["TAB.TABITEMRIGHTEDGE"] = _tab.Parts[2];
			_schemaCache["TAB.TABITEMBOTHEDGE"] = _tab.Parts[3];
			_schemaCache["TAB.TOPTABITEM"] = _tab.Parts[4];
			_schemaCache["TAB.TOPTABITEMLEFTEDGE"] = _tab.Parts[5];
			_schemaCache["TAB.TOPTABITEMRIGHTEDGE"] = _tab.Parts[6];
			_schemaCache["TAB.TOPTABITEMBOTHEDGE"] = _tab.Parts[7];
			_schemaCache["TAB.PANE"] = _tab.Parts[8];
			_schemaCache["TAB.BODY"] = _tab.Parts[9]; 

			// TrackBar
			_schemaCache["TRACKBAR"] = _trackBar.Element;
			_schemaCache["TRACKBAR.TRACK"] = _trackBar.Parts[0];
			_schemaCache["TRACKBAR.TRACKVERT"] = _trackBar.Parts[1];
			_schemaCache["TRACKBAR.THUMB"] = _trackBar.Parts[2];
			_schemaCache["TRACKBAR.THUMBBOTTOM"] = _trackBar.Parts[3];
			_schemaCache["TRACKBAR.THUMBTOP"] = _trackBar.Parts[4];
			_schemaCache["TRACKBAR.THUMBVERT"] = _trackBar.Parts[5];
			_schemaCache["TRACKBAR.THUMBLEFT"] = _trackBar.Parts[6];
			_schemaCache["TRACKBAR.THUMBRIGHT"] = _trackBar.Parts[7];
			_schemaCache["TRACKBAR.TICS"] = _trackBar.Parts[8];
			_schemaCache["TRACKBAR.TICSVERT"] = _trackBar.Parts[9];

			// DateTimePicker
			_schemaCache["DATETIMEPICKER"] = _dateTime.Element;
			_schemaCache["DATETIMEPICKER.DROPDOWNBUTTON"] = _dateTime.Parts[0];
			
			// Window
			_schemaCache["WINDOW"] = _window.Element;
			_schemaCache["WINDOW.CAPTION"] = _window.Parts[0];
			_schemaCache["WINDOW.SMALLCAPTION"] = _window.Parts[1];
			_schemaCache["WINDOW.MINCAPTION"] = _window.Parts[2];
			_schemaCache["WINDOW.SMALLMINCAPTION"] = _window.Parts[3];
			_schemaCache["WINDOW.MAXCAPTION"] = _window.Parts[4];
			_schemaCache["WINDOW.SMALLMAXCAPTION"] = _window.Parts[5];
			_schemaCache["WINDOW.FRAMELEFT"] = _window.Parts[6];
			_schemaCache["WINDOW.FRAMERIGHT"] = _window.Parts[7];
			_schemaCache["WINDOW.FRAMEBOTTOM"] = _window.Parts[8];
			_schemaCache["WINDOW.SMALLFRAMELEFT"] = _window.Parts[9];
			_schemaCache["WINDOW.SMALLFRAMERIGHT"] = _window.Parts[10];
			_schemaCache["WINDOW.SMALLFRAMEBOTTOM"] = _window.Parts[11];
			// Button parts start at index 12, after the six caption parts and the six frame edges.
			_schemaCache["WINDOW.SYSBUTTON"] = _window.Parts[12];
			_schemaCache["WINDOW.MDISYSBUTTON"] = _window.Parts[13];
			_schemaCache["WINDOW.MINBUTTON"] = _window.Parts[14];
			_schemaCache["WINDOW.MDIMINBUTTON"] = _window.Parts[15];
			_schemaCache["WINDOW.MAXBUTTON"] = _window.Parts[16];
			_schemaCache["WINDOW.CLOSEBUTTON"] = _window.Parts[17];
			_schemaCache["WINDOW.SMALLCLOSEBUTTON"] = _window.Parts[18];
			_schemaCache["WINDOW.MDICLOSEBUTTON"] = _window.Parts[19];
			_schemaCache["WINDOW.RESTOREBUTTON"] = _window.Parts[20];
			_schemaCache["WINDOW.MDIRESTOREBUTTON"] = _window.Parts[21];
			_schemaCache["WINDOW.HELPBUTTON"] = _window.Parts[22];
			_schemaCache["WINDOW.MDIHELPBUTTON"] = _window.Parts[23];
			_schemaCache["WINDOW.DIALOG"] = _window.Parts[24];
			// SCROLLBAR.SIZEBOX was loaded as the last window sub-part, index 25, so its key
			// points into the window element.
			_schemaCache["SCROLLBAR.SIZEBOX"] = _window.Parts[25];
		}

		#region Member Access

		/// <summary>
		/// Builds a new 31-entry array on each call, taking each metric color's Value in a fixed
		/// slot order from ScrollBar at 0 to MenuBar at 30. Callers depend on these slot positions.
		/// </summary>
		public int[] GetSystemColors()
		{
            int[] colors = new int[(int)SystemColorIndex.Maximum];
			colors[0] = this._metrics.ScrollBar.Value;
            colors[1] = this._metrics.Background.Value;
            colors[2] = this._metrics.ActiveCaption.Value;
            colors[3] = this._metrics.InActiveCaption.Value;
            colors[4] = this._metrics.Menu.Value;
            colors[5] = this._metrics.Window.Value;
            colors[6] = this._metrics.WindowFrame.Value;
            colors[7] = this._metrics.MenuText.Value;
            colors[8] = this._metrics.WindowText.Value;
            colors[9] = this._metrics.CaptionText.Value;
            colors[10] = this._metrics.ActiveBorder.Value;
            colors[11] = this._metrics.InActiveBorder.Value;
            // Slot 12 reflects the fallback to the button shadow color applied during loading when
            // the file sets no workspace color.
            colors[12] = this._metrics.AppWorkspace.Value;
            colors[13] = this._metrics.HighLight.Value;
            colors[14] = this._metrics.HighLightText.Value;
            colors[15] = this._metrics.ButtonFace.Value;
            colors[16] = this._metrics.BtnShadow.Value;
            colors[17] = this._metrics.GrayText.Value;
            colors[18] = this._metrics.BtnText.Value;
            colors[19] = this._metrics.InActiveCaptionText.Value;
            colors[20] = this._metrics.ButtonHighLight.Value;
            colors[21] = this._metrics.DarkShadow3D.Value;
            colors[22] = this._metrics.Light3D.Value;
            colors[23] = this._metrics.InfoText.Value;
            colors[24] = this._metrics.InfoBk.Value;
            colors[25] = this._metrics.ButtonAlternateFace.Value;
            colors[26] = this._metrics.HotTracking.Value;
            colors[27] = this._metrics.GradientActiveCaption.Value;
            colors[28] = this._metrics.GradientInActiveCaption.Value;
            colors[29] = this._metrics.MenuHiLight.Value;
            colors[30] = this._metrics.MenuBar.Value;
			return colors;
		}

		#region Public Properties
		
		/// <summary>
		/// The file name from the file's information, captured at load time.
		/// </summary>
		public string Name
		{
			get{ return _name; }
		}
		
		/// <summary>
		/// The version string read from the file at load time.
		/// </summary>
		public string Version
		{
			get{ return _version; }
		}

		/// <summary>
		/// Set once during loading by comparing the close, minimize and maximize glyph widths.
		/// </summary>
		public bool IsCustomCaptionButtons
		{
			get{ return _isCustomCapButtons;}
		}

		public VisualStyleElement Button
		{
			get{ return _button; }
		}
		
		public VisualStyleElement Label
		{	
			get{ return _label; }
		}
		
		public VisualStyleElement CheckBox
		{
			get{ return _checkBox; }
		}
		
		public VisualStyleElement RadioButton
		{
			get{ return _radioButton; }
		}
		
		public VisualStyleElement GroupBox
		{
			get{ return _groupBox; }
		}
		
		public VisualStyleElement ComboBox
		{
			get{ return _comboBox; }
		}
		
		public VisualStyleElement Edit
		{
			get{ return _edit; }
		}
		
		public VisualStyleElement ListBox
		{
			get{ return _listBox; }
		}
		
		/// <summary>
		/// Shares its arrow part object with VScrollBar.
		/// </summary>
		public VisualStyleElement HScrollBar
		{
			get{ return _horzScrollBar; }
		}
		
		/// <summary>
		/// Its main part is also what the SCROLLBAR key in Elements returns.
		/// </summary>
		public VisualStyleElement VScrollBar
		{
			get{ return _vertScrollBar; }
		}
		
		public VisualStyleElement Spin
		{
			get{ return _spin; }
		}
		
		public VisualStyleElement ToolBar
		{
			get{ return _toolBar; }
		}
		
		public VisualStyleElement StatusBar
		{
			get{ return _status; }
		}
		
		public VisualStyleElement ListView
		{
			get{ return _listView; }
		}
		
		public VisualStyleElement TreeView
		{
			get{ return _treeView; }
		}
		
		public VisualStyleElement Header
		{
			get{ return _header; }
		}
		
		public VisualStyleElement ProgressBar
		{
			get{ return _progress; }
		}

		public VisualStyleElement TrackBar
		{
			get{ return _trackBar; }
		}
		
		public VisualStyleElement Tab
		{
			get{ return _tab; }
		}
		
		public VisualStyleElement DateTimePicker
		{
			get{ return _dateTime; }
		}

		public VisualStyleElement Window
		{
			get{ return _window; }
		}

		public VisualStyleGlobals Globals
		{
			get{ return _globals; }
		}
	
		public VisualStyleMetrics Metrics
		{
			get{ return _metrics; }
		}
	
		/// <summary>
		/// Returns the name table. It is null when the skin was built from a path or a stream, and
		/// again after Dispose.
		/// </summary>
		public Hashtable Elements
		{
			get{ return _schemaCache; }
		}

		/// <summary>
		/// Returns the clone taken at load, independent of the file it came from.
		/// </summary>
		public VisualStyleInfo Information
		{
			get{ return _information; }
		}

		#endregion Public Properties

		#endregion

	}
}
