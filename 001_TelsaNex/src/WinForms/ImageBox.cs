using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

using TelsaNex.Utility;

namespace TelsaNex.WinForms
{
  /// <summary>
  /// Provides a simple control to display images.
  /// </summary>
  internal class ImageBox : Control
  {
    #region Public methods

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// 
    public ImageBox()
    {
      InitializeComponent();

      SetStyle(ControlStyles.Opaque, true);
      SetStyle(ControlStyles.Selectable, true);
      SetStyle(ControlStyles.ResizeRedraw, true);

      // create brush
      _transpBrush = new HatchBrush(
        HatchStyle.LargeCheckerBoard, Color.White, Color.LightGray);

      // set default values

      _showCaption = true;
      _transparent = false;
      _captionHeight = DEFAULT_CAPTION_HEIGHT;
      _borderWidth = DEFAULT_BORDER_WIDTH;
      _imagePadding = DEFAULT_IMAGE_PADDING;
      _sizeMode = ImageBoxSizeMode.Uniform;
      _borderColor = SystemColors.Control;
      _selectedColor = SystemColors.Highlight;
      _textAlign = ContentAlignment.MiddleCenter;
      _dashStyle = DashStyle.Solid;
      _selectable = true;
    }

    /// <summary>
    /// Resets the layout of the control to prepare for drawing.
    /// </summary>
    protected void UpdateLayout(Size imageSize)
    {
      int width, height;

      switch (_sizeMode)
      {
        case ImageBoxSizeMode.AutoSize:
          width = imageSize.Width + (_borderWidth + _imagePadding) * 2;
          height =
            imageSize.Height + (_borderWidth + _imagePadding) * 2 + _captionHeight;

          SetBoundsCore(Location.X, Location.Y, width, height, BoundsSpecified.Size);
          break;

        case ImageBoxSizeMode.AutoScale1:
          width = imageSize.Width + (AUTOSCALE1_FACTOR * imageSize.Width) / 100 +
            (_borderWidth + _imagePadding) * 2;
          height = imageSize.Height + (AUTOSCALE1_FACTOR * imageSize.Height) / 100 +
            (_borderWidth + _imagePadding) * 2 + _captionHeight;

          SetBoundsCore(Location.X, Location.Y, width, height, BoundsSpecified.Size);
          break;

        case ImageBoxSizeMode.AutoScale2:
          width = imageSize.Width + (AUTOSCALE2_FACTOR * imageSize.Width) / 100 +
            (_borderWidth + _imagePadding) * 2;
          height = imageSize.Height + (AUTOSCALE2_FACTOR * imageSize.Height) / 100 +
            (_borderWidth + _imagePadding) * 2 + _captionHeight;

          SetBoundsCore(Location.X, Location.Y, width, height, BoundsSpecified.Size);
          break;

        case ImageBoxSizeMode.AutoScale3:
          width = imageSize.Width + (AUTOSCALE3_FACTOR * imageSize.Width) / 100 +
            (_borderWidth + _imagePadding) * 2;
          height = imageSize.Height + (AUTOSCALE3_FACTOR * imageSize.Height) / 100 +
            (_borderWidth + _imagePadding) * 2 + _captionHeight;

          SetBoundsCore(Location.X, Location.Y, width, height, BoundsSpecified.Size);
          break;

        case ImageBoxSizeMode.AutoScale4:
          width = imageSize.Width + (AUTOSCALE4_FACTOR * imageSize.Width) / 100 +
            (_borderWidth + _imagePadding) * 2;
          height = imageSize.Height + (AUTOSCALE4_FACTOR * imageSize.Height) / 100 +
            (_borderWidth + _imagePadding) * 2 + _captionHeight;

          SetBoundsCore(Location.X, Location.Y, width, height, BoundsSpecified.Size);
          break;
      }
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Raises the <see cref="Control.Paint"/> event.
    /// </summary>
    /// <param name="pe">An <see cref="PaintEventArgs"/> that contains the event data.</param>
    protected override void OnPaint(PaintEventArgs pe)
    {
      base.OnPaint(pe);

      // paint background
      DrawBackground(pe.Graphics, ClientRectangle);

      // draw the border
      if (_borderWidth > 0)
        DrawBorder(pe.Graphics, ClientRectangle);

      // the image sits inside the border and the padding
      int offset = _borderWidth + _imagePadding;

      Rectangle rcImage = Rectangle.FromLTRB(offset, offset,
        Width - offset, Height - offset - _captionHeight);

      // draw the image
      DrawImage(pe.Graphics, rcImage);

      // draw focus rectangle if the control has the focus
      if (Focused)
      {
        Rectangle rc = Rectangle.FromLTRB(
          _borderWidth + 2, _borderWidth + 2,
          Width - _borderWidth - 1, Height - _borderWidth - 1);

        ControlPaint.DrawFocusRectangle(pe.Graphics, rc);
      }

      // draw the caption
      Rectangle rcText = Rectangle.FromLTRB(_borderWidth,
        Height - _borderWidth - _captionHeight,
        Width - _borderWidth, Height - _borderWidth - 2);

      rcText.Inflate(-1, -1);

      if (_showCaption && Text != "")
        DrawCaption(pe.Graphics, rcText);
    }

    /// <summary>
    /// Raises the <see cref="Control.Click"/> event.
    /// </summary>
    /// <param name="e">An <see cref="System.EventArgs"/> that contains the event data.</param>
    protected override void OnClick(EventArgs e)
    {
      // each click on the control raises
      // the selection on the new control and drops
      // the old one's selection.
      SelectedControl = this;
      if (_selectable)
        Select();

      base.OnClick(e);
    }

    /// <summary>
    /// Occurs when the control is selected.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
      SelectedControl = this;
      base.OnGotFocus(e);

      if (_selectable)
        Refresh();
    }

    /// <summary>
    /// Occurs when the control loses focus.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);

      if (_selectable)
        Refresh();
    }

    /// <summary>
    /// Selects the control.
    /// </summary>
    /// <remarks>
    /// If <see cref="Selectable"/> is false, the invoking the 
    /// method will have no effect.
    /// </remarks>
    public new void Select()
    {
      if (_selectable)
        Invalidate();

      base.Select();
    }

    /// <summary>
    /// Draws the image in the specified bounds, if available.
    /// </summary>
    /// <param name="graphics">The <see cref="Graphics"/> object.</param>
    /// <param name="bounds">A rectangle representing the bounds of the image.</param>
    protected virtual void DrawImage(Graphics graphics, Rectangle bounds)
    {
      if (_image == null)
        return;

      if (_imageQuality == ImageBoxRenderQuality.LowQuality)
      {
        graphics.PixelOffsetMode = PixelOffsetMode.Half;
        graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
      }
      else if (_imageQuality == ImageBoxRenderQuality.AntiAliased)
      {
        graphics.PixelOffsetMode = PixelOffsetMode.Half;
        graphics.InterpolationMode = InterpolationMode.Bilinear;
      }
      else if (_imageQuality == ImageBoxRenderQuality.MediumQuality)
      {
        graphics.PixelOffsetMode = PixelOffsetMode.Half;
        graphics.InterpolationMode = InterpolationMode.Bicubic;
      }
      else
      {
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
      }

      // get the width/height in float
      float dw = (float)bounds.Width;
      float dh = (float)bounds.Height;

      RectangleF iSrc = new RectangleF(0, 0, _image.Width, _image.Height);
      RectangleF iDst = new RectangleF(0, 0, dw, dh);

      graphics.TranslateTransform(bounds.X, bounds.Y);

      // depend on selected mode.
      float scale = 0.0F;

      switch (_sizeMode)
      {
        case ImageBoxSizeMode.None:
        case ImageBoxSizeMode.AutoSize:
          graphics.DrawImageUnscaled(_image, 0, 0);
          break;

        case ImageBoxSizeMode.Centered:
          iDst.X = (dw - _image.Width) / 2.0F;
          iDst.Y = (dh - _image.Height) / 2.0F;

          graphics.DrawImageUnscaled(_image, (int)iDst.X, (int)iDst.Y);
          break;

        case ImageBoxSizeMode.Stretch:
        case ImageBoxSizeMode.AutoScale1:
        case ImageBoxSizeMode.AutoScale2:
        case ImageBoxSizeMode.AutoScale3:
        case ImageBoxSizeMode.AutoScale4:
          graphics.DrawImage(_image, iDst, iSrc, GraphicsUnit.Pixel);
          break;

        case ImageBoxSizeMode.Uniform:
          scale = Math.Min(dw / _image.Width, dh / _image.Height);
          iDst = new RectangleF(0, 0, scale * _image.Width, scale * _image.Height);

          iDst.X = (dw - iDst.Width) / 2.0F;
          iDst.Y = (dh - iDst.Height) / 2.0F;

          graphics.DrawImage(_image, iDst, iSrc, GraphicsUnit.Pixel);
          break;

        case ImageBoxSizeMode.FitHorizontal:
          scale = dw / _image.Width;
          iDst = new RectangleF(0, 0, scale * _image.Width, scale * _image.Height);
          iDst.Y = (dh - iDst.Height) / 2.0F;

          graphics.DrawImage(_image, iDst, iSrc, GraphicsUnit.Pixel);
          break;

        case ImageBoxSizeMode.FitVertical:
          scale = dh / _image.Height;
          iDst = new RectangleF(0, 0, scale * _image.Width, scale * _image.Height);
          iDst.X = (dw - iDst.Width) / 2.0F;

          graphics.DrawImage(_image, iDst, iSrc, GraphicsUnit.Pixel);
          break;
      }

      graphics.TranslateTransform(-bounds.X, -bounds.Y);
    }

    /// <summary>
    /// Draws the border of the <see cref="ImageBox"/> control.
    /// </summary>
    /// <param name="graphics">The <see cref="Graphics"/> object.</param>
    /// <param name="bounds">A rectangle representing the bounds of the image.</param>
    protected virtual void DrawBorder(Graphics graphics, Rectangle bounds)
    {
      // for a drawn pen, the inner meets the outer
      // when drawing a 1 pixel wide pen, so we reduce
      // the bounds width and height by 1 pixel to make
      // it get draw visibly on the control.
      if (_borderWidth == 1)
      {
        bounds.Width -= 1;
        bounds.Height -= 1;
      }

      using (Pen pen = new Pen(_borderColor, _borderWidth))
      {
        pen.Alignment = PenAlignment.Inset;
        pen.DashStyle = _dashStyle;

        // draw the border
        graphics.DrawRectangle(pen, bounds);
      }
    }

    /// <summary>
    /// Draws the caption of the control.
    /// </summary>
    /// <param name="graphics">The <see cref="Graphics"/> object.</param>
    /// <param name="bounds">A rectangle representing the bounds of the image.</param>
    protected virtual void DrawCaption(Graphics graphics, Rectangle bounds)
    {
      TextFormatFlags tf = TextFormatFlags.EndEllipsis |
        TextFormatFlags.NoClipping | TextFormatFlags.SingleLine;

      // add alignment flags
      tf |= TranslateTextAlignment(_textAlign);

      // draw the text
      TextRenderer.DrawText(graphics, Text, Font, bounds, ForeColor, tf);
    }

    /// <summary>
    /// Fills the background of the <see cref="ImageBox"/> control.
    /// </summary>
    /// <param name="graphics">The <see cref="Graphics"/> object.</param>
    /// <param name="bounds">A rectangle representing the bounds of the image.</param>
    protected virtual void DrawBackground(Graphics graphics, Rectangle bounds)
    {
      // draw the transparent background
      if (_transparent)
        graphics.FillRectangle(_transpBrush, bounds);
      else if (!_selectable)
      {
        using (SolidBrush brush = new SolidBrush(BackColor))
          graphics.FillRectangle(brush, bounds);
      }
      else
      {
        if (Focused)
        {
          using (SolidBrush brush = new SolidBrush(ControlPaint.Light(_selectedColor)))
            graphics.FillRectangle(brush, bounds);
        }
        else if (SelectedControl == this)
        {
          using (SolidBrush brush = new SolidBrush(ControlPaint.Light(Color.Gainsboro)))
            graphics.FillRectangle(brush, bounds);
        }
        else
        {
          using (SolidBrush brush = new SolidBrush(BackColor))
            graphics.FillRectangle(brush, bounds);
        }
      }
    }

    private TextFormatFlags TranslateTextAlignment(ContentAlignment align)
    {
      TextFormatFlags tf = TextFormatFlags.Default;

      if ((align & AnyBottom) != 0)
        tf |= TextFormatFlags.Bottom;
      if ((align & AnyMiddle) != 0)
        tf |= TextFormatFlags.VerticalCenter;
      if ((align & AnyCenter) != 0)
        tf |= TextFormatFlags.HorizontalCenter;
      if ((align & AnyRight) != 0)
        tf |= TextFormatFlags.Right;

      return tf;
    }

    #endregion

    #region Private and internal methods

    // static
    [Browsable(false)]
    internal static ImageBox SelectedControl
    {
      get { return _selectedControl; }
      set
      {
        // force to redraw if the old control is not null
        if (_selectedControl != null)
          _selectedControl.Invalidate();

        _selectedControl = value;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the text associated with this control.
    /// </summary>
    public override string Text
    {
      get
      {
        return base.Text;
      }
      set
      {
        base.Text = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets the alignment of the text.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(ContentAlignment.MiddleCenter)
    ]
    public ContentAlignment TextAlignment
    {
      get { return _textAlign; }
      set
      {
        if (value != _textAlign)
        {
          _textAlign = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control 
    /// shows the caption (text) at the bottom of the control 
    /// area in addition to the image.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(true)
    ]
    public bool ShowCaption
    {
      get { return _showCaption; }
      set
      {
        if (value != _showCaption)
        {
          _showCaption = value;
          if (!_showCaption)
            _savedCaptionHeight = _captionHeight;
          _captionHeight = (_showCaption) ? _savedCaptionHeight : 0;

          // relayout
          if (_image != null)
            UpdateLayout(_image.Size);

          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets the image that is displayed by <see cref="ImageBox"/>.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(null)
    ]
    public Image Image
    {
      get { return _image; }
      set
      {
        if (value != _image)
        {
          if (_image != null)
            _image.Dispose();

          _image = value;

          // relayout needed
          if (_image != null)
            UpdateLayout(_image.Size);

          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets how the <see cref="ImageBox"/> draws the image.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(ImageBoxRenderQuality.LowQuality)
    ]
    public ImageBoxRenderQuality ImageQuality
    {
      get { return _imageQuality; }
      set
      {
        if (value != _imageQuality)
        {
          _imageQuality = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets the border width.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(DEFAULT_BORDER_WIDTH)
    ]
    public int BorderWidth
    {
      get { return _borderWidth; }
      set
      {
        _borderWidth = value;

        // relayout needed
        if (_image != null)
          UpdateLayout(_image.Size);

        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the image box should use
    /// a transparent background color.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(false)
    ]
    public bool Transparent
    {
      get { return _transparent; }
      set
      {
        _transparent = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control should
    /// raise the selection event if not in focus.
    /// </summary>
    [
    Category("Behavior"),
    DefaultValue(false)
    ]
    public bool HideSelection
    {
      get { return _hideSelection; }
      set { _hideSelection = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control handles 
    /// the focus and highlights when clicked.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A wizard control that uses image boxes as pages might
    /// need to disable the <see cref="Selectable"/>
    /// option, because its default visual semantic does not 
    /// have to be preserved. 
    /// </para>
    /// <para>
    /// If the <see cref="Selectable"/> property set to <c>false</c>,
    /// all methods and events associated with selection will 
    /// have no effect. Setting to <c>false</c> will also cause an 
    /// 'invalidate', so the control will not be highlighted.
    /// </para>
    /// </remarks>
    [
    Category("Behavior"),
    DefaultValue(true)
    ]
    public bool Selectable
    {
      get { return _selectable; }
      set
      {
        _selectable = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control will be 
    /// double-buffered when repainting its contents.
    /// </summary>
    /// <remarks>
    /// This is a workaround for image painting when the form's style
    /// is set to StyleEx.Composited.
    /// </remarks>
    [
    Category("Behavior"),
    DefaultValue(false)
    ]
    public bool DoubleBuffered
    {
      get
      {
        return _doubleBuffer;
      }
      set
      {
        _doubleBuffer = value;

        if (value != base.DoubleBuffered)
          base.DoubleBuffered = value;
      }
    }

    /// <summary>
    /// Gets or sets the padding of the image inside the border.
    /// </summary>
    [
    Category("Layout"),
    DefaultValue(DEFAULT_IMAGE_PADDING)
    ]
    public int ImagePadding
    {
      get { return _imagePadding; }
      set
      {
        _imagePadding = value;

        // relayout needed
        if (_image != null)
          UpdateLayout(_image.Size);

        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets the height of the caption area.
    /// </summary>
    [
    Category("Layout"),
    DefaultValue(DEFAULT_CAPTION_HEIGHT)
    ]
    public int CaptionHeight
    {
      get { return _captionHeight; }
      set
      {
        _captionHeight = value;

        // relayout needed
        if (_image != null)
          UpdateLayout(_image.Size);

        Invalidate();
      }
    }

    /// <summary>
    /// Gets or sets the color of the border.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue("Control")
    ]
    public Color BorderColor
    {
      get { return _borderColor; }
      set
      {
        if (value != _borderColor)
        {
          _borderColor = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets the color of the control when selected.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue("HighLight")
    ]
    public Color SelectedColor
    {
      get { return _selectedColor; }
      set
      {
        if (value != _selectedColor)
        {
          _selectedColor = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets the dash pattern for lines.
    /// </summary>
    [
    Category("Appearance"),
    DefaultValue(DashStyle.Solid)
    ]
    public DashStyle BorderStyle
    {
      get { return _dashStyle; }
      set
      {
        if (value != _dashStyle)
        {
          _dashStyle = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Gets or sets the size mode of <see cref="ImageBox"/>.
    /// </summary>
    [
    Category("Behavior"),
    DefaultValue(ImageBoxSizeMode.Uniform)
    ]
    public ImageBoxSizeMode SizeMode
    {
      get
      {
        return _sizeMode;
      }
      set
      {
        if (value != _sizeMode)
        {
          _sizeMode = value;

          if (_image != null)
            UpdateLayout(_image.Size);
          Invalidate();
        }
      }
    }

    #endregion

    #region Clean up

    /// <summary>
    /// releases unmanaged and optionally managed resources
    /// </summary>
    /// 
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);

      if (disposing)
      {
        // dispose of the image
        if (_image != null)
          _image.Dispose();

        if (_transpBrush != null)
          _transpBrush.Dispose();

        _transpBrush = null;
        _image = null;
      }
    }

    #endregion

    #region Private data

    // Default settings
    const int DEFAULT_IMAGE_PADDING = 4;
    const int DEFAULT_BORDER_WIDTH = 4;
    const int DEFAULT_CAPTION_HEIGHT = 20;

    const int AUTOSCALE1_FACTOR = 40;
    const int AUTOSCALE2_FACTOR = 80;
    const int AUTOSCALE3_FACTOR = 150;
    const int AUTOSCALE4_FACTOR = 220;

    // alignment groups
    const ContentAlignment AnyBottom =
      ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight;
    const ContentAlignment AnyMiddle =
      ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight;
    const ContentAlignment AnyCenter =
      ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter;
    const ContentAlignment AnyRight =
      ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight;

    private Image _image = null;
    private Color _borderColor;
    private Color _selectedColor;
    private ImageBoxSizeMode _sizeMode;
    private ContentAlignment _textAlign;
    private DashStyle _dashStyle;
    private ImageBoxRenderQuality _imageQuality;
    private HatchBrush _transpBrush;
    private bool _transparent;
    private bool _showCaption;
    private bool _hideSelection;
    private bool _doubleBuffer;
    private bool _selectable;
    private int _imagePadding;
    private int _borderWidth;
    private int _captionHeight;
    private int _savedCaptionHeight = DEFAULT_CAPTION_HEIGHT;

    // the selected control stored in order to draw
    // a replaced focus border
    private static ImageBox _selectedControl;


    #endregion

    #region WinForm design code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    #endregion WinForm design code    
  }
}
