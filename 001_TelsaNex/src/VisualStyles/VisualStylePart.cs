/*
 * Holds every drawing setting loaded for one themed element: images, glyph images, fonts, colours,
 * sizes, margins and alignment enums. After a loader fills the properties and sets IsValid,
 * Initialize must be called once to derive the values the settings leave implicit. It settles the
 * background type, defaults the image layout, sizing type and image count, and sets the
 * transparency flags and colours for the background and glyph images. The part owns its bitmaps,
 * fonts and the two background brushes, which GetBkgrdBrush and GetDisabledBkgrdBrush create
 * lazily and rebuild when the colour changes. Dispose releases all of them together.
 */
using System;
using System.Drawing;
using TelsaNex.Drawing;

namespace TelsaNex.VisualStyles
{
  #region VisualStylePart
  /// <summary>
  /// Defines the block of data for a visual element.
  /// </summary>
  internal sealed class VisualStylePart : IDisposable
  {
    // Data members

    internal const int DefaultProgressChunkSize = 6;
    internal const int DefaultProgressSpaceSize = 2;
    internal const int DefaultBorderSize = 1;

    /// <summary>
    /// Cached brush for BackColor, created on first request by GetBkgrdBrush and replaced whenever
    /// BackColor no longer matches its colour. The part owns it and disposes it in Dispose.
    /// </summary>
    private GDIBrush _bkgrdBrush;
    /// <summary>
    /// Cached brush for DisabledBackColor, managed by GetDisabledBkgrdBrush the same way as the
    /// normal background brush.
    /// </summary>
    private GDIBrush _disabledbkgrdBrush;
    /// <summary>
    /// Another part this one refers to. Dispose only drops the reference and never disposes it, so
    /// that part's lifetime is managed elsewhere.
    /// </summary>
    private VisualStylePart _element;
    /// <summary>
    /// Returned by ToString, so this is the text a part shows when it is printed or listed.
    /// </summary>
    private string _schema;
    /// <summary>
    /// Initialize does nothing while this is false, so a loader has to set IsValid before it calls
    /// Initialize.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// Guards Dispose(bool) so that a second Dispose call does not dispose the owned resources
    /// again.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// May already be true from the loaded settings. Initialize can turn it on but never turns it
    /// off.
    /// </summary>
    private bool _transparent = false;
    private bool _autoSize = false;
    /// <summary>
    /// Initialize resets this to false on every call, so a value assigned earlier does not survive
    /// initialization.
    /// </summary>
    private bool _borderOnly = false;
    private bool _composited = false;
    private bool _bkgrdFill = false;
    private bool _glyphTransparent = false;
    private bool _glyphOnly = false;
    private bool _alwaysShowSizingBar = false;
    private bool _mirrorImage = false;
    private bool _uniformSizing = false;
    private bool _integralSizing = false;
    private bool _sourceGrow = false;
    private bool _sourceShrink = false;
    /// <summary>
    /// Initialize raises a value of 0 to 1 for image-file backgrounds, so a drawer can divide the
    /// image into ImageCount frames without dividing by zero.
    /// </summary>
    private int _imageCount = 0;
    private int _alphaLevel = 0;
    private int _borderSize = 0;
    private int _roundCornerWidth = 0;
    private int _roundCornerHeight = 0;
    private int _gradientRatio1 = 0;
    private int _gradientRatio2 = 0;
    private int _gradientRatio3 = 0;
    private int _gradientRatio4 = 0;
    private int _gradientRatio5 = 0;
    private int _progressChunkSize = 0;
    private int _progressSpaceSize = 0;
    private int _saturation = 0;
    private int _textBorderSize = 0;
    private int _alphaThreshold = 0;
    private int _width = 0;
    private int _height = 0;
    private int _glyphIndex = 0;
    private int _trueSizeStretchMark = 0;
    private int _minDPI1 = 0;
    private int _minDPI2 = 0;
    private int _minDPI3 = 0;
    private int _minDPI4 = 0;
    private int _minDPI5 = 0;
    private int _captionHeight = 0;
    private int _sizableBorderWidth = 0;
    private int _fixedBorderWidth = 0;
    private GDIFont _glyphFont;
    private GDIFont _font;
    /// <summary>
    /// Bitmaps are owned by the part. Their setters dispose the previous bitmap and Dispose
    /// releases them all.
    /// </summary>
    private GDIBitmap _imageFile;
    private GDIBitmap _imageFile1;
    private GDIBitmap _imageFile2;
    private GDIBitmap _imageFile3;
    private GDIBitmap _imageFile4;
    private GDIBitmap _imageFile5;
    private GDIBitmap _stockImageFile;
    private GDIBitmap _glyphImageFile;
    /// <summary>
    /// The name strings are stored only. Nothing here loads a bitmap from a name, so the ImageName
    /// and ImageFile pairs are kept in step by the caller.
    /// </summary>
    private string _text = null;
    private string _imageName = null;
    private string _imageName1 = null;
    private string _imageName2 = null;
    private string _imageName3 = null;
    private string _imageName4 = null;
    private string _imageName5 = null;
    private string _glyphImageName = null;
    private string _stockImageName = null;
    private PointX _offset;
    private PointX _textShadowOffset;
    private PointX _buttonOffset;
    private Size _minSize = new Size(0, 0);
    private Size _minSize1 = new Size(0, 0);
    private Size _minSize2 = new Size(0, 0);
    private Size _minSize3 = new Size(0, 0);
    private Size _minSize4 = new Size(0, 0);
    private Size _minSize5 = new Size(0, 0);
    private Size _normalSize = new Size(0, 0);
    private Margins _sizingMargins;
    private Margins _contentMargins;
    private Margins _captionMargins;
    /// <summary>
    /// GDIColor.Empty means "not specified". Initialize and the brush getters test IsEmpty rather
    /// than comparing to a real colour.
    /// </summary>
    private GDIColor _color = GDIColor.Empty;
    private GDIColor _borderColor = GDIColor.Empty;
    private GDIColor _fillColor = GDIColor.Empty;
    private GDIColor _textColor = GDIColor.Empty;
    private GDIColor _edgeLightColor = GDIColor.Empty;
    private GDIColor _edgeHighLightColor = GDIColor.Empty;
    private GDIColor _edgeShadowColor = GDIColor.Empty;
    private GDIColor _edgeDkShadowColor = GDIColor.Empty;
    private GDIColor _edgeFillColor = GDIColor.Empty;
    private GDIColor _transparentColor = GDIColor.Empty;
    private GDIColor _gradientColor1 = GDIColor.Empty;
    private GDIColor _gradientColor2 = GDIColor.Empty;
    private GDIColor _gradientColor3 = GDIColor.Empty;
    private GDIColor _gradientColor4 = GDIColor.Empty;
    private GDIColor _gradientColor5 = GDIColor.Empty;
    private GDIColor _shadowColor = GDIColor.Empty;
    private GDIColor _glowColor = GDIColor.Empty;
    private GDIColor _textBorderColor = GDIColor.Empty;
    private GDIColor _textShadowColor = GDIColor.Empty;
    private GDIColor _glyphTextColor = GDIColor.Empty;
    private GDIColor _glyphTransparentColor = GDIColor.Empty;
    private GDIColor _fillColorHint = GDIColor.Empty;
    private GDIColor _borderColorHint = GDIColor.Empty;
    private GDIColor _accentColorHint = GDIColor.Empty;
    private GDIColor _backColor = GDIColor.Empty;
    private GDIColor _disabledBackColor = GDIColor.Empty;
    private GDIColor _inactiveBackColor = GDIColor.Empty;
    private GDIColor _disabledTextColor = GDIColor.Empty;
    /// <summary>
    /// Undefined until a loader or Initialize chooses a type. Initialize may override the loaded
    /// value, as its rules show.
    /// </summary>
    private BkgrdType _bgType = BkgrdType.Undefined;
    private BorderType _borderType = BorderType.Undefined;
    private FillType _fillType = FillType.Undefined;
    private SizingType _sizingType = SizingType.Undefined;
    private HorzAlign _hAlign = HorzAlign.Undefined;
    private ContentAlign _contentAlign = ContentAlign.Undefined;
    private VertAlign _vAlign = VertAlign.Undefined;
    private OffsetType _offsetType = OffsetType.Undefined;
    private IconEffect _iconEffect = IconEffect.Undefined;
    private TextShadowType _textShadowType = TextShadowType.Undefined;
    private ImageLayout _imageLayout = ImageLayout.Undefined;
    private GlyphType _glyphType = GlyphType.Undefined;
    private ImageSelectType _imageSelectType = ImageSelectType.Undefined;
    private GlyphFontSizingType _glyphFontSizingType = GlyphFontSizingType.Undefined;
    private TrueSizeScalingType _trueSizeScalingType = TrueSizeScalingType.Undefined;

    // Construction

    public VisualStylePart(string schema)
    {
      // Only the schema is set. Every other field keeps its default, and the part takes part in
      // Initialize only after IsValid is set.
      _schema = schema;
    }

    // Destruction

    public void Dispose()
    {
      // The finalizer has no work to do once the resources are released, so it is suppressed here.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Work happens only when disposing is true and the part is not yet disposed. A finalizer call
    /// (false) and any repeat call do nothing.
    /// </summary>
    internal void Dispose(bool disposing)
    {
      if ((disposing == true) && (_disposed == false))
      {
        // Only objects the part owns are disposed. The referenced Element is left alone.
        if (_bkgrdBrush != null) _bkgrdBrush.Dispose();
        if (_disabledbkgrdBrush != null) _disabledbkgrdBrush.Dispose();
        if (_imageFile != null) _imageFile.Dispose();
        if (_imageFile1 != null) _imageFile1.Dispose();
        if (_imageFile2 != null) _imageFile2.Dispose();
        if (_imageFile3 != null) _imageFile3.Dispose();
        if (_imageFile4 != null) _imageFile4.Dispose();
        if (_imageFile5 != null) _imageFile5.Dispose();
        if (_glyphImageFile != null) _glyphImageFile.Dispose();
        if (_stockImageFile != null) _stockImageFile.Dispose();
        if (_font != null) _font.Dispose();
        if (_glyphFont != null) _glyphFont.Dispose();

        // Fields are cleared after disposal so that later getters return null instead of disposed
        // objects. A later GetBkgrdBrush call would create a fresh brush.
        _element = null;
        _font = null;
        _glyphFont = null;
        _imageFile = null;
        _imageFile1 = null;
        _imageFile2 = null;
        _imageFile3 = null;
        _imageFile4 = null;
        _imageFile5 = null;
        _glyphImageFile = null;
        _stockImageFile = null;
        _bkgrdBrush = null;
        _disabledbkgrdBrush = null;
        _disposed = true;
      }
    }

    // Destructor 
    ~VisualStylePart()
    {
      // With disposing false, Dispose(bool) skips all its work, so nothing is released from the
      // finalizer thread.
      Dispose(false);
    }

    public override String ToString()
    {
      return (_schema);
    }

    // Compute any other properties.
    internal void Initialize()
    {
      // Parts never marked valid keep their loaded values exactly as they are, with no derived
      // defaults.
      if (!_isValid)
        return;

      _borderOnly = false;
      // Settles the background type from the images and colours. If it is Undefined with an
      // ImageFile, it becomes ImageFile. If it is ImageFile but neither ImageFile nor ImageFile1
      // is set, it goes back to Undefined. If it is BorderFill with no border colour, a border
      // size of 0 and an ImageFile present, it becomes ImageFile.
      if (_bgType == BkgrdType.Undefined)
      {
        if (_imageFile != null)
          _bgType = BkgrdType.ImageFile;
      }
      else 
        if (_bgType == BkgrdType.ImageFile)
        {
          // ImageFile1 alone is enough to keep a loaded ImageFile type. The Undefined branch above
          // only promotes to ImageFile when ImageFile itself is set.
          if ((_imageFile == null) && (_imageFile1 == null))
          {
            _bgType = BkgrdType.Undefined;
          }
        }
        else 
          if ((_bgType == BkgrdType.BorderFill) && (_borderColor.IsEmpty) && (_borderSize == 0))
          {
            if (_imageFile != null)
              _bgType = BkgrdType.ImageFile;
          }

      // Runs after the block above so that a type reset to Undefined there can still fall back to
      // BorderFill. For example, an ImageFile type with no images but a TextColor ends as
      // BorderFill.
      if (_bgType == BkgrdType.Undefined)
      {
        if ((_textColor.IsEmpty == false) || (_borderColor.IsEmpty == false) || (_fillColor.IsEmpty == false))
        {
          _bgType = BkgrdType.BorderFill;
        }
      }

      // Defaults for image backgrounds: a Horizontal layout, the Stretch sizing type and one
      // frame. Values that were loaded explicitly are kept.
      if (_bgType == BkgrdType.ImageFile)
      {
        if (_imageLayout == ImageLayout.Undefined)
          _imageLayout = ImageLayout.Horizontal;

        if (_sizingType == SizingType.Undefined)
          _sizingType = SizingType.Stretch;

        if (_imageCount == 0)
          _imageCount = 1;
      }

      // Text with a shadow colour and a non-empty shadow offset gets a Single shadow. This holds
      // for any type other than None, including Undefined, so an explicit None is the only way to
      // turn the shadow off.
      if ((_textShadowColor.IsEmpty == false) && (_textShadowOffset.IsEmpty == false) && (_textShadowType != TextShadowType.None))
        _textShadowType = TextShadowType.Single;

      // Background transparency comes from ImageFile. ImageFile1 is consulted only when no
      // ImageFile exists and GlyphType is Undefined.
      if (_imageFile != null)
        GetImageTransparency (_imageFile, ref _transparent, ref _transparentColor);
      else 
        if ((_imageFile1 != null) && (_glyphType == GlyphType.Undefined))
          GetImageTransparency (_imageFile1, ref _transparent, ref _transparentColor);

      // Glyph transparency is taken from the first bitmap present, in the order GlyphImageFile,
      // ImageFile2 to ImageFile5, then ImageFile1. Only one image is examined.
      if (_glyphImageFile != null)
        GetImageTransparency (_glyphImageFile, ref _glyphTransparent, ref _glyphTransparentColor);
      else 
        if (_imageFile2 != null)
          GetImageTransparency (_imageFile2, ref _glyphTransparent, ref _glyphTransparentColor);
        else 
          if (_imageFile3 != null)
            GetImageTransparency (_imageFile3, ref _glyphTransparent, ref _glyphTransparentColor);
          else 
            if (_imageFile4 != null)
              GetImageTransparency (_imageFile4, ref _glyphTransparent, ref _glyphTransparentColor);
            else 
              if (_imageFile5 != null)
                GetImageTransparency (_imageFile5, ref _glyphTransparent, ref _glyphTransparentColor);
              else 
                if (_imageFile1 != null)
                  GetImageTransparency (_imageFile1, ref _glyphTransparent, ref _glyphTransparentColor);
    }

    /// <summary>
    /// Updates the flag and colour passed by reference, so the same logic serves both the
    /// background pair and the glyph pair. It can set transparent to true but never sets it to
    /// false.
    /// </summary>
    private void GetImageTransparency (GDIBitmap image, ref bool transparent, ref GDIColor color)
    {
      // A translucent image is marked transparent with an empty colour. This is the one case where
      // an existing transparent colour is cleared.
      if (image.Translucent)
      {
        transparent = true;
        color = GDIColor.Empty;
      }
      else
      {
        // If the flag was already true from the settings, the loaded colour is kept, and an empty
        // one becomes GDIColor.Transparent. For example, transparent = true with no colour on an
        // opaque image leaves transparent = true and colour Transparent.
        if (transparent)
        {
          if (color.IsEmpty)
            color = GDIColor.Transparent;
        }
        else
        {
          // With the flag false, only an image reporting Transparent switches it on. An opaque
          // image leaves both the flag and the colour untouched.
          if (image.Transparent)
          {
            transparent = true;
            color = GDIColor.Transparent;
          }
        }
      }
    }

    /// <summary>
    /// Returns null when BackColor is unset. Otherwise it returns the cached brush. The part keeps
    /// ownership, so callers must not dispose the returned brush.
    /// </summary>
    public GDIBrush GetBkgrdBrush()
    {
      if (_backColor.IsEmpty)
        return null;

      if (_bkgrdBrush == null)
        _bkgrdBrush = new GDIBrush(_backColor);
      else
        if (_backColor != _bkgrdBrush.Color)
        {
          _bkgrdBrush.Dispose();
          _bkgrdBrush = new GDIBrush(_backColor);
        }
      return (_bkgrdBrush);
    }

    /// <summary>
    /// Same caching rule as GetBkgrdBrush, applied to DisabledBackColor and its own brush field. It
    /// returns null when that colour is empty.
    /// </summary>
    public GDIBrush GetDisabledBkgrdBrush()
    {
      if (_disabledBackColor.IsEmpty)
        return null;

      if (_disabledbkgrdBrush == null)
        _disabledbkgrdBrush = new GDIBrush(_disabledBackColor);
      else
        if (_disabledBackColor != _disabledbkgrdBrush.Color)
        {
          _disabledbkgrdBrush.Dispose();
          _disabledbkgrdBrush = new GDIBrush(_disabledBackColor);
        }
      return (_disabledbkgrdBrush);
    }

    /// <summary>
    /// Holds a reference only. Setting it neither disposes nor takes ownership of the part it
    /// refers to, and Dispose simply clears it.
    /// </summary>
    internal VisualStylePart Element
    {
      get { return _element; }
      set { _element = value; }
    }

    /// <summary>
    /// Changing the schema also changes what ToString returns.
    /// </summary>
    public String Schema
    {
      get { return (_schema); }
      set { _schema = value; }
    }

    /// <summary>
    /// Must be true before Initialize is called, or Initialize returns without deriving anything.
    /// </summary>
    public bool IsValid
    {
      get { return (_isValid); }
      set { _isValid = value; }
    }

    /// <summary>
    /// Initialize may set this from image transparency after it has been assigned. It can raise
    /// false to true but never lowers true.
    /// </summary>
    public bool Transparent
    {
      get { return (_transparent); }
      set { _transparent = value; }
    }

    public bool AutoSize
    {
      get { return (_autoSize); }
      set { _autoSize = value; }
    }

    /// <summary>
    /// Initialize always resets this to false, so it must be set after Initialize for the value to
    /// last.
    /// </summary>
    public bool BorderOnly
    {
      get { return (_borderOnly); }
      set { _borderOnly = value; }
    }

    public bool Composited
    {
      get { return (_composited); }
      set { _composited = value; }
    }

    public bool BkgrdFill
    {
      get { return (_bkgrdFill); }
      set { _bkgrdFill = value; }
    }

    public bool GlyphTransparent
    {
      get { return (_glyphTransparent); }
      set { _glyphTransparent = value; }
    }

    public bool GlyphOnly
    {
      get { return (_glyphOnly); }
      set { _glyphOnly = value; }
    }

    public bool AlwaysShowSizingBar
    {
      get { return (_alwaysShowSizingBar); }
      set { _alwaysShowSizingBar = value; }
    }

    public bool MirrorImage
    {
      get { return (_mirrorImage); }
      set { _mirrorImage = value; }
    }

    public bool UniformSizing
    {
      get { return (_uniformSizing); }
      set { _uniformSizing = value; }
    }

    public bool IntegralSizing
    {
      get { return (_integralSizing); }
      set { _integralSizing = value; }
    }

    public bool SourceGrow
    {
      get { return (_sourceGrow); }
      set { _sourceGrow = value; }
    }

    public bool SourceShrink
    {
      get { return (_sourceShrink); }
      set { _sourceShrink = value; }
    }

    /// <summary>
    /// For ImageFile backgrounds, Initialize turns 0 into 1.
    /// </summary>
    public int ImageCount
    {
      get { return (_imageCount); }
      set { _imageCount = value; }
    }

    public int AlphaLevel
    {
      get { return (_alphaLevel); }
      set { _alphaLevel = value; }
    }

    /// <summary>
    /// Read by Initialize: a size of 0 together with an empty BorderColor lets a BorderFill part
    /// with an ImageFile switch to an image background.
    /// </summary>
    public int BorderSize
    {
      get { return (_borderSize); }
      set { _borderSize = value; }
    }

    public int RoundCornerWidth
    {
      get { return (_roundCornerWidth); }
      set { _roundCornerWidth = value; }
    }

    public int RoundCornerHeight
    {
      get { return (_roundCornerHeight); }
      set { _roundCornerHeight = value; }
    }

    public int GradientRatio1
    {
      get { return (_gradientRatio1); }
      set { _gradientRatio1 = value; }
    }

    public int GradientRatio2
    {
      get { return (_gradientRatio2); }
      set { _gradientRatio2 = value; }
    }

    public int GradientRatio3
    {
      get { return (_gradientRatio3); }
      set { _gradientRatio3 = value; }
    }

    public int GradientRatio4
    {
      get { return (_gradientRatio4); }
      set { _gradientRatio4 = value; }
    }

    public int GradientRatio5
    {
      get { return (_gradientRatio5); }
      set { _gradientRatio5 = value; }
    }

    public int ProgressChunkSize
    {
      get { return (_progressChunkSize); }
      set { _progressChunkSize = value; }
    }

    public int ProgressSpaceSize
    {
      get { return (_progressSpaceSize); }
      set { _progressSpaceSize = value; }
    }

    public int Saturation
    {
      get { return (_saturation); }
      set { _saturation = value; }
    }

    public int TextBorderSize
    {
      get { return (_textBorderSize); }
      set { _textBorderSize = value; }
    }

    public int AlphaThreshold
    {
      get { return (_alphaThreshold); }
      set { _alphaThreshold = value; }
    }

    public int Width
    {
      get { return (_width); }
      set { _width = value; }
    }

    public int Height
    {
      get { return (_height); }
      set { _height = value; }
    }

    public int CaptionHeight
    {
      get { return (_captionHeight); }
      set { _captionHeight = value; }
    }

    public int SizableBorderWidth
    {
      get { return (_sizableBorderWidth); }
      set { _sizableBorderWidth = value; }
    }

    public int FixedBorderWidth
    {
      get { return (_fixedBorderWidth); }
      set { _fixedBorderWidth = value; }
    }

    public int GlyphIndex
    {
      get { return (_glyphIndex); }
      set { _glyphIndex = value; }
    }

    public int TrueSizeStretchMark
    {
      get { return (_trueSizeStretchMark); }
      set { _trueSizeStretchMark = value; }
    }

    public int MinDPI1
    {
      get { return (_minDPI1); }
      set { _minDPI1 = value; }
    }

    public int MinDPI2
    {
      get { return (_minDPI2); }
      set { _minDPI2 = value; }
    }

    public int MinDPI3
    {
      get { return (_minDPI3); }
      set { _minDPI3 = value; }
    }

    public int MinDPI4
    {
      get { return (_minDPI4); }
      set { _minDPI4 = value; }
    }

    public int MinDPI5
    {
      get { return (_minDPI5); }
      set { _minDPI5 = value; }
    }

    /// <summary>
    /// The part takes ownership of the assigned font. The previous font is disposed first, so no
    /// one may keep using it. Assigning null disposes and clears the font.
    /// </summary>
    public GDIFont GlyphFont
    {
      get { return (_glyphFont); }
      set
      {
        if (_glyphFont != null) _glyphFont.Dispose();
        _glyphFont = value;
      }
    }

    /// <summary>
    /// Same ownership rule as GlyphFont: the old font is disposed before the new one is stored.
    /// </summary>
    public GDIFont Font
    {
      get { return (_font); }
      set 
      {
        if (_font != null) _font.Dispose();
        _font = value; 
      }
    }

    /// <summary>
    /// Ownership passes to the part. Replacing or clearing the bitmap disposes the old one.
    /// Initialize uses this bitmap to choose the background type and to read background
    /// transparency.
    /// </summary>
    public GDIBitmap ImageFile
    {
      get { return (_imageFile); }
      set
      {
        if (_imageFile != null) _imageFile.Dispose();
        _imageFile = value; 
      }
    }

    /// <summary>
    /// Same ownership rule. Initialize uses this bitmap as the background image when GlyphType is
    /// Undefined, and as the last choice for glyph transparency.
    /// </summary>
    public GDIBitmap ImageFile1
    {
      get { return (_imageFile1); }
      set
      {
        if (_imageFile1 != null) _imageFile1.Dispose();
        _imageFile1 = value; 
      }
    }

    /// <summary>
    /// Same ownership rule. This bitmap is second in the order Initialize checks for glyph
    /// transparency.
    /// </summary>
    public GDIBitmap ImageFile2
    {
      get { return (_imageFile2); }
      set
      {
        if (_imageFile2 != null) _imageFile2.Dispose();
        _imageFile2 = value; 
      }
    }

    public GDIBitmap ImageFile3
    {
      get { return (_imageFile3); }
      set
      {
        if (_imageFile3 != null) _imageFile3.Dispose();
        _imageFile3 = value; 
      }
    }

    public GDIBitmap ImageFile4
    {
      get { return (_imageFile4); }
      set
      {
        if (_imageFile4 != null) _imageFile4.Dispose();
        _imageFile4 = value; 
      }
    }

    public GDIBitmap ImageFile5
    {
      get { return (_imageFile5); }
      set
      {
        if (_imageFile5 != null) _imageFile5.Dispose();
        _imageFile5 = value; 
      }
    }

    /// <summary>
    /// Same ownership rule. Initialize does not examine this bitmap.
    /// </summary>
    public GDIBitmap StockImageFile
    {
      get { return (_stockImageFile); }
      set 
      {
        if (_stockImageFile != null) _stockImageFile.Dispose();
        _stockImageFile = value;
      }
    }

    /// <summary>
    /// Same ownership rule. This bitmap comes first when Initialize looks for glyph transparency.
    /// </summary>
    public GDIBitmap GlyphImageFile
    {
      get { return (_glyphImageFile); }
      set
      {
        if (_glyphImageFile != null) _glyphImageFile.Dispose();
        _glyphImageFile = value; 
      }
    }

    /// <summary>
    /// Only the name is stored. Setting it neither loads nor disposes ImageFile.
    /// </summary>
    public String ImageName
    {
      get { return (_imageName); }
      set { _imageName = value; }
    }

    public String ImageName1
    {
      get { return (_imageName1); }
      set { _imageName1 = value; }
    }

    public String ImageName2
    {
      get { return (_imageName2); }
      set { _imageName2 = value; }
    }

    public String ImageName3
    {
      get { return (_imageName3); }
      set { _imageName3 = value; }
    }

    public String ImageName4
    {
      get { return (_imageName4); }
      set { _imageName4 = value; }
    }

    public String ImageName5
    {
      get { return (_imageName5); }
      set { _imageName5 = value; }
    }

    public String GlyphImageName
    {
      get { return (_glyphImageName); }
      set { _glyphImageName = value; }
    }

    public String StockImageName
    {
      get { return (_stockImageName); }
      set { _stockImageName = value; }
    }

    /// <summary>
    /// Stored as given, with null allowed. Nothing in this class reads it.
    /// </summary>
    public String Text
    {
      get { return (_text); }
      set { _text = value; }
    }

    public PointX Offset
    {
      get { return (_offset); }
      set { _offset = value; }
    }

    public PointX ButtonOffset
    {
      get { return (_buttonOffset); }
      set { _buttonOffset = value; }
    }

    /// <summary>
    /// Initialize treats a non-empty offset, together with a TextShadowColor, as a request for a
    /// Single text shadow.
    /// </summary>
    public PointX TextShadowOffset
    {
      get { return (_textShadowOffset); }
      set { _textShadowOffset = value; }
    }

    public Size MinSize
    {
      get { return (_minSize); }
      set { _minSize = value; }
    }

    public Size MinSize1
    {
      get { return (_minSize1); }
      set { _minSize1 = value; }
    }

    public Size MinSize2
    {
      get { return (_minSize2); }
      set { _minSize2 = value; }
    }

    public Size MinSize3
    {
      get { return (_minSize3); }
      set { _minSize3 = value; }
    }

    public Size MinSize4
    {
      get { return (_minSize4); }
      set { _minSize4 = value; }
    }

    public Size MinSize5
    {
      get { return (_minSize5); }
      set { _minSize5 = value; }
    }

    public Size NormalSize
    {
      get { return (_normalSize); }
      set { _normalSize = value; }
    }

    public Margins SizingMargins
    {
      get { return (_sizingMargins); }
      set { _sizingMargins = value; }
    }

    public Margins ContentMargins
    {
      get { return (_contentMargins); }
      set { _contentMargins = value; }
    }

    public Margins CaptionMargins
    {
      get { return (_captionMargins); }
      set { _captionMargins = value; }
    }

    public GDIColor Color
    {
      get { return (_color); }
      set { _color = value; }
    }

    /// <summary>
    /// An empty value here is one of the conditions that lets Initialize convert a BorderFill part
    /// with an ImageFile into an image background.
    /// </summary>
    public GDIColor BorderColor
    {
      get { return (_borderColor); }
      set { _borderColor = value; }
    }

    public GDIColor FillColor
    {
      get { return (_fillColor); }
      set { _fillColor = value; }
    }

    /// <summary>
    /// Any one of TextColor, BorderColor or FillColor being set makes an otherwise Undefined
    /// background become BorderFill.
    /// </summary>
    public GDIColor TextColor
    {
      get { return (_textColor); }
      set { _textColor = value; }
    }

    public GDIColor DisabledTextColor
    {
      get { return (_disabledTextColor); }
      set { _disabledTextColor = value; }
    }

    /// <summary>
    /// Changing this does not rebuild the brush at once. The next GetBkgrdBrush call notices the
    /// difference and replaces the cached brush.
    /// </summary>
    public GDIColor BackColor
    {
      get { return (_backColor); }
      set { _backColor = value; }
    }

    /// <summary>
    /// Changing this makes the next GetDisabledBkgrdBrush call replace its cached brush.
    /// </summary>
    public GDIColor DisabledBackColor
    {
      get { return (_disabledBackColor); }
      set { _disabledBackColor = value; }
    }

    public GDIColor InactiveBackColor
    {
      get { return (_inactiveBackColor); }
      set { _inactiveBackColor = value; }
    }

    public GDIColor EdgeLightColor
    {
      get { return (_edgeLightColor); }
      set { _edgeLightColor = value; }
    }

    public GDIColor EdgeHighLightColor
    {
      get { return (_edgeHighLightColor); }
      set { _edgeHighLightColor = value; }
    }

    public GDIColor EdgeShadowColor
    {
      get { return (_edgeShadowColor); }
      set { _edgeShadowColor = value; }
    }

    public GDIColor EdgeDkShadowColor
    {
      get { return (_edgeDkShadowColor); }
      set { _edgeDkShadowColor = value; }
    }

    public GDIColor EdgeFillColor
    {
      get { return (_edgeFillColor); }
      set { _edgeFillColor = value; }
    }

    /// <summary>
    /// Initialize may overwrite this from the background image: it becomes Empty for translucent
    /// images and Transparent for transparent ones.
    /// </summary>
    public GDIColor TransparentColor
    {
      get { return (_transparentColor); }
      set { _transparentColor = value; }
    }

    public GDIColor GradientColor1
    {
      get { return (_gradientColor1); }
      set { _gradientColor1 = value; }
    }

    public GDIColor GradientColor2
    {
      get { return (_gradientColor2); }
      set { _gradientColor2 = value; }
    }

    public GDIColor GradientColor3
    {
      get { return (_gradientColor3); }
      set { _gradientColor3 = value; }
    }

    public GDIColor GradientColor4
    {
      get { return (_gradientColor4); }
      set { _gradientColor4 = value; }
    }

    public GDIColor GradientColor5
    {
      get { return (_gradientColor5); }
      set { _gradientColor5 = value; }
    }

    public GDIColor ShadowColor
    {
      get { return (_shadowColor); }
      set { _shadowColor = value; }
    }

    public GDIColor GlowColor
    {
      get { return (_glowColor); }
      set { _glowColor = value; }
    }

    public GDIColor TextBorderColor
    {
      get { return (_textBorderColor); }
      set { _textBorderColor = value; }
    }

    /// <summary>
    /// Used with TextShadowOffset by Initialize to decide whether a Single shadow is applied.
    /// </summary>
    public GDIColor TextShadowColor
    {
      get { return (_textShadowColor); }
      set { _textShadowColor = value; }
    }

    public GDIColor GlyphTextColor
    {
      get { return (_glyphTextColor); }
      set { _glyphTextColor = value; }
    }

    /// <summary>
    /// Initialize may overwrite this from the glyph image, following the same rules as
    /// TransparentColor.
    /// </summary>
    public GDIColor GlyphTransparentColor
    {
      get { return (_glyphTransparentColor); }
      set { _glyphTransparentColor = value; }
    }

    public GDIColor FillColorHint
    {
      get { return (_fillColorHint); }
      set { _fillColorHint = value; }
    }

    public GDIColor BorderColorHint
    {
      get { return (_borderColorHint); }
      set { _borderColorHint = value; }
    }

    public GDIColor AccentColorHint
    {
      get { return (_accentColorHint); }
      set { _accentColorHint = value; }
    }

    /// <summary>
    /// A value assigned before Initialize is only a starting point, because Initialize may change
    /// it to ImageFile, BorderFill or Undefined.
    /// </summary>
    public BkgrdType BgType
    {
      get { return _bgType; }
      set { _bgType = value; }
    }

    public BorderType BorderType
    {
      get { return _borderType; }
      set { _borderType = value; }
    }

    public FillType FillType
    {
      get { return _fillType; }
      set { _fillType = value; }
    }

    /// <summary>
    /// Initialize sets Stretch only when this is Undefined and the background is an image file.
    /// </summary>
    public SizingType SizingType
    {
      get { return _sizingType; }
      set { _sizingType = value; }
    }

    public HorzAlign HAlign
    {
      get { return _hAlign; }
      set { _hAlign = value; }
    }

    public ContentAlign ContentAlign
    {
      get { return _contentAlign; }
      set { _contentAlign = value; }
    }

    public VertAlign VAlign
    {
      get { return _vAlign; }
      set { _vAlign = value; }
    }

    public OffsetType OffsetType
    {
      get { return _offsetType; }
      set { _offsetType = value; }
    }

    public IconEffect IconEffect
    {
      get { return _iconEffect; }
      set { _iconEffect = value; }
    }

    /// <summary>
    /// After Initialize, any value other than None becomes Single when a shadow colour and offset
    /// are both present.
    /// </summary>
    public TextShadowType TextShadowType
    {
      get { return _textShadowType; }
      set { _textShadowType = value; }
    }

    /// <summary>
    /// Initialize sets Horizontal only when this is Undefined and the background is an image file.
    /// </summary>
    public ImageLayout ImageLayout
    {
      get { return _imageLayout; }
      set { _imageLayout = value; }
    }

    /// <summary>
    /// While this is Undefined, Initialize may use ImageFile1 for background transparency. Any
    /// other value reserves ImageFile1 for glyph transparency only.
    /// </summary>
    public GlyphType GlyphType
    {
      get { return _glyphType; }
      set { _glyphType = value; }
    }

    public ImageSelectType ImageSelectType
    {
      get { return _imageSelectType; }
      set { _imageSelectType = value; }
    }
    public GlyphFontSizingType GlyphFontSizingType
    {
      get { return _glyphFontSizingType; }
      set { _glyphFontSizingType = value; }
    }
    /// <summary>
    /// Like most of the enum settings, this starts as Undefined, and Initialize leaves it as
    /// loaded.
    /// </summary>
    public TrueSizeScalingType TrueSizeScalingType
    {
      get { return _trueSizeScalingType; }
      set { _trueSizeScalingType = value; }
    }
  }
  #endregion
}
