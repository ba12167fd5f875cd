/*
 * Colorizes the theme's system colors as one unit. It keeps the 32 colors read from the metrics
 * object as backups, rebuilds every one from its backup on Colorize, and writes the results into
 * the SYSMETRICS section on ApplyChanges. It has no images or glyphs, so those update flags are
 * fixed at false and only UpdateColors matters. Reset puts the backups back into the metrics and
 * zeroes the levels. Refresh re-reads all backups after the metrics were edited elsewhere.
 */
using System;
using System.ComponentModel;

using TelsaNex.Drawing;

namespace TelsaNex.VisualStyles
{
    internal sealed partial class VisualStyleColorizer
    {

        /// <summary>
        /// IColorizedObject for the skin's VisualStyleMetrics; unlike ColorizedPart it holds no
        /// bitmaps, so disposing it only drops its reference.
        /// </summary>
        internal sealed class ColorizedMetrics : IColorizedObject
        {

            #region Member Variables

            /// <summary>
            /// Set after the first explicit Dispose so later calls do nothing.
            /// </summary>
            private bool _disposed;
            /// <summary>
            /// The live metrics object that Colorize and Reset write into and ApplyChanges reads
            /// from.
            /// </summary>
            private VisualStyleMetrics _metrics;

            /// <summary>
            /// One backup for each system color, in the same order as the metrics properties.
            /// Colorize derives every value from these, never from the current metrics.
            /// </summary>
            private GDIColor _scrollBar;
            private GDIColor _background;
            private GDIColor _activeCaption;
            private GDIColor _inActiveCaption;
            private GDIColor _menu;
            private GDIColor _window;
            private GDIColor _windowFrame;
            private GDIColor _menuText;
            private GDIColor _windowText;
            private GDIColor _captionText;
            private GDIColor _activeBorder;
            private GDIColor _inActiveBorder;
            private GDIColor _appWorkspace;
            private GDIColor _highLight;
            private GDIColor _highLightText;
            private GDIColor _buttonFace;
            private GDIColor _btnShadow;
            private GDIColor _grayText;
            private GDIColor _btnText;
            private GDIColor _inActiveCaptionText;
            private GDIColor _buttonHighLight;
            private GDIColor _darkShadow3D;
            private GDIColor _light3D;
            private GDIColor _infoText;
            private GDIColor _infoBk;
            private GDIColor _buttonAlternateFace;
            private GDIColor _hotTracking;
            private GDIColor _gradientActiveCaption;
            private GDIColor _gradientInActiveCaption;
            private GDIColor _menuHiLight;
            private GDIColor _menuBar;
            /// <summary>
            /// Backup for the metrics' FixedSingle color, despite its name.
            /// </summary>
            private GDIColor _controlBorder;

            /// <summary>
            /// Levels used by the next Colorize; Reset sets all three back to zero.
            /// </summary>
            private int _hue;
            private int _saturation;
            private int _brightness;
            /// <summary>
            /// Read only by Colorize; unlike ColorizedPart, Reset and UpdateColors do not consult
            /// it.
            /// </summary>
            private bool _locked;
            private bool _colorized;
            private bool _colorizeGrayScale;
            private bool _updateColors;
            /// <summary>
            /// Set by Colorize, cleared by Reset and ApplyChanges; it is all that IsModified
            /// reports.
            /// </summary>
            private bool _colorsModified;
            /// <summary>
            /// Not assigned in the constructor, so it starts false, whereas ColorizedPart starts
            /// with true; ApplyLevels and AdjustLevels set it explicitly.
            /// </summary>
            private bool _shiftHue;

            #endregion

            #region Construction

            public ColorizedMetrics(VisualStyleMetrics metrics)
            {
                // Starts uncolorized and unlocked with colors enabled; Colorize does nothing until
                // Colorized is set from outside.
                _locked = false;
                _colorized = false;
                _colorizeGrayScale = false;
                _updateColors = true;

                _metrics = metrics;

                // Backups are taken from the metrics as they stand, empty colors included;
                // ApplyChanges skips empty ones when writing.
                _scrollBar = metrics.ScrollBar;
                _background = metrics.Background;
                _activeCaption = metrics.ActiveCaption;
                _inActiveCaption = metrics.InActiveCaption;
                _menu = metrics.Menu;
                _window = metrics.Window;
                _windowFrame = metrics.WindowFrame;
                _menuText = metrics.MenuText;
                _windowText = metrics.WindowText;
                _captionText = metrics.CaptionText;
                _activeBorder = metrics.ActiveBorder;
                _inActiveBorder = metrics.InActiveBorder;
                _appWorkspace = metrics.AppWorkspace;
                _highLight = metrics.HighLight;
                _highLightText = metrics.HighLightText;
                _buttonFace = metrics.ButtonFace;
                _btnShadow = metrics.BtnShadow;
                _grayText = metrics.GrayText;
                _btnText = metrics.BtnText;
                _inActiveCaptionText = metrics.InActiveCaptionText;
                _buttonHighLight = metrics.ButtonHighLight;
                _darkShadow3D = metrics.DarkShadow3D;
                _light3D = metrics.Light3D;
                _infoText = metrics.InfoText;
                _infoBk = metrics.InfoBk;
                _buttonAlternateFace = metrics.ButtonAlternateFace;
                _hotTracking = metrics.HotTracking;
                _gradientActiveCaption = metrics.GradientActiveCaption;
                _gradientInActiveCaption = metrics.GradientInActiveCaption;
                _menuHiLight = metrics.MenuHiLight;
                _menuBar = metrics.MenuBar;
                // FixedSingle is backed up into _controlBorder, which Colorize and Reset use for
                // it.
                _controlBorder = metrics.FixedSingle;
            }

            /// <summary>
            /// Release unmanaged resources and perform other cleanup operations before 
            /// garbage collection.
            /// </summary>
            ~ColorizedMetrics()
            {
                // Passes false, which skips all cleanup in Dispose(bool).
                Dispose(false);
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// ReadOnly and Category only affect how a property grid shows this; code can still set
            /// it.
            /// </summary>
            [ReadOnly(true)]
            [Category("Design")]
            public bool Colorized
            {
                get { return _colorized; }
                set { _colorized = value; }
            }

            /// <summary>
            /// Gates Colorize only; Reset and the UpdateColors setter ignore it here.
            /// </summary>
            [Category("Design")]
            public bool Locked
            {
                get { return _locked; }
                set { _locked = value; }
            }

            /// <summary>
            /// Hidden from property grids; the colorizer sets the levels directly.
            /// </summary>
            [Browsable(false)]
            public int Hue
            {
                get { return _hue; }
                set { _hue = value; }
            }

            [Browsable(false)]
            public int Saturation
            {
                get { return _saturation; }
                set { _saturation = value; }
            }

            [Browsable(false)]
            public int Brightness
            {
                get { return _brightness; }
                set { _brightness = value; }
            }

            /// <summary>
            /// Passed to Imaging.AdjustLevels for every system color.
            /// </summary>
            public bool ShiftHueValues
            {
                get { return _shiftHue; }
                set { _shiftHue = value; }
            }

            /// <summary>
            /// Passed to Imaging.AdjustLevels for every system color.
            /// </summary>
            public bool ColorizeGrayScale
            {
                get { return _colorizeGrayScale; }
                set { _colorizeGrayScale = value; }
            }

            public bool UpdateColors
            {
                get
                {
                    return _updateColors;
                }
                set
                {
                    // Switching colors off calls the full Reset, which also zeroes hue, saturation
                    // and brightness. Unlike the part setters it does not check Locked, so even a
                    // locked object is restored.
                    if (value != _updateColors)
                    {
                        _updateColors = value;

                        if (!_updateColors)
                            Reset();
                    }
                }
            }

            /// <summary>
            /// There are no images here: the getter is always false and assignments are ignored, so
            /// the image and glyph switches in ApplySettings do not affect this object.
            /// </summary>
            public bool UpdateImages
            {
                get { return false; }
                set { }
            } 

            /// <summary>
            /// Glyphs likewise do not apply; reads are always false and writes are dropped.
            /// </summary>
            public bool UpdateGlyphs
            {
                get { return false; }
                set { }
            }

            /// <summary>
            /// Only colors can be modified here, so this reports just that flag.
            /// </summary>
            public bool IsModified
            {
                get { return _colorsModified; }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Applies color modification changes
            /// </summary>
            public void ApplyChanges(VisualStyleFile file, string imagePath)
            {
                // Always writes to the SYSMETRICS section, whatever key the colorizer stored this
                // object under.
                ThemePropertyCollection section = file.Sections["SYSMETRICS"];

                // Each non-empty metric is written as text from Convert.ToString; an empty metric
                // leaves the section's existing value for that key.
                if (_colorsModified)
                {
                    if (!_metrics.ScrollBar.IsEmpty)
                        section["Scrollbar"] = Convert.ToString(_metrics.ScrollBar);

                    if (!_metrics.Background.IsEmpty)
                        section["Background"] = Convert.ToString(_metrics.Background);

                    if (!_metrics.ActiveCaption.IsEmpty)
                        section["ActiveCaption"] = Convert.ToString(_metrics.ActiveCaption);

                    if (!_metrics.InActiveCaption.IsEmpty)
                        section["InactiveCaption"] = Convert.ToString(_metrics.InActiveCaption);

                    if (!_metrics.Menu.IsEmpty)
                        section["Menu"] = Convert.ToString(_metrics.Menu);

                    if (!_metrics.Window.IsEmpty)
                        section["Window"] = Convert.ToString(_metrics.Window);

                    if (!_metrics.WindowFrame.IsEmpty)
                        section["WindowFrame"] = Convert.ToString(_metrics.WindowFrame);

                    if (!_metrics.MenuText.IsEmpty)
                        section["MenuText"] = Convert.ToString(_metrics.MenuText);

                    if (!_metrics.WindowText.IsEmpty)
                        section["WindowText"] = Convert.ToString(_metrics.WindowText);

                    if (!_metrics.CaptionText.IsEmpty)
                        section["CaptionText"] = Convert.ToString(_metrics.CaptionText);

                    if (!_metrics.ActiveBorder.IsEmpty)
                        section["ActiveBorder"] = Convert.ToString(_metrics.ActiveBorder);

                    if (!_metrics.InActiveBorder.IsEmpty)
                        section["InactiveBorder"] = Convert.ToString(_metrics.InActiveBorder);

                    if (!_metrics.AppWorkspace.IsEmpty)
                        section["AppWorkSpace"] = Convert.ToString(_metrics.AppWorkspace);

                    if (!_metrics.HighLight.IsEmpty)
                        section["Highlight"] = Convert.ToString(_metrics.HighLight);

                    if (!_metrics.HighLightText.IsEmpty)
                        section["HighlightText"] = Convert.ToString(_metrics.HighLightText);

                    // Several file keys are spelled differently from the properties: ButtonFace
                    // goes to BtnFace, ButtonHighLight to BtnHighLight, DarkShadow3D to DkShadow3D
                    // and MenuHiLight to MenuHilight.
                    if (!_metrics.ButtonFace.IsEmpty)
                        section["BtnFace"] = Convert.ToString(_metrics.ButtonFace);

                    if (!_metrics.BtnShadow.IsEmpty)
                        section["BtnShadow"] = Convert.ToString(_metrics.BtnShadow);

                    if (!_metrics.GrayText.IsEmpty)
                        section["GrayText"] = Convert.ToString(_metrics.GrayText);

                    if (!_metrics.BtnText.IsEmpty)
                        section["BtnText"] = Convert.ToString(_metrics.BtnText);

                    if (!_metrics.InActiveCaptionText.IsEmpty)
                        section["InactiveCaptionText"] = Convert.ToString(_metrics.InActiveCaptionText);

                    if (!_metrics.ButtonHighLight.IsEmpty)
                        section["BtnHighLight"] = Convert.ToString(_metrics.ButtonHighLight);

                    if (!_metrics.DarkShadow3D.IsEmpty)
                        section["DkShadow3D"] = Convert.ToString(_metrics.DarkShadow3D);

                    if (!_metrics.Light3D.IsEmpty)
                        section["Light3D"] = Convert.ToString(_metrics.Light3D);

                    if (!_metrics.InfoText.IsEmpty)
                        section["InfoText"] = Convert.ToString(_metrics.InfoText);

                    if (!_metrics.InfoBk.IsEmpty)
                        section["InfoBk"] = Convert.ToString(_metrics.InfoBk);

                    if (!_metrics.ButtonAlternateFace.IsEmpty)
                        section["ButtonAlternateFace"] = Convert.ToString(_metrics.ButtonAlternateFace);

                    if (!_metrics.HotTracking.IsEmpty)
                        section["HotTracking"] = Convert.ToString(_metrics.HotTracking);

                    if (!_metrics.GradientActiveCaption.IsEmpty)
                        section["GradientActiveCaption"] = Convert.ToString(_metrics.GradientActiveCaption);

                    if (!_metrics.GradientInActiveCaption.IsEmpty)
                        section["GradientInactiveCaption"] = Convert.ToString(_metrics.GradientInActiveCaption);

                    if (!_metrics.MenuHiLight.IsEmpty)
                        section["MenuHilight"] = Convert.ToString(_metrics.MenuHiLight);

                    if (!_metrics.MenuBar.IsEmpty)
                        section["MenuBar"] = Convert.ToString(_metrics.MenuBar);

                    if (!_metrics.FixedSingle.IsEmpty)
                        section["FixedSingle"] = Convert.ToString(_metrics.FixedSingle);

                    // Cleared so the next save writes nothing until Colorize runs again.
                    _colorsModified = false;
                }
            }

            /// <summary>
            /// Restores every metric from its backup and zeroes the levels. It does not look at
            /// Locked, so ResetColorization and switching UpdateColors off restore the system
            /// colors even while locked.
            /// </summary>
            public void Reset()
            {
                _metrics.ScrollBar = _scrollBar;
                _metrics.Background = _background;
                _metrics.ActiveCaption = _activeCaption;
                _metrics.InActiveCaption = _inActiveCaption;
                _metrics.Menu = _menu;
                _metrics.Window = _window;
                _metrics.WindowFrame = _windowFrame;
                _metrics.MenuText = _menuText;
                _metrics.WindowText = _windowText;
                _metrics.CaptionText = _captionText;
                _metrics.ActiveBorder = _activeBorder;
                _metrics.InActiveBorder = _inActiveBorder;
                _metrics.AppWorkspace = _appWorkspace;
                _metrics.HighLight = _highLight;
                _metrics.HighLightText = _highLightText;
                _metrics.ButtonFace = _buttonFace;
                _metrics.BtnShadow = _btnShadow;
                _metrics.GrayText = _grayText;
                _metrics.BtnText = _btnText;
                _metrics.InActiveCaptionText = _inActiveCaptionText;
                _metrics.ButtonHighLight = _buttonHighLight;
                _metrics.DarkShadow3D = _darkShadow3D;
                _metrics.Light3D = _light3D;
                _metrics.InfoText = _infoText;
                _metrics.InfoBk = _infoBk;
                _metrics.ButtonAlternateFace = _buttonAlternateFace;
                _metrics.HotTracking = _hotTracking;
                _metrics.GradientActiveCaption = _gradientActiveCaption;
                _metrics.GradientInActiveCaption = _gradientInActiveCaption;
                _metrics.MenuHiLight = _menuHiLight;
                _metrics.MenuBar = _menuBar;
                // FixedSingle comes back from _controlBorder, matching the constructor.
                _metrics.FixedSingle = _controlBorder;

                // With the levels at zero, Colorize does nothing until new levels are set.
                _hue = 0;
                _saturation = 0;
                _brightness = 0;
                _colorsModified = false;
            }

            /// <summary>
            /// Ignores schema and re-reads all 32 backups, so an edit made directly to the metrics
            /// becomes the baseline for Colorize and Reset. Without this call, the next Colorize
            /// would overwrite such an edit from the old backups.
            /// </summary>
            public void Refresh(string schema)
            {
                _scrollBar = _metrics.ScrollBar;
                _background = _metrics.Background;
                _activeCaption = _metrics.ActiveCaption;
                _inActiveCaption = _metrics.InActiveCaption;
                _menu = _metrics.Menu;
                _window = _metrics.Window;
                _windowFrame = _metrics.WindowFrame;
                _menuText = _metrics.MenuText;
                _windowText = _metrics.WindowText;
                _captionText = _metrics.CaptionText;
                _activeBorder = _metrics.ActiveBorder;
                _inActiveBorder = _metrics.InActiveBorder;
                _appWorkspace = _metrics.AppWorkspace;
                _highLight = _metrics.HighLight;
                _highLightText = _metrics.HighLightText;
                _buttonFace = _metrics.ButtonFace;
                _btnShadow = _metrics.BtnShadow;
                _grayText = _metrics.GrayText;
                _btnText = _metrics.BtnText;
                _inActiveCaptionText = _metrics.InActiveCaptionText;
                _buttonHighLight = _metrics.ButtonHighLight;
                _darkShadow3D = _metrics.DarkShadow3D;
                _light3D = _metrics.Light3D;
                _infoText = _metrics.InfoText;
                _infoBk = _metrics.InfoBk;
                _buttonAlternateFace = _metrics.ButtonAlternateFace;
                _hotTracking = _metrics.HotTracking;
                _gradientActiveCaption = _metrics.GradientActiveCaption;
                _gradientInActiveCaption = _metrics.GradientInActiveCaption;
                _menuHiLight = _metrics.MenuHiLight;
                _menuBar = _metrics.MenuBar;
                _controlBorder = _metrics.FixedSingle;
            }

            /// <summary>
            /// Needs Colorized, not Locked and UpdateColors on. With all three levels zero it
            /// leaves the metrics at their last state instead of restoring them.
            /// </summary>
            public void Colorize()
            {
                if (_colorized && !_locked && _updateColors)
                {
                    if (_hue != 0 || _saturation != 0 || _brightness != 0)
                    {
                        // Each metric is rebuilt from its own backup with the same settings. Hue
                        // 20 followed by hue 35 therefore gives AdjustLevels(backup, 35, …) for
                        // each color, not an adjustment of the hue-20 result.
                        _metrics.ScrollBar = Imaging.AdjustLevels(_scrollBar, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.Background = Imaging.AdjustLevels(_background, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.ActiveCaption = Imaging.AdjustLevels(_activeCaption, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.InActiveCaption = Imaging.AdjustLevels(_inActiveCaption, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.Menu = Imaging.AdjustLevels(_menu, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.Window = Imaging.AdjustLevels(_window, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.WindowFrame = Imaging.AdjustLevels(_windowFrame, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.MenuText = Imaging.AdjustLevels(_menuText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.WindowText = Imaging.AdjustLevels(_windowText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.CaptionText = Imaging.AdjustLevels(_captionText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.ActiveBorder = Imaging.AdjustLevels(_activeBorder, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.InActiveBorder = Imaging.AdjustLevels(_inActiveBorder, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.AppWorkspace = Imaging.AdjustLevels(_appWorkspace, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.HighLight = Imaging.AdjustLevels(_highLight, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.HighLightText = Imaging.AdjustLevels(_highLightText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.ButtonFace = Imaging.AdjustLevels(_buttonFace, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.BtnShadow = Imaging.AdjustLevels(_btnShadow, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.GrayText = Imaging.AdjustLevels(_grayText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.BtnText = Imaging.AdjustLevels(_btnText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.InActiveCaptionText = Imaging.AdjustLevels(_inActiveCaptionText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.ButtonHighLight = Imaging.AdjustLevels(_buttonHighLight, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.DarkShadow3D = Imaging.AdjustLevels(_darkShadow3D, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.Light3D = Imaging.AdjustLevels(_light3D, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.InfoText = Imaging.AdjustLevels(_infoText, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.InfoBk = Imaging.AdjustLevels(_infoBk, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.ButtonAlternateFace = Imaging.AdjustLevels(_buttonAlternateFace, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.HotTracking = Imaging.AdjustLevels(_hotTracking, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.GradientActiveCaption = Imaging.AdjustLevels(_gradientActiveCaption, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.GradientInActiveCaption = Imaging.AdjustLevels(_gradientInActiveCaption, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.MenuHiLight = Imaging.AdjustLevels(_menuHiLight, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        _metrics.MenuBar = Imaging.AdjustLevels(_menuBar, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);
                        // FixedSingle is derived from _controlBorder, its backup.
                        _metrics.FixedSingle = Imaging.AdjustLevels(_controlBorder, _hue, _saturation, _brightness, _colorizeGrayScale, _shiftHue);

                        // Set whenever any level is non-zero, even if the results equal the
                        // previous values.
                        _colorsModified = true;
                    }
                }
            }

            #endregion

            #region Dispose Methods

            /// <summary>
            /// Releases all resources used by this ColorizedMetrics
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            internal void Dispose(bool disposing)
            {
                // Only the explicit path clears the reference; there are no bitmaps to release.
                if (disposing && !_disposed)
                {
                    _metrics = null;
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
                // Fixed display text, because there is no schema to title-case.
                return "System Colors";
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// The same metrics object this instance writes into, not a copy.
            /// </summary>
            public VisualStyleMetrics Metrics
            {
                get { return _metrics; }
            }

            #endregion

        }

    }

}
