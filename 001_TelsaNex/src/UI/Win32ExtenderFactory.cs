/*
 * Picks an extender object for a native window from its class name and style bits. The static
 * constructor builds a case-insensitive map from class name to Win32Class once.
 * CreateControlExtender looks the name up and switches on the class, and for some classes also on
 * style bits, on whether the window is a child, or on Platform.IsWin80. It returns null for
 * unknown names, for mapped classes with no case (MDIClient, StatusBar, ProgressBar) and for style
 * or platform combinations it does not handle. CreateDialogExtender skips the lookup and always
 * builds a Dialog32Extender with the given styles.
 */
using System;
using TelsaNex.UI.Interop;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelsaNex.UI
{
  internal sealed class Win32ExtenderFactory
  {
    #region Private Fields

    /// <summary>
    /// Filled once by the static constructor and then only read by CreateControlExtender.
    /// </summary>
    private static Dictionary<string, Win32Class> _registeredClasses;
    private static object _synchObject = new object();

    #endregion

    #region Class Names

    private static readonly string CLASS_BUTTON      = "Button";
    private static readonly string CLASS_COMBOBOX    = "ComboBox";
    private static readonly string CLASS_COMBOBOXEX  = "ComboBoxEx32";
    private static readonly string CLASS_COMBOLBOX   = "ComboLBox";
    private static readonly string CLASS_EDIT        = "Edit";
    private static readonly string CLASS_LISTBOX     = "ListBox";
    private static readonly string CLASS_MDICLIENT   = "MDIClient";
    private static readonly string CLASS_SCROLLBAR   = "ScrollBar";
    private static readonly string CLASS_STATIC      = "Static";
    private static readonly string CLASS_HEADER      = "SysHeader32";
    private static readonly string CLASS_LISTVIEW    = "SysListView32";
    private static readonly string CLASS_TREEVIEW    = "SysTreeView32";
    private static readonly string CLASS_TABCONTROL  = "SysTabControl32";
    private static readonly string CLASS_TOOLBAR     = "ToolbarWindow32";
    private static readonly string CLASS_REBAR       = "ReBarWindow32";
    private static readonly string CLASS_STATUSBAR   = "msctls_statusbar32";
    private static readonly string CLASS_TRACKBAR    = "msctls_trackbar32";
    private static readonly string CLASS_UPDOWN      = "msctls_updown32";
    private static readonly string CLASS_PROGRESS    = "msctls_progress32";
    private static readonly string CLASS_MONTHCAL    = "SysMonthCal32";
    private static readonly string CLASS_TRAVELBAND  = "TravelBand";
    private static readonly string CLASS_ADDRESSBAND = "Address Band Root";
    private static readonly string CLASS_SEARCHBAND  = "UniversalSearchBand";
    private static readonly string CLASS_UPBAND      = "UpBand";
    private static readonly string CLASS_SYSLINK     = "SysLink";
    private static readonly string CLASS_WIATEXTCONTROL  = "WiaTextControl";
    private static readonly string CLASS_VIEWCONTROL  = "ViewControlClass";
    /// <summary>
    /// Dialog and menu windows use Windows' predefined atom class names rather than readable names.
    /// </summary>
    private static readonly string CLASS_DIALOG      = "#32770";
    private static readonly string CLASS_MENU        = "#32768";

    #endregion

    static Win32ExtenderFactory()
    {
      _registeredClasses = CreateRegisteredClasses();
    }

    /// <summary>
    /// Creates the dialog extender. 
    /// </summary>
    public static IExtenderControl CreateDialogExtender(IntPtr handle, WindowStyles styles)
    {
      // Unlike the #32770 path in CreateControlExtender, this passes the styles to the dialog
      // extender and does not check whether the window is a child.
      return new Dialog32Extender(handle, styles);
    }

    public static Win32ExtenderControl CreateControlExtender(IntPtr handle, string className, WindowStyles styles)
    {
      Win32ExtenderControl extender = null;
      Win32Class controlClass;
      // An unregistered class name leaves extender null, so callers must handle a null result.
      if (_registeredClasses.TryGetValue(className, out controlClass))
      {
        switch (controlClass)
        {
          case Win32Class.Button:

            // The low four bits of the style hold the button type, so BS_PUSHBUTTON and
            // BS_DEFPUSHBUTTON both pick the push-button extender; any type value not listed
            // leaves the result null.
            switch (styles.WinStyle & 0x0F)
            {
              case ButtonControlStyles.BS_PUSHBUTTON:
              case ButtonControlStyles.BS_DEFPUSHBUTTON:
                extender = new Button32Extender(handle);
                break;
              case ButtonControlStyles.BS_CHECKBOX:
              case ButtonControlStyles.BS_AUTOCHECKBOX:
              case ButtonControlStyles.BS_3STATE:
              case ButtonControlStyles.BS_AUTO3STATE:
                extender = new CheckBox32Extender(handle);
                break;
              case ButtonControlStyles.BS_RADIOBUTTON:
              case ButtonControlStyles.BS_AUTORADIOBUTTON:
                extender = new RadioButton32Extender(handle);
                break;
              case ButtonControlStyles.BS_GROUPBOX:
                 extender = new GroupBox32Extender(handle);
                 break;
              case ButtonControlStyles.BS_OWNERDRAW:
                 extender = new OwnerButton32Extender(handle);
                 break;
            }
            break;
          case Win32Class.GenericControl:
            extender = new GenericControl32Extender(handle);
            break;
          case Win32Class.ScrollBar:
            // Only scroll bars with the size-box or size-grip style get an extender; ordinary
            // scroll bars return null.
            if ((styles.WinStyle & (ScrollBarControlStyles.SBS_SIZEBOX | ScrollBarControlStyles.SBS_SIZEGRIP)) != 0)
            {
              extender = new SizeBox32Renderer(handle);
            }
            break;
          case Win32Class.Edit:
            extender = new Edit32Extender(handle);
            break;
          case Win32Class.ListView:
            extender = new ListView32Extender(handle);
            break;
          case Win32Class.ListBox:
            extender = new ListBox32Extender(handle);
            break;
          case Win32Class.ComboBox:
            extender = new ComboBox32Extender(handle);
            break;
          case Win32Class.ComboBoxEx:
            extender = new ComboBoxEx32Extender(handle);
            break;
          case Win32Class.ComboLBox:
            extender = new ComboLBox32Extender(handle);
            break;
          case Win32Class.Static:
            extender = new Static32Extender(handle);
            break;
          case Win32Class.Dialog:
            // A child #32770 window, such as a page hosted inside another dialog, is treated as a
            // tab page; a top-level one as a dialog.
            if (styles.Child)
            {
              extender = new TabPage32Extender(handle);
            }
            else
            {
              extender = new Dialog32Extender(handle);
            }
            break;
          case Win32Class.TabControl:
            extender = new TabControl32Extender(handle);
            break;
          case Win32Class.ToolBar:
            extender = new ToolBar32Extender(handle);
            break;
          case Win32Class.TrackBar:
            extender = new TrackBar32Extender(handle);
            break;
          case Win32Class.Rebar:
            extender = new Rebar32Extender(handle);
            break;
          case Win32Class.UpDown:
            extender = new UpDown32Extender(handle);
            break;
          case Win32Class.TreeView:
            extender = new TreeView32Extender(handle);
            break;
          case Win32Class.Header:
            extender = new Header32Extender(handle);
            break;
          case Win32Class.Menu:
            extender = new Menu32Extender(handle);
            break;
          case Win32Class.MonthCal:
            extender = new MonthCalendar32Extender(handle);
            break;
          case Win32Class.TravelBand:
            extender = new TravelBand32Extender(handle);
            break;
          case Win32Class.AddressBand:
            // The address, search and up bands are extended only when Platform.IsWin80 is true and
            // return null otherwise; TravelBand is extended on every platform.
            if (Platform.IsWin80)
            {
              extender = new TravelBand32Extender(handle);
            }
            break;
          case Win32Class.SearchBand:
            if (Platform.IsWin80)
            {
              extender = new TravelBand32Extender(handle);
            }
            break;
          case Win32Class.UpBand:
            if (Platform.IsWin80)
            {
              extender = new UpBand32Extender(handle);
            }
            break;
          case Win32Class.ViewControl:
            extender = new ViewControl32Extender(handle);
            break;
        }
      }

      return extender;
    }

    private static Dictionary<string, Win32Class> CreateRegisteredClasses()
    {
      // Ordinal ignore-case comparison lets "button" and "BUTTON" match the same entry.
      Dictionary<string, Win32Class> classes = 
        new Dictionary<string, Win32Class>(StringComparer.OrdinalIgnoreCase);

      classes[CLASS_BUTTON] = Win32Class.Button;
      classes[CLASS_COMBOBOX] = Win32Class.ComboBox;
      classes[CLASS_COMBOBOXEX] = Win32Class.ComboBoxEx;
      classes[CLASS_EDIT] = Win32Class.Edit;
      classes[CLASS_LISTBOX] = Win32Class.ListBox;
      classes[CLASS_COMBOLBOX] = Win32Class.ComboLBox;
      classes[CLASS_MDICLIENT] = Win32Class.MDIClient;
      classes[CLASS_SCROLLBAR] = Win32Class.ScrollBar;
      classes[CLASS_STATIC] = Win32Class.Static;
      classes[CLASS_HEADER] = Win32Class.Header;
      classes[CLASS_LISTVIEW] = Win32Class.ListView;
      classes[CLASS_TREEVIEW] = Win32Class.TreeView;
      classes[CLASS_TABCONTROL] = Win32Class.TabControl;
      classes[CLASS_TOOLBAR] = Win32Class.ToolBar;
      classes[CLASS_REBAR] = Win32Class.Rebar;
      classes[CLASS_STATUSBAR] = Win32Class.StatusBar;
      classes[CLASS_TRACKBAR] = Win32Class.TrackBar;
      classes[CLASS_UPDOWN] = Win32Class.UpDown;
      classes[CLASS_PROGRESS] = Win32Class.ProgressBar;
      classes[CLASS_MONTHCAL] = Win32Class.MonthCal;
      classes[CLASS_TRAVELBAND] = Win32Class.TravelBand;
      classes[CLASS_ADDRESSBAND] = Win32Class.AddressBand;
      classes[CLASS_SEARCHBAND] = Win32Class.SearchBand;
      classes[CLASS_UPBAND] = Win32Class.UpBand;
      // SysLink and WiaTextControl share the generic extender.
      classes[CLASS_SYSLINK] = Win32Class.GenericControl;
      classes[CLASS_WIATEXTCONTROL] = Win32Class.GenericControl;
      classes[CLASS_VIEWCONTROL] = Win32Class.ViewControl;
      classes[CLASS_DIALOG] = Win32Class.Dialog;
      classes[CLASS_MENU] = Win32Class.Menu;

      return classes;
    }

    /// <summary>
    /// Returns the shared dictionary itself, so any change made through it affects later
    /// CreateControlExtender lookups.
    /// </summary>
    public static Dictionary<string, Win32Class> RegisteredClasses
    {
      get 
      {
        return _registeredClasses;
      }
    }
  }
}
