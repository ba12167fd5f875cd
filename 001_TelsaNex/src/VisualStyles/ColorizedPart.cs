/*
 * Wraps one theme part for colorization. At construction it keeps Clone backups of the part's
 * images and reads its colors. Every later Colorize rebuilds the part's live images and colors
 * from those backups using the current hue, saturation and brightness. Three flags record which
 * category has changed since the last save (colors, images or glyphs), and ApplyChanges writes
 * just those into the part's section of the theme file and the image folder, then clears them.
 * Reset and the private reset methods put the backups back into the part, while Refresh replaces a
 * backup after the part was edited elsewhere.
 */
using System;
using System.IO;
using System.ComponentModel;
using TelsaNex.Drawing;

namespace TelsaNex.VisualStyles
{

    internal sealed partial class VisualStyleColorizer
    {

        /// <summary>
        /// IColorizedObject for a single VisualStylePart; the colorizer creates one for each valid
        /// part. Whether ImageFile1 to ImageFile5 are treated as images or as glyphs depends on the
        /// part's GlyphType.
        /// </summary>
        internal sealed class ColorizedPart : IColorizedObject
        {

            #region Member Variables

            /// <summary>
            /// Set after the backups are disposed, so a repeated Dispose does nothing.
            /// </summary>
            private bool _disposed;

            // Parent Element
            private VisualStylePart _part;

            // Element Images
            private GDIBitmap _image;
            /// <summary>
            /// Like _image, these back up ImageFile1 to ImageFile5. They are the source every
            /// Colorize starts from and what the resets copy back.
            /// </summary>
            private GDIBitmap _image1;
            private GDIBitmap _image2;
            private GDIBitmap _image3;
            private GDIBitmap _image4;
            private GDIBitmap _image5;
            /// <summary>
            /// Backup of StockImageFile, colorized together with ImageFile under the images
            /// category.
            /// </summary>
            private GDIBitmap _stockImage;
            /// <summary>
            /// Backup of GlyphImageFile. When it exists, glyph colorizing uses only this image, and
            /// ImageFile1 to ImageFile5 are left to the images category.
            /// </summary>
            private GDIBitmap _glyphImage;

            // Element Colors
            private GDIColor _textColor;
            /// <summary>
            /// Like _textColor, these hold the part's colors as read in the constructor or by
            /// Refresh. ColorizeColors always derives from them, never from the part's current
            /// colors.
            /// </summary>
            private GDIColor _fillColor;
            private GDIColor _borderColor;
            private GDIColor _backColor;
            private GDIColor _textShadowColor;
            private GDIColor _disabledBackColor;
            private GDIColor _disabledTextColor;
            
            // Color Settings
            private int _hue;
            private int _saturation;
            private int _brightness;
            /// <summary>
            /// _colorized and _locked gate Colorize; both start false, so nothing changes until
            /// Colorized is set from outside.
            /// </summary>
            private bool _colorized;
            private bool _locked;
            private bool _updateImages;
            private bool _updateGlyphs;
            private bool _updateColors;
            private bool _colorizeGrayScale;
            /// <summary>
            /// The three modified flags are set by the Colorize helpers and cleared by ApplyChanges
            /// or by the matching reset; IsModified is their OR.
            /// </summary>
            private bool _colorsModified;
            private bool _imagesModified;
            private bool _glyphsModified;
            /// <summary>
            /// Passed through to Imaging.AdjustLevels; ApplyLevels sets it false and AdjustLevels
            /// sets it true.
            /// </summary>
            private bool _shiftHue;

            #endregion

            #region Construction

            /// <summary>
            /// Initializes a new instance of the ColorizedPart class with the specified 
            /// element instance.
            /// </summary>
            public ColorizedPart(VisualStyleElement element) : this(element.Element) { }

            /// <summary>
            /// Initializes a new instance of the ColorizedPart class with the specified 
            /// part instance.
            /// </summary>
            public ColorizedPart(VisualStylePart part)
            {
                _part = part;

                // Every category starts enabled and ShiftHueValues starts true, but the part is
                // neither colorized nor locked.
                _locked = false;
                _colorized = false;
                _updateImages = true;
                _updateGlyphs = true;
                _updateColors = true;
                _shiftHue = true;
                _colorizeGrayScale = false;

                // Backup individual images
                if (part.ImageFile != null)
                {
                    // Each present image is cloned as a backup; a null image leaves its backup
                    // null, and later code checks for that before using it.
                    _image = (GDIBitmap)part.ImageFile.Clone();
                }

                if (part.ImageFile1 != null)
                {
                    _image1 = (GDIBitmap)part.ImageFile1.Clone();
                }

                if (part.ImageFile2 != null)
                {
                    _image2 = (GDIBitmap)part.ImageFile2.Clone();
                }

                if (part.ImageFile3 != null)
                {
                    _image3 = (GDIBitmap)part.ImageFile3.Clone();
                }

                if (part.ImageFile4 != null)
                {
                    _image4 = (GDIBitmap)part.ImageFile4.Clone();
                }

                if (part.ImageFile5 != null)
                {
                    _image5 = (GDIBitmap)part.ImageFile5.Clone();
                }

                if (part.StockImageFile != null)
                {
                    _stockImage = (GDIBitmap)part.StockImageFile.Clone();
                }

                if (part.GlyphImageFile != null)
                {
                    _glyphImage = (GDIBitmap)part.GlyphImageFile.Clone();
                }

                // Backup colors
                _textColor = part.TextColor;
                // Colors are read as they stand, empty ones included; ApplyChanges later skips
                // empty colors when writing.
                _fillColor = part.FillColor;
                _borderColor = part.BorderColor;
                _backColor = part.BackColor;
                _disabledBackColor = part.DisabledBackColor;
                _disabledTextColor = part.DisabledTextColor;
                _textShadowColor = part.TextShadowColor;
            }

            /// <summary>
            /// Release unmanaged resources and perform other cleanup operations before 
            /// garbage collection.
            /// </summary>
            ~ColorizedPart()
            {
                // The finalizer passes false, which skips all cleanup in Dispose(bool).
                Dispose(false);
            }
            #endregion

            #region Public Methods

            /// <summary>
            /// Applies color modifications to the current element instance.
            /// </summary>
            public void Colorize()
            {
                // Does nothing unless the part is Colorized and not Locked. With all three levels
                // zero it also does nothing, which leaves the part at its last colorized state
                // rather than restoring it.
                if (_colorized && !_locked)
                {
                    if (_hue != 0 || _saturation != 0 || _brightness != 0)
                    {
                        // Each category runs only while its update flag is on; a category switched
                        // off was already restored by its setter. For example, with UpdateGlyphs
                        // false and hue 40, images and colors are recolored while glyphs stay as
                        // their backups.
                        if (_updateImages) ColorizeImages();
                        if (_updateGlyphs) ColorizeGlyphs();
                        if (_updateColors) ColorizeColors();
                    }
                }
            }

            /// <summary>
            /// Resets modifications to the current element instance.
            /// </summary>
            public void Reset()
            {
                // A locked part keeps its current look, its levels and its modified flags.
                if (!_locked)
                {
                    // Each live image is restored from its backup through Copy, and only when both
                    // the live image and the backup exist.
                    if (_part.ImageFile != null && _image != null)
                        _part.ImageFile.Copy(_image);

                    if (_part.ImageFile1 != null && _image1 != null)
                        _part.ImageFile1.Copy(_image1);

                    if (_part.ImageFile2 != null && _image2 != null)
                        _part.ImageFile2.Copy(_image2);

                    if (_part.ImageFile3 != null && _image3 != null)
                        _part.ImageFile3.Copy(_image3);

                    if (_part.ImageFile4 != null && _image4 != null)
                        _part.ImageFile4.Copy(_image4);

                    if (_part.ImageFile5 != null && _image5 != null)
                        _part.ImageFile5.Copy(_image5);

                    if (_part.StockImageFile != null && _stockImage != null)
                        _part.StockImageFile.Copy(_stockImage);

                    if (_part.GlyphImageFile != null && _glyphImage != null)
                        _part.GlyphImageFile.Copy(_glyphImage);

                    _part.TextColor = _textColor;
                    _part.TextShadowColor = _textShadowColor;
                    _part.BorderColor = _borderColor;
                    _part.FillColor = _fillColor;
                    _part.BackColor = _backColor;
                    _part.DisabledBackColor = _disabledBackColor;
                    _part.DisabledTextColor = _disabledTextColor;

                    // With the levels at zero, a later Colorize does nothing until new levels
                    // arrive. Clearing the flags stops ApplyChanges from writing this part.
                    _hue = 0;
                    _saturation = 0;
                    _brightness = 0;
                    _colorsModified = false;
                    _imagesModified = false;
                    _glyphsModified = false;
                }
            }

            /// <summary>
            /// Refresh object properties after reset to actual properties.
            /// </summary>
            public void Refresh(string schema)
            {
                // Replaces one backup with the part's current value, so later Colorize and Reset
                // start from an edit made elsewhere. The match is case-sensitive against the
                // upper-case names below; any other name changes nothing.
                switch (schema)
                {
                    case "TEXTCOLOR":
                        _textColor = _part.TextColor;
                        break;
                    case "TEXTSHADOWCOLOR":
                        _textShadowColor = _part.TextShadowColor;
                        break;
                    case "BORDERCOLOR":
                        _borderColor = _part.BorderColor;
                        break;
                    case "FILLCOLOR":
                        _fillColor = _part.FillColor;
                        break;
                    case "BACKCOLOR":
                        _backColor = _part.BackColor;
                        break;
                    case "IMAGEFILE":
                        // The old backup is disposed before the new clone takes its place. If the
                        // part's image is now null, the backup stays null, and Colorize and Reset
                        // skip that image.
                        if (_image != null)
                        {
                            _image.Dispose(false);
                            _image = null;
                        }

                        if (_part.ImageFile != null)
                            _image = (GDIBitmap)_part.ImageFile.Clone();
                        break;
                    case "IMAGEFILE1":
                        if (_image1 != null)
                        {
                            _image1.Dispose(false);
                            _image1 = null;
                        }

                        if (_part.ImageFile1 != null)
                            _image1 = (GDIBitmap)_part.ImageFile1.Clone();
                        break;
                    case "IMAGEFILE2":
                        if (_image2 != null)
                        {
                            _image2.Dispose(false);
                            _image2 = null;
                        }

                        if (_part.ImageFile2 != null)
                            _image2 = (GDIBitmap)_part.ImageFile2.Clone();
                        break;
                    case "IMAGEFILE3":
                        if (_image3 != null)
                        {
                            _image3.Dispose(false);
                            _image3 = null;
                        }

                        if (_part.ImageFile3 != null)
                            _image3 = (GDIBitmap)_part.ImageFile3.Clone();
                        break;
                    case "IMAGEFILE4":
                        if (_image4 != null)
                        {
                            _image4.Dispose(false);
                            _image4 = null;
                        }

                        if (_part.ImageFile4 != null)
                            _image4 = (GDIBitmap)_part.ImageFile4.Clone();
                        break;
                    case "IMAGEFILE5":
                        if (_image5 != null)
                        {
                            _image5.Dispose(false);
                            _image5 = null;
                        }

                        if (_part.ImageFile5 != null)
                            _image5 = (GDIBitmap)_part.ImageFile5.Clone();
                        break;
                    case "GLYPHIMAGEFILE":
                        if (_glyphImage != null)
                        {
                            _glyphImage.Dispose(false);
                            _glyphImage = null;
                        }

                        if (_part.GlyphImageFile != null)
                            _glyphImage = (GDIBitmap)_part.GlyphImageFile.Clone();
                        break;
                        
                    // The stock image follows the same dispose-then-clone pattern as the other
                    // images.
                    case "STOCKIMAGEFILE":
                        if (_stockImage != null)
                        {
                            _stockImage.Dispose(false);
                            _stockImage = null;
                        }
                        
                        if (_part.StockImageFile != null)
                            _stockImage = (GDIBitmap)_part.StockImageFile.Clone();
                        break;
                }
            }

            /// <summary>
            /// Applies color modification changes
            /// </summary>
            public void ApplyChanges(VisualStyleFile file, string imagePath)
            {
                // Looks up the theme-file section named by the part's Schema; every color below is
                // written into it.
                ThemePropertyCollection section = file.Sections[_part.Schema];

                byte[] buffer;

                // Each non-empty part color is written as text from Convert.ToString; an empty
                // color leaves whatever the section already holds for that key.
                if (_colorsModified)
                {
                    if (!_part.TextColor.IsEmpty)
                        section["TextColor"] = Convert.ToString(_part.TextColor);

                    if (!_part.TextShadowColor.IsEmpty)
                        section["TextShadowColor"] = Convert.ToString(_part.TextShadowColor);

                    if (!_part.BorderColor.IsEmpty)
                        section["BorderColor"] = Convert.ToString(_part.BorderColor);

                    if (!_part.FillColor.IsEmpty)
                        section["FillColor"] = Convert.ToString(_part.FillColor);

                    if (!_part.BackColor.IsEmpty)
                        section["BackColor"] = Convert.ToString(_part.BackColor);

                    if (!_part.DisabledBackColor.IsEmpty)
                        section["DisabledBackColor"] = Convert.ToString(_part.DisabledBackColor);

                    if (!_part.DisabledTextColor.IsEmpty)
                        section["DisabledTextColor"] = Convert.ToString(_part.DisabledTextColor);

                    _colorsModified = false;
                }

                // ImageFile and StockImageFile go to disk and into file.Images under the same
                // name. The disk path joins imagePath and the name by plain concatenation, so
                // imagePath must end with a separator.
                if (_imagesModified)
                {
                    if (_part.ImageFile != null)
                    {
                        buffer = Convert.ToArray(_part.ImageFile);

                        File.WriteAllBytes(imagePath + _part.ImageName, buffer);

                        // The theme file receives the same bytes just written to disk, as the text
                        // from Convert.ToBase64String.
                        file.Images[_part.ImageName] = Convert.ToBase64String(buffer);
                    } 

                    if (_part.StockImageFile != null)
                    {
                        buffer = Convert.ToArray(_part.StockImageFile);

                        File.WriteAllBytes(imagePath + _part.StockImageName, buffer);

                        file.Images[_part.StockImageName] = Convert.ToBase64String(buffer);
                    }

                    _imagesModified = false;
                }

                // GlyphImageFile is a glyph, and ImageFile1 to ImageFile5 are glyphs for ImageGlyph
                // parts but images otherwise. ColorizeImages marks the latter only in
                // _imagesModified, so the second test makes them save whenever this part is saved;
                // the colorizer calls this method only while IsModified is true.
                if (_glyphsModified || _part.GlyphType != GlyphType.ImageGlyph)
                {
                    if (_part.GlyphImageFile != null)
                    {
                        buffer = Convert.ToArray(_part.GlyphImageFile);

                        File.WriteAllBytes(imagePath + _part.GlyphImageName, buffer);

                        file.Images[_part.GlyphImageName] = Convert.ToBase64String(buffer);
                    }

                    if (_part.ImageFile1 != null)
                    {
                        buffer = Convert.ToArray(_part.ImageFile1);

                        File.WriteAllBytes(imagePath + _part.ImageName1, buffer);

                        file.Images[_part.ImageName1] = Convert.ToBase64String(buffer);
                    }

                    if (_part.ImageFile2 != null)
                    {
                        buffer = Convert.ToArray(_part.ImageFile2);

                        File.WriteAllBytes(imagePath + _part.ImageName2, buffer);

                        file.Images[_part.ImageName2] = Convert.ToBase64String(buffer);
                    }

                    if (_part.ImageFile3 != null)
                    {
                        buffer = Convert.ToArray(_part.ImageFile3);

                        File.WriteAllBytes(imagePath + _part.ImageName3, buffer);

                        file.Images[_part.ImageName3] = Convert.ToBase64String(buffer);
                    }

                    if (_part.ImageFile4 != null)
                    {
                        buffer = Convert.ToArray(_part.ImageFile4);

                        File.WriteAllBytes(imagePath + _part.ImageName4, buffer);

                        file.Images[_part.ImageName4] = Convert.ToBase64String(buffer);
                    }

                    if (_part.ImageFile5 != null)
                    {
                        buffer = Convert.ToArray(_part.ImageFile5);

                        File.WriteAllBytes(imagePath + _part.ImageName5, buffer);

                        file.Images[_part.ImageName5] = Convert.ToBase64String(buffer);
                    }

                    // Cleared even for parts that are not ImageGlyph, where the images block above
                    // did the colorizing.
                    _glyphsModified = false;
                }
            }
            #endregion

            #region Properties

            public bool Colorized
            {
                get { return _colorized; }
                set { _colorized = value; }
            }

            /// <summary>
            /// Read by Colorize, Reset and the update setters; setting it changes nothing by
            /// itself.
            /// </summary>
            public bool Locked
            {
                get { return _locked; }
                set { _locked = value; }
            }

            /// <summary>
            /// Stored without a range check; the value reaches Imaging.AdjustLevels on the next
            /// Colorize.
            /// </summary>
            public int Hue
            {
                get { return _hue; }
                set { _hue = value; }
            }

            public int Saturation
            {
                get { return _saturation; }
                set { _saturation = value; }
            }

            public int Brightness
            {
                get { return _brightness; }
                set { _brightness = value; }
            }

            /// <summary>
            /// Passed unchanged to Imaging.AdjustLevels for every image and color.
            /// </summary>
            public bool ColorizeGrayScale
            {
                get { return _colorizeGrayScale; }
                set { _colorizeGrayScale = value; }
            }

            public bool ShiftHueValues
            {
                get { return _shiftHue; }
                set { _shiftHue = value; }
            }

            public bool UpdateImages
            {
                get
                {
                    return _updateImages;
                }
                set
                {
                    // Only a real change does anything. Switching off restores the images from
                    // their backups unless the part is locked; switching on waits for the next
                    // Colorize.
                    if (value != _updateImages)
                    {
                        _updateImages = value;

                        if (!_updateImages && !_locked)
                            ResetImages();
                    }
                }
            } 

            public bool UpdateGlyphs
            {
                get
                {
                    return _updateGlyphs;
                }
                set
                {
                    // Switching off restores the glyph images unless locked; switching on waits
                    // for the next Colorize.
                    if (value != _updateGlyphs)
                    {
                        _updateGlyphs = value;

                        if (!_updateGlyphs && !_locked)
                            ResetGlyphs();
                    }
                }
            }

            public bool UpdateColors
            {
                get
                {
                    return _updateColors;
                }
                set
                {
                    // Switching off restores all seven colors unless locked; switching on waits
                    // for the next Colorize.
                    if (value != _updateColors)
                    {
                        _updateColors = value;

                        if (!_updateColors && !_locked)
                            ResetColors();
                    }
                }
            }

            /// <summary>
            /// True while any category holds changes that ApplyChanges has not yet written.
            /// </summary>
            public bool IsModified
            {
                get { return _colorsModified || _imagesModified || _glyphsModified; }
            }

            #endregion

            #region Dispose Methods

            /// <summary>
            /// Releases all resources used by this ColorizedPart
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            internal void Dispose(bool disposing)
            {
                // Disposes only the backups; the live images held by _part are not disposed here.
                if (disposing && !_disposed)
                {
                    // Dispose backup images
                    if (_image != null) _image.Dispose(false);
                    if (_image1 != null) _image1.Dispose(false);
                    if (_image2 != null) _image2.Dispose(false);
                    if (_image3 != null) _image3.Dispose(false);
                    if (_image4 != null) _image4.Dispose(false);
                    if (_image5 != null) _image5.Dispose(false);
                    if (_stockImage != null) _stockImage.Dispose(false);
                    if (_glyphImage != null) _glyphImage.Dispose(false);

                    _part = null;
                    _image = null;
                    _image1 = null;
                    _image2 = null;
                    _image3 = null;
                    _image4 = null;
                    _image5 = null;
                    _glyphImage = null;
                    _stockImage = null;
                    _disposed = true;
                }
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Gets a string that represents the current element instance.
            /// </summary>
            public override string ToString()
            {
                // Title-cases the schema, so BUTTON becomes Button; Schema must be non-empty, or
                // indexing its first character throws.
                return string.Format("{0}{1}", char.ToUpperInvariant(_part.Schema[0]), _part.Schema.Substring(1).ToLowerInvariant());
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Each present backup is passed with its live image and the part's TransparentColor to
            /// Imaging.AdjustLevels. ImageFile1 to ImageFile5 are included only when GlyphType is
            /// not ImageGlyph, because ColorizeGlyphs handles them otherwise. _imagesModified is
            /// set even when no image exists.
            /// </summary>
            private void ColorizeImages()
            {
                if (_image != null)
                    Imaging.AdjustLevels(_image, _part.ImageFile, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                // Colorize stock image
                if (_stockImage != null)
                    Imaging.AdjustLevels(_stockImage, _part.StockImageFile, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                if (_part.GlyphType != GlyphType.ImageGlyph)
                {
                    if (_image1 != null)
                        Imaging.AdjustLevels(_image1, _part.ImageFile1, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image2 != null)
                        Imaging.AdjustLevels(_image2, _part.ImageFile2, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image3 != null)
                        Imaging.AdjustLevels(_image3, _part.ImageFile3, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image4 != null)
                        Imaging.AdjustLevels(_image4, _part.ImageFile4, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image5 != null)
                        Imaging.AdjustLevels(_image5, _part.ImageFile5, _part.TransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                }

                // Update modified flag
                _imagesModified = true;
            }

            /// <summary>
            /// A dedicated glyph image takes priority. Only without one do ImageGlyph parts recolor
            /// ImageFile1 to ImageFile5 here, and both paths use GlyphTransparentColor instead of
            /// TransparentColor. Parts with neither still get _glyphsModified set.
            /// </summary>
            private void ColorizeGlyphs()
            {
                if (_glyphImage != null)
                {
                    Imaging.AdjustLevels(_glyphImage, _part.GlyphImageFile, _part.GlyphTransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                }
                else if (_part.GlyphType == GlyphType.ImageGlyph)
                {
                    if (_image1 != null)
                        Imaging.AdjustLevels(_image1, _part.ImageFile1, _part.GlyphTransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image2 != null)
                        Imaging.AdjustLevels(_image2, _part.ImageFile2, _part.GlyphTransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image3 != null)
                        Imaging.AdjustLevels(_image3, _part.ImageFile3, _part.GlyphTransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image4 != null)
                        Imaging.AdjustLevels(_image4, _part.ImageFile4, _part.GlyphTransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                    if (_image5 != null)
                        Imaging.AdjustLevels(_image5, _part.ImageFile5, _part.GlyphTransparentColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                }

                _glyphsModified = true;
            }

            /// <summary>
            /// Every color, empty ones included, is recomputed from its backup, so levels never
            /// stack. For example, hue 30 and then hue 50 gives AdjustLevels(backup, 50, …), not a
            /// second shift on top of the first.
            /// </summary>
            private void ColorizeColors()
            {
                _part.TextColor = Imaging.AdjustLevels(_textColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                _part.BorderColor = Imaging.AdjustLevels(_borderColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                _part.FillColor = Imaging.AdjustLevels(_fillColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                _part.BackColor = Imaging.AdjustLevels(_backColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                _part.DisabledBackColor = Imaging.AdjustLevels(_disabledBackColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                _part.TextShadowColor = Imaging.AdjustLevels(_textShadowColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                _part.DisabledTextColor = Imaging.AdjustLevels(_disabledTextColor, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                _colorsModified = true;
            }

            /// <summary>
            /// Undoes what ColorizeImages touches, with the same GlyphType split; it is called from
            /// the UpdateImages setter.
            /// </summary>
            private void ResetImages()
            {
                if (_part.ImageFile != null)
                    _part.ImageFile.Copy(_image);

                if (_part.StockImageFile != null)
                    _part.StockImageFile.Copy(_stockImage);

                // Part returns the same _part, so this follows the test in ColorizeImages.
                if (Part.GlyphType != GlyphType.ImageGlyph)
                {
                    if (_part.ImageFile1 != null)
                        _part.ImageFile1.Copy(_image1);

                    if (_part.ImageFile2 != null)
                        _part.ImageFile2.Copy(_image2);

                    if (_part.ImageFile3 != null)
                        _part.ImageFile3.Copy(_image3);

                    if (_part.ImageFile4 != null)
                        _part.ImageFile4.Copy(_image4);

                    if (_part.ImageFile5 != null)
                        _part.ImageFile5.Copy(_image5);
                }

                _imagesModified = false;
            }

            /// <summary>
            /// Follows ColorizeGlyphs: it restores the dedicated glyph image if the part has one,
            /// otherwise ImageFile1 to ImageFile5 for ImageGlyph parts.
            /// </summary>
            private void ResetGlyphs()
            {
                if (_part.GlyphImageFile != null)
                {
                    _part.GlyphImageFile.Copy(_glyphImage);
                }
                else if (_part.GlyphType == GlyphType.ImageGlyph)
                {
                    if (_part.ImageFile1 != null)
                        _part.ImageFile1.Copy(_image1);

                    if (_part.ImageFile2 != null)
                        _part.ImageFile2.Copy(_image2);

                    if (_part.ImageFile3 != null)
                        _part.ImageFile3.Copy(_image3);

                    if (_part.ImageFile4 != null)
                        _part.ImageFile4.Copy(_image4);

                    if (_part.ImageFile5 != null)
                        _part.ImageFile5.Copy(_image5);
                }

                _glyphsModified = false;
            }

            /// <summary>
            /// Restores all seven colors from their backups, the two disabled colors included, and
            /// is called from the UpdateColors setter.
            /// </summary>
            private void ResetColors()
            {
                _part.TextColor = _textColor;
                _part.TextShadowColor = _textShadowColor;
                _part.BorderColor = _borderColor;
                _part.FillColor = _fillColor;
                _part.BackColor = _backColor;
                _part.DisabledBackColor = _disabledBackColor;
                _part.DisabledTextColor = _disabledTextColor;

                _colorsModified = false;
            }
            #endregion

            #region Internal Properties

            /// <summary>
            /// Hidden from property grids; gives code in this assembly the wrapped part.
            /// </summary>
            [Browsable(false)]
            internal VisualStylePart Part
            {
                get { return _part; }
            }

            #endregion

        }

    }

}
