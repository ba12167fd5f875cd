/*
 * The preview window of the import dialog: a borderless sample dialog (caption bar, group box with
 * a check box and a text box, a button) in the colours of Skin, or the system colours while Skin is
 * null. CreateThumbnail captures it on a background colour with a drop shadow whose depth follows
 * the VisualStyler ShadowStyle values (0 None ... 3 Bold). The caller shows the form off screen
 * first, so it has a window to capture.
 */
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.VisualStyles;

namespace TelsaNex.WinForms
{
  internal class LargeThumbNailForm : Form
  {
    private const int PADDING = 12;

    private readonly Label _caption = new Label();
    private readonly GroupBox _groupBox = new GroupBox();
    private readonly CheckBox _checkBox = new CheckBox();
    private readonly TextBox _textBox = new TextBox();
    private readonly Button _button = new Button();
    private VisualStyleSkin _skin;

    public LargeThumbNailForm()
    {
      FormBorderStyle = FormBorderStyle.None;
      StartPosition = FormStartPosition.Manual;
      ClientSize = new Size(300, 200);
      _caption.SetBounds(0, 0, 300, 24);
      _caption.TextAlign = ContentAlignment.MiddleLeft;
      _caption.Font = new Font(Font, FontStyle.Bold);
      _caption.Text = "Visual Style";
      _groupBox.SetBounds(12, 34, 276, 110);
      _groupBox.Text = "Group box";
      _checkBox.SetBounds(12, 22, 200, 20);
      _checkBox.Text = "Check box";
      _checkBox.Checked = true;
      _textBox.SetBounds(12, 52, 250, 20);
      _textBox.Text = "Text box";
      _button.SetBounds(208, 158, 80, 26);
      _button.Text = "Button";
      _groupBox.Controls.AddRange(new Control[] { _checkBox, _textBox });
      Controls.AddRange(new Control[] { _caption, _groupBox, _button });
      ApplyColors();
    }

    /// <summary>
    /// The skin whose colours the sample takes; the caller keeps ownership of it.
    /// </summary>
    public VisualStyleSkin Skin
    {
      get { return _skin; }
      set
      {
        _skin = value;
        ApplyColors();
      }
    }

    public Bitmap CreateThumbnail(Color backColor, int shadowStyle)
    {
      int shadow = shadowStyle * 2;
      Bitmap thumbnail = new Bitmap(Width + shadow + PADDING * 2, Height + shadow + PADDING * 2);
      using (Graphics graphics = Graphics.FromImage(thumbnail))
      using (Brush shade = new SolidBrush(Color.FromArgb(40, Color.Black)))
      using (Bitmap window = new Bitmap(Width, Height))
      {
        graphics.Clear(backColor);
        for (int i = 1; i <= shadow; i++)
        {
          graphics.FillRectangle(shade, PADDING + i, PADDING + i, Width, Height);
        }
        DrawControl(this, window, Point.Empty);
        graphics.DrawImage(window, PADDING, PADDING);
      }
      return thumbnail;
    }

    /// <summary>
    /// Draws the control, then its children from the back of the z-order, since a control's
    /// DrawToBitmap may leave its children out.
    /// </summary>
    private static void DrawControl(Control control, Bitmap bitmap, Point location)
    {
      control.DrawToBitmap(bitmap, new Rectangle(location, control.Size));
      for (int i = control.Controls.Count - 1; i >= 0; i--)
      {
        Control child = control.Controls[i];
        DrawControl(child, bitmap, new Point(location.X + child.Left, location.Y + child.Top));
      }
    }

    private void ApplyColors()
    {
      VisualStyleMetrics metrics = _skin != null ? _skin.Metrics : null;
      _caption.BackColor = metrics != null ? metrics.ActiveCaption.ToColor() : SystemColors.ActiveCaption;
      _caption.ForeColor = metrics != null ? metrics.CaptionText.ToColor() : SystemColors.ActiveCaptionText;
      BackColor = metrics != null ? metrics.ButtonFace.ToColor() : SystemColors.Control;
      ForeColor = metrics != null ? metrics.BtnText.ToColor() : SystemColors.ControlText;
      _textBox.BackColor = metrics != null ? metrics.Window.ToColor() : SystemColors.Window;
      _textBox.ForeColor = metrics != null ? metrics.WindowText.ToColor() : SystemColors.WindowText;
      if (_skin != null)
      {
        _caption.Text = _skin.Information.ToString();
      }
    }
  }
}
