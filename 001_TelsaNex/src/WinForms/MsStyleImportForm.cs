/*
 * Lets the user browse to a .msstyles file, lists the distinct normal-size, non-compact color
 * schemes it contains, previews the chosen one, and on OK saves it, or every such scheme, as .vssf
 * files in SkinsFolder. Browsing fills _styleInfo, which feeds the combo box. Selecting an item
 * looks the scheme up, converts it to a VisualStyleFile, wraps it in a VisualStyleSkin and renders
 * a thumbnail from an off-screen form. The form owns the current file and skin, and disposes them
 * on each new selection and in Dispose. Callers read SelectedFile afterwards; it is null after
 * Cancel or a failed save.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

#endregion

namespace TelsaNex.WinForms
{

  internal partial class MsStyleImportForm : Form
  {

    /// <summary>
    /// Shadow styles passed to CreateThumbnail: none for the empty default preview, bold for a skin
    /// preview.
    /// </summary>
    private const int SHADOW_STYLE_NONE = 0;
    private const int SHADOW_STYLE_BOLD = 3;
    /// <summary>
    /// ShowWindow command that shows a window without activating it, so the off-screen thumbnail
    /// form does not take focus from this dialog.
    /// </summary>
    private const int SW_SHOWNA = 8;

    /// <summary>
    /// Every entry read from the last opened file, including the sizes and compact variants that
    /// the combo box hides.
    /// </summary>
    private VisualStyleInfo[] _styleInfo;
    /// <summary>
    /// Owned by the form: replaced and disposed on each scheme change and in Dispose, and null
    /// until a scheme has been displayed.
    /// </summary>
    private VisualStyleFile   _selectedStyle;
    private VisualStyleSkin	  _selectedSkin;
    /// <summary>
    /// Is -1 while no scheme is listed; otherwise it is the combo box index of the current scheme.
    /// </summary>
    private int				  _selectedIndex;

    private string _selectedFile;
    private string _lastStyleDir;
    private string _skinDir;
    private string _title;

    public MsStyleImportForm()
    {
      InitializeComponent();
      _selectedIndex = -1;
      InitializeForm();
    }

    /// <summary>
    /// Disposes the designer components first, then the style file and skin this form created, and
    /// nulls both fields so a repeated call skips them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
      if (disposing)
      {
        if (_selectedStyle != null)
        {
          _selectedStyle.Dispose();
        }
        if (_selectedSkin != null)
        {
          _selectedSkin.Dispose();
        }
        _selectedStyle = null;
        _selectedSkin = null;
      }
    }

    #region Code

    private void cboColorScheme_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Index changes that happen before the window handle exists are ignored.
      if (IsHandleCreated)
      {
        _selectedIndex = cboColorScheme.SelectedIndex;
        // Import all becomes available once a scheme has been selected.
        chkImportAllColorSchemes.Enabled = true;
        string colorScheme = cboColorScheme.Items[_selectedIndex].ToString();
        try
        {
          DisplayVisualStyle(colorScheme);
        }
        catch
        {
          MessageBox.Show(this, string.Format("Unable to display visual style {0}", colorScheme), 
						   "Import visual style");
        }
      }
    }

    private void btnImportMSSTYLE_Click(object sender, EventArgs args)
    {
      using (OpenFileDialog open = new OpenFileDialog())
      {
        open.Title = "Open visual style";
        open.ShowHelp = true;
        open.Filter = "Visual Style files (*.msstyles)|*.msstyles";
        // RestoreDirectory puts the process working directory back after the dialog closes, while
        // _lastStyleDir reopens the browser where the last file was picked.
        open.RestoreDirectory = true;
        if (_lastStyleDir != null)
        {
          open.InitialDirectory = _lastStyleDir;
        }
        if (open.ShowDialog(this) == DialogResult.OK)
        {
          _lastStyleDir = System.IO.Path.GetDirectoryName(open.FileName);
          try
          {
            _styleInfo = MSStylesFile.GetThemeInfo(open.FileName);
            // An empty result is turned into an exception so it reaches the same message box as a
            // parse failure.
            if (_styleInfo.Length == 0)
            {
              throw new Exception("File is not a valid visual style");
            }
            DisplayColorSchemes();
            // Selecting the first sorted item raises SelectedIndexChanged, which draws the
            // preview. If no scheme passed the filter, the combo box is empty, this assignment
            // throws, and the catch below reports it.
            cboColorScheme.SelectedIndex = 0;
          }
          catch (Exception ex)
          {
            MessageBox.Show(this, string.Format("Invalid visual style ({0})", ex.Message),
							"Import visual style");
          }
        }
      }
    }

    private void btnOK_Click(object sender, EventArgs args)
    {
      try
      {
        if (_selectedStyle != null)
        {
          // The path is SkinsFolder, a backslash, the style's information text and .vssf; for
          // example, a folder C:\Skins and the information text Blue give C:\Skins\Blue.vssf.
          _selectedFile = _skinDir + "\\" + _selectedStyle.Information.ToString() + ".vssf";
          // Check for Import all color schemes
          if (chkImportAllColorSchemes.Checked)
          {
            // With import all checked, every normal-size scheme is saved under its own name, and
            // SelectedFile names the previewed scheme's file, or is null if saving it failed.
            Cursor = Cursors.WaitCursor;
            ImportColorSchemes();
            Cursor = Cursors.Default;
          }
          else
          {
            _selectedStyle.RenameImages(ImageRenameMode.RenameImages);
            _selectedStyle.Save(_selectedFile);
          }
        }
      }
      catch (Exception ex)
      {
        // If something goes wrong, we assume the selection is invalid
        _selectedFile = null;
        // btnOK carries DialogResult.OK, so a modal dialog still closes after this message;
        // callers tell success from a non-null SelectedFile.
        MessageBox.Show(this, string.Format("Unable to import file ({0})", ex.Message), "Import", 
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      _selectedFile = null;
      this.Close();
    }

    /// <summary>
    /// Creates a temporary form far off screen and shows it without activation so it has a real
    /// window to render from, captures the image, and disposes the form when the using block ends.
    /// </summary>
    private Image CreateDefaultThumbNail(Color backColor)
    {
      using (LargeThumbNailForm form = new LargeThumbNailForm())
      {
        form.ShowInTaskbar = false;
        form.Location = new Point(-1024, -1024);
        NativeMethods.ShowWindow(form.Handle, SW_SHOWNA);
        return form.CreateThumbnail(backColor, SHADOW_STYLE_NONE);
      }
    }

    /// <summary>
    /// Works like CreateDefaultThumbNail, but the skin is assigned before the form is shown, so the
    /// capture uses its colors with a bold shadow.
    /// </summary>
    private Image CreateLargeThumbNail(VisualStyleSkin skin, Color backColor)
    {
      using (LargeThumbNailForm form = new LargeThumbNailForm())
      {
        form.ShowInTaskbar = false;
        form.Location = new Point(-1024, -1024);
        form.Skin = skin;
        NativeMethods.ShowWindow(form.Handle, SW_SHOWNA);
        return form.CreateThumbnail(backColor, SHADOW_STYLE_BOLD);
      }
    }

    private void DisplayVisualStyle(string colorScheme)
    {
      // Only the normal font size variant is previewed; the lookup yields null if the file has
      // none for this scheme.
      VisualStyleInfo vsi = GetSelectedStyle(colorScheme, FontSize.NormalSize);
      if (_selectedStyle != null)
      {
        _selectedStyle.Dispose();
      }
      if (_selectedSkin != null)
      {
        _selectedSkin.Dispose();
      }
      _selectedStyle = null;
      _selectedSkin = null;
      _selectedStyle = MSStylesFile.ToFile(vsi);
      // The skin is built from the new file, so it is created after ToFile and disposed along with
      // it.
      _selectedSkin = new VisualStyleSkin(_selectedStyle);
      imageBoxThumbNail.Text = vsi.ToString();
      imageBoxThumbNail.Image = CreateLargeThumbNail(_selectedSkin, Color.White);
    }

    private void DisplayColorSchemes()
    {
      cboColorScheme.Items.Clear();
      for (int i = 0; i < _styleInfo.Length; i++)
      {
        // Only normal-size, non-compact entries are listed, and FindStringExact drops repeated
        // names, so each scheme appears once even when the file holds several variants of it.
        if (_styleInfo[i].IsNormalSize && !_styleInfo[i].IsCompactStyle)
        {
          if (cboColorScheme.FindStringExact(_styleInfo[i].ColorScheme) == -1)
          {
            cboColorScheme.Items.Add(_styleInfo[i].ColorScheme);
          }
        }
      }
      if (cboColorScheme.Items.Count > 0)
      {
        cboColorScheme.Enabled = true;
        lblChooseColorScheme.Enabled = true;
        _selectedIndex = 0;
      }
      else
      {
        cboColorScheme.Enabled = false;
        lblChooseColorScheme.Enabled = false;
        _selectedIndex = -1;
      }
    }

    private void ImportColorSchemes()
    {
      for (int i = 0; i < _styleInfo.Length; i++)
      {
        // Uses the same filter as DisplayColorSchemes, tested here through Size rather than
        // IsNormalSize.
        if ((_styleInfo[i].Size == FontSize.NormalSize) && (!_styleInfo[i].IsCompactStyle))
        {
          // A failure on one scheme is reported, and the loop goes on to save the remaining ones.
          string fileName = _skinDir + @"\" + this._styleInfo[i].ToString() + ".vssf";
          try
          {
            using (VisualStyleFile vsf = MSStylesFile.ToFile(this._styleInfo[i]))
            {
              vsf.RenameImages(ImageRenameMode.RenameImages);
              vsf.Save(fileName);
            }
          }
          catch (Exception ex)
          {
            if (string.Equals(fileName, _selectedFile, StringComparison.OrdinalIgnoreCase))
            {
              _selectedFile = null;
            }
            MessageBox.Show(this, string.Format("Unable to import file {0} ({1})", _styleInfo[i].DisplayName,
						  ex.Message), "Import", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          }
        }
      }
    }

    /// <summary>
    /// A linear search that returns the first entry matching both the scheme name and the font
    /// size, or null when none does.
    /// </summary>
    private VisualStyleInfo GetSelectedStyle(string colorScheme, FontSize fontSize)
    {
      for (int i = 0; i < _styleInfo.Length; i++)
      {
        if ((_styleInfo[i].ColorScheme == colorScheme) && _styleInfo[i].Size == fontSize)
        {
          return _styleInfo[i];
        }
      }
      return null;
    }

    private void InitializeForm()
    {
      // Vista and later use the message box font at 8.35 points; older systems get Tahoma at 8.25.
      if (Platform.IsWinVistaPlus)
      {
        Font = new Font(SystemFonts.MessageBoxFont.Name, 8.35F);
      }
      else
      {
        Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      }
      if (_title != null && _title != "")
      {
        Text = _title;
      }
      // Until a file is opened, the preview shows an empty thumbnail drawn on the image box's own
      // background.
      imageBoxThumbNail.Image = CreateDefaultThumbNail(imageBoxThumbNail.BackColor);
    }

    #endregion Code

    #region Properties

    public string Title
    {
      get { return this._title; }
      set
      {
        this._title = value;
        if (_title != null && _title != "")
        {
          Text = _title;
        }
      }
    }

    public string SkinsFolder
    {
      get { return this._skinDir; }
      set { this._skinDir = value; }
    }

    public string SelectedFile
    {
      get { return _selectedFile; }
    }

    #endregion
  }
}
