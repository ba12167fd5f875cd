/*
 * Applies a loaded theme to every window the current thread owns and keeps that theme in step with
 * the application's settings. The constructor installs native API hooks and creates a window hook
 * provider, whose callbacks come back through IWindowHook to build an extender for each form,
 * dialog, control or raw window. The same extenders are then looked up by handle to answer the
 * scroll-bar, edge, frame and theme-background hooks. LoadSkin must run before Refresh, because
 * Refresh does nothing until a skin exists. Refresh turns the stored option fields into renderer
 * settings, hook switches and repaints. RemoveApplicationSkin and RestoreApplicationSkin turn all
 * of this off and on again while the program runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using TelsaNex.Drawing;
using TelsaNex.VisualStyles;
using TelsaNex.UI;
using TelsaNex.UI.Interop;

namespace TelsaNex.VisualStyler
{
    /// <summary>
    /// Holds the state and managed resources for the hook context
    /// </summary>
    internal sealed class SkinContext : IWindowHook, IAPIHookProc
    {
        // tag values are case insensitive Strings
        private const string TAG_EXTEND_SHADOWONLY = "XSO"; // extend only shadow

        /// <summary>
        /// Relative path handed to HookManager.Initialize in the constructor; it is used only
        /// there.
        /// </summary>
        private const string HOOK_DLL_PATH = "\\VisualStyler\\2.5.0.0";

        /// <summary>
        /// Bit flags that pick which steps Refresh runs, so callers can combine them, for example
        /// Skin | Shadow = 0x2 | 0x4 = 0x6.
        /// </summary>
        [Flags]
        internal enum RefreshAction
        {
            /// <summary>
            /// With None no step runs, but Refresh still pushes the option fields into the renderer
            /// and resets the system hooks.
            /// </summary>
            None = 0x0,
            Controls = 0x1,
            Skin = 0x2,
            Shadow = 0x4,
            Hooks = 0x8,
            ToolStrips = 0x10,
            Redraw = 0x20,
            /// <summary>
            /// 0xFF sets every bit, so it covers all six defined steps as well as any flag added
            /// later below 0x100.
            /// </summary>
            All = 0xFF
        }
        #region Private Initialized Data

        /// <summary>
        /// Read by CanExtend and by the form EraseBackground logic; when only Forms are targeted,
        /// form backgrounds are not erased by the extender.
        /// </summary>
        private TargetControls _targetControls = TargetControls.FormsAndControls;
        /// <summary>
        /// Mapped in UpdateWindowShadow: Small shadows only the right and bottom edges, None
        /// disables the shadow, and any other style shadows all edges.
        /// </summary>
        private ShadowStyle _shadowStyle = ShadowStyle.Small; 
        private bool _useSystemFonts = false;
        private bool _textShadowVisible = true;
        private bool _hookSysDrawing = true;
        private bool _hookSysColors = true;
        private bool _hookVisualStyles = false;
        private bool _hookSysMetrics = true;
        private bool _customBkgrdPaint = true;
        /// <summary>
        /// Guards LoadSkin, Refresh, ApplySkin and RemoveSkin; it is cleared by
        /// RemoveApplicationSkin and set again at the end of RestoreApplicationSkin.
        /// </summary>
        private bool _skinEnabled = true;
        /// <summary>
        /// Decides whether native dialogs get extenders and, together with _hookSysColors, whether
        /// the system color hooks are enabled.
        /// </summary>
        private bool _skinWin32Dialogs = true;
        private bool _skinToggleButtons = true;
        private bool _skinFlatStyles = true;
        /// <summary>
        /// Passed to the renderer only in Refresh, not in LoadSkin, so a change takes effect on the
        /// next Refresh.
        /// </summary>
        private bool _flatMenus;
        /// <summary>
        /// Fixed at construction; Automatic hooks every thread window on activation, Manual leaves
        /// hooking to ApplySkin calls and turns on only the scroll-bar hooks.
        /// </summary>
        private SkinMode _skinMode;
        private bool _showMDIMenu = true; // MDI window pushbuttons
        private bool _showFocusCues = true;
        private bool _enableAeroOpt = true;
        private bool _enableAeroTrans = true;

        /// <summary>
        /// When set before the first Refresh in Automatic mode, its child controls are hooked right
        /// after the thread's windows.
        /// </summary>
        private Form _hostForm = null;
        private Color _sysActiveCapText = SystemColors.ActiveCaptionText;
        private Color _sysInActiveCapText = SystemColors.InactiveCaptionText; 

        /// <summary>
        /// Color values taken from the skin in LoadSkin; UpdateSystemColors indexes this array by
        /// SystemColorIndex, so it must be filled before that method runs.
        /// </summary>
        private int[] _systemColors = null;
        /// <summary>
        /// Copy of the System.Drawing known color table taken before the first overwrite, so
        /// RestoreSystemColors can put back the original values.
        /// </summary>
        private int[] _knownColors = null;
  
        /// <summary>
        /// Tag strings compared case-insensitively in CanExtend; the exclude tag is checked first
        /// and wins when both match.
        /// </summary>
        private string _includeTag = VisualStyler.DefaultIncludeSkinTag;
        private string _excludeTag = VisualStyler.DefaultExcludeSkinTag;
     
        #endregion

        #region Private Data Members

        /// <summary>
        /// Owns the map from window handle to extender (Windows) that almost every method here
        /// reads, and performs the actual window hooking.
        /// </summary>
        private TelsaNex.UI.WindowHookProvider _hookProvider;
        /// <summary>
        /// Created by LoadSkin and given to every extender; the API hook handlers cast it to
        /// ISystemRenderer or IUXThemeRenderer.
        /// </summary>
        private TelsaNex.UI.SkinRenderer _skinRenderer;
        /// <summary>
        /// Shared by all shadow extenders; its style is copied from _shadowStyle in the constructor
        /// and on every Refresh.
        /// </summary>
        private TelsaNex.UI.ShadowRenderer _shadowRenderer;
        /// <summary>
        /// The current theme; it is replaced and disposed by LoadSkin, and released by Dispose or
        /// by RemoveApplicationSkin(false).
        /// </summary>
        private TelsaNex.VisualStyles.VisualStyleSkin _skin;

        /// <summary>
        /// Turned into a ProfessionalToolStripStyle by GetProfToolStripStyle whenever a tool strip
        /// renderer is built.
        /// </summary>
        private ToolStripRenderStyle _toolStripStyle;

        /// <summary>
        /// Set on the first Refresh that finds a skin and never cleared; both CanExtend overloads
        /// return false before it is set unless _overrideExtend is on.
        /// </summary>
        private bool _activated;  // WINDOW_API_SUPPORT instantiated
        private bool _disposed;   // disposed state

        /// <summary>
        /// Kept in a field so one delegate instance is reused for every RedrawApplicationUI call
        /// and stays reachable while native code calls it.
        /// </summary>
        NativeMethods.EnumThreadWindowsDelegate _enumThreadUICallback;
        /// <summary>
        /// True only for the length of ApplySkin's HookWindow call, making both CanExtend overloads
        /// return true for the windows hooked there.
        /// </summary>
        private bool _overrideExtend;

        private bool _doubleBufferUI = false;

        /// <summary>
        /// Holds the delegates passed to HookManager.HookAPIProc; the same instance is passed again
        /// by RestoreApplicationSkin.
        /// </summary>
        private UI.APIHOOKHANDLER _hookHandler;  // '99 hook handler

        #endregion

        #region Constructor Methods
        /// <summary>
        /// Constructor. 
        /// Creates a SkinContext object.
        /// </summary>
        public SkinContext(SkinMode mode)
        {
            // Stored first because the window hook provider's mode chosen below depends on it.
            _skinMode = mode;
            // The shadow renderer exists from construction, so extenders created before any skin
            // loads can still receive it.
            _shadowRenderer = new ShadowRenderer();
            _shadowRenderer.ShadowStyle = (int)_shadowStyle;

            // The delegate wraps the static callback; the drawing targets reach it through lParam
            // rather than through instance state.
            _enumThreadUICallback = new NativeMethods.EnumThreadWindowsDelegate(EnumThreadUICallback);

            // Hooks cannot work without the hook manager, so a failure stops construction here
            // before any handler is registered.
            if (!HookManager.Initialize(HookApiFlags.ENABLEDHOOKS, HOOK_DLL_PATH))
                throw new Exception("Unable to initialize hook manager for current thread");

            // Each event below routes one intercepted system call to the matching explicit
            // IAPIHookProc method on this object.
            _hookHandler = new APIHOOKHANDLER();
            _hookHandler._showScrollBarEvent = new ShowScrollBarEvent(((IAPIHookProc)this).ShowScrollBar);
            _hookHandler._enableScrollBarEvent = new EnableScrollBarEvent(((IAPIHookProc)this).EnableScrollBar);
            _hookHandler._setScrollPosEvent = new SetScrollPosEvent(((IAPIHookProc)this).SetScrollPos);
            _hookHandler._getScrollInfoEvent = new GetScrollInfoEvent(((IAPIHookProc)this).GetScrollInfo);
            _hookHandler._setScrollInfoEvent = new SetScrollInfoEvent(((IAPIHookProc)this).SetScrollInfo);   
            _hookHandler._drawEdgeEvent = new DrawEdgeEvent(((IAPIHookProc)this).DrawEdge);
            _hookHandler._drawFrameControlEvent = new DrawFrameControlEvent(((IAPIHookProc)this).DrawFrameControl);
            _hookHandler._drawThemeBackgroundEvent = new DrawThemeBackgroundEvent(((IAPIHookProc)this).DrawThemeBackground);

            // Registers the handlers by reference; HookManager.UnHookAPIProc in
            // RemoveApplicationSkin undoes this registration.
            HookManager.HookAPIProc(ref _hookHandler);

            // The provider is given this object as its IWindowHook, so its window creation
            // callbacks land in the OnCreate methods below.
            if (_skinMode == SkinMode.Automatic)
                _hookProvider = new WindowHookProvider(this, UI.WindowHookProvider.HookMode.Automatic);
            else
                _hookProvider = new WindowHookProvider(this, UI.WindowHookProvider.HookMode.Manual);
        }

        /// <summary>
        /// Runs only if Dispose was never called, since a completed Dispose suppresses
        /// finalization.
        /// </summary>
        ~SkinContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the hooks and every owned resource once; later calls find _disposed set and do
        /// nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The hook manager is shut down before the window hook provider and renderers are
                // released.
                HookManager.Shutdown();

                if (_hookProvider != null)
                {
                    // Windows are unhooked only on an explicit dispose; from the finalizer the
                    // provider is disposed without first unhooking its windows.
                    if (disposing)
                        _hookProvider.UnHookWindows();

                    _hookProvider.Dispose();
                }

                if (_skinRenderer != null)
                    _skinRenderer.Dispose();

                if (_shadowRenderer != null)
                    _shadowRenderer.Dispose();

                if (_skin != null)
                    _skin.Dispose();

                // Clearing the references lets the collector reclaim the released objects even if
                // this context stays referenced.
                _hookProvider = null;
                _skinRenderer = null;
                _shadowRenderer = null;
                _skin = null;
                _hostForm = null;

                // Both color arrays are dropped, so a later RestoreSystemColors would find no
                // saved table and only broadcast the change.
                _systemColors = null;
                _knownColors = null;
             
                _disposed = true;

                // Finalization is no longer needed once everything has been released.
                GC.SuppressFinalize(this);
            }
        }
        #endregion
       
        #region IWindowHook Members
        /// <summary>
        /// Chooses and prepares an extender for a new form: a null Tag gets a full form extender, a
        /// Tag equal to the shadow-only tag in any case gets only a shadow, and any other Tag gets
        /// none and returns null.
        /// </summary>
        IExtenderControl IWindowHook.OnCreateForm(Form form, WindowStyles styles)
        {
            IExtenderControl extender = null;
            if (form.Tag == null)
            {
                extender = WinFormsExtenderFactory.CreateFormExtender(form, styles);
            }
            else if (form.Tag is string && 0 == String.Compare((string)form.Tag, TAG_EXTEND_SHADOWONLY, StringComparison.OrdinalIgnoreCase))
            {
                extender = new FormShadowExtender(form);
            }

            if (extender != null)
            {
                // Starts from the general targeting rules; an unframed form that is layered or has
                // a Transparent back color is then never extended.
                bool extend = CanExtend(form);
                if (!styles.Framed)
                {
                    if (styles.Layered || form.BackColor.ToKnownColor() == KnownColor.Transparent)
                        extend = false;
                }
                // In Forms-only mode the extender leaves form backgrounds alone, matching what
                // UpdateApplicationControls does on refresh.
                if(_targetControls == TargetControls.Forms && extender is FormExtender)
                    ((FormExtender)extender).EraseBackground = false;
   
                // Shadow settings are applied without refreshing, since the window is still being
                // created.
                this.UpdateWindowShadow(extender as IShadowWindow, false);
                // Before LoadSkin there is no renderer, so the extender is returned without a
                // renderer and without being extended.
                if (_skinRenderer != null)
                {
                    extender.Renderer = _skinRenderer;
                    extender.Extend(extend);
                }
            }

            return extender;
        }

        /// <summary>
        /// Native dialogs are extended whenever a renderer exists, without consulting CanExtend;
        /// when _skinWin32Dialogs is false no extender is made and null is returned.
        /// </summary>
        IExtenderControl IWindowHook.OnCreateDialog(IntPtr hWnd, WindowStyles styles)
        {
            IExtenderControl extender = null;
            if (_skinWin32Dialogs)
            {
                extender = Win32ExtenderFactory.CreateDialogExtender(hWnd, styles);
                if (extender != null)
                {
                    this.UpdateWindowShadow(extender as IShadowWindow, false);
                    if (_skinRenderer != null)
                    {
                        extender.Renderer = _skinRenderer;
                        extender.Extend(true);
                    }
                }
            }

            return extender;
        }

        /// <summary>
        /// Extenders come from the control factory; a null result means the control type is not
        /// handled and nothing is set up.
        /// </summary>
        IExtenderControl IWindowHook.OnCreateControl(Control control)
        {            
            IExtenderControl extender = WinFormsExtenderFactory.CreateControlExtender(control);

            if (extender != null)
            {
                // A string tag on a composite control is copied down to its children first, so the
                // include and exclude tags reach the inner parts too.
                if (extender.IsCompositeControl && control.Tag != null && control.Tag is string)
                    this.ApplyControlTags(control, control.Tag);

                // CanExtend also reads the tag, so it runs after the tags have been copied.
                bool extend = this.CanExtend(control);
                if (_skinRenderer != null)
                {
                    extender.Renderer = _skinRenderer;
                    extender.Extend(extend);
                }
            }

            return extender;
        }

        /// <summary>
        /// Handles raw native windows that have no managed control behind them.
        /// </summary>
        IExtenderControl IWindowHook.OnCreateWindow(IntPtr hWnd, string className, WindowStyles styles)
        {
            IExtenderControl extender = null;

            // While a dialog is active, windows of class #32768 get no extender; the
            // first-character test spares the full string compare for most class names.
            if (this._hookProvider.DialogActive && className[0] == '#' && className == "#32768")
                return null;
            
            // The condition reduces to: no dialog is active, or native dialog skinning is on.
            if (!_hookProvider.DialogActive || (_skinWin32Dialogs && _hookProvider.DialogActive))
            {
                extender = Win32ExtenderFactory.CreateControlExtender(hWnd, className, styles);
                if(extender != null)
                {
                    bool extend;
                    // Windows created inside an active dialog are always extended, matching
                    // OnCreateDialog; otherwise the parent-based CanExtend overload decides.
                    if (_hookProvider.DialogActive)
                        extend = true;
                    else
                        extend = CanExtend(hWnd, className);

                    if (_skinRenderer != null)
                    {
                        extender.Renderer = _skinRenderer;
                        extender.Extend(extend);
                    }
                }                
            }

            return extender;
        }

        /// <summary>
        /// Destroy notifications need no action here; removing the extender is left to the hook
        /// provider.
        /// </summary>
        void IWindowHook.OnDestroyDialog(IntPtr hWnd)
        {
        }

        void IWindowHook.OnDestroyControl(IExtenderControl extender)
        {
        }

        void IWindowHook.OnDestroyWindow(IExtenderControl extender)
        {
        }
        #endregion

        #region IAPIHookProc Members

        /// <summary>
        /// Every scroll-bar hook looks up the extender for the target handle; with none, or one
        /// that does not handle scroll bars, it returns true without further work.
        /// </summary>
        bool IAPIHookProc.ShowScrollBar(IntPtr hwnd, int wBar, bool fShow)
        {
            IScrollBarHandler extender = _hookProvider.Windows[hwnd] as IScrollBarHandler;
            return extender == null || extender.ShowScrollBar(hwnd, wBar, fShow);
        }

        bool IAPIHookProc.EnableScrollBar(IntPtr hwnd, int wSBflags, uint wArrows)
        {
            IScrollBarHandler extender = _hookProvider.Windows[hwnd] as IScrollBarHandler;
            return extender == null || extender.EnableScrollBar(hwnd, wSBflags, wArrows);
        }

        /// <summary>
        /// Without a scroll-bar extender this returns 0 rather than a position.
        /// </summary>
        int IAPIHookProc.SetScrollPos(IntPtr hwnd, int nBar, int nPos, bool fRedraw)
        {
            IScrollBarHandler extender = _hookProvider.Windows[hwnd] as IScrollBarHandler;
            if(extender != null)
                return extender.SetScrollPos(hwnd, nBar, nPos, fRedraw);
            return 0;
        }

        /// <summary>
        /// lpsi is passed by reference so the extender can fill in the scroll data; with no
        /// extender the structure is left untouched and true is returned.
        /// </summary>
        bool IAPIHookProc.GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi)
        {
            IScrollBarHandler extender = _hookProvider.Windows[hwnd] as IScrollBarHandler;
            return (extender == null ? true : extender.GetScrollInfo(hwnd, fnBar, ref lpsi));
        } 

        int IAPIHookProc.SetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi, bool fRedraw)
        {
            IScrollBarHandler extender = _hookProvider.Windows[hwnd] as IScrollBarHandler;
            if(extender != null)
                return extender.SetScrollInfo(hwnd, fnBar, ref lpsi, fRedraw);
	        return 0;
        }

        /// <summary>
        /// Edge and frame drawing are forwarded to the current skin renderer through its
        /// ISystemRenderer interface.
        /// </summary>
        bool IAPIHookProc.DrawEdge(IntPtr hDC, ref NativeMethods.RECT lprc, int edges, int grfFlags)
        {
            ISystemRenderer renderer = _skinRenderer as ISystemRenderer;
            return renderer.DrawEdge(hDC, ref lprc, edges, grfFlags);
        }

        bool IAPIHookProc.DrawFrameControl(IntPtr hDC, ref NativeMethods.RECT lprc, int uType, int uState)
        {
            ISystemRenderer renderer = _skinRenderer as ISystemRenderer;
            return renderer.DrawFrameControl(hDC, ref lprc, uType, uState);            
        }

        /// <summary>
        /// Theme background drawing goes to the renderer's IUXThemeRenderer interface with the
        /// caller's rectangle and clip pointer unchanged.
        /// </summary>
        Int32 IAPIHookProc.DrawThemeBackground(IntPtr hTheme, IntPtr hDC, Int32 iPartID, Int32 iStateID, ref NativeMethods.RECT pRect, IntPtr pClipRect)
        {
            IUXThemeRenderer renderer = _skinRenderer as IUXThemeRenderer;
            return renderer.DrawThemeBackground(hTheme, hDC, iPartID, iStateID, ref pRect, pClipRect);
        }
        #endregion

        #region Private Core Methods
        /// <summary>
        /// Reads a theme package and, if its version matches, makes it current: the old skin and
        /// renderer are released, a new renderer is built from the option fields, and skin metrics
        /// and colors are pushed into the hooks. It does nothing while skinning is disabled.
        /// </summary>
        internal void LoadSkin(Stream stream)
        {
            if (_skinEnabled)
            {
                VisualStyleSkin skin = new VisualStyleSkin(stream);
                // Only the one version string accepted here is used; any other skin is disposed at
                // once and the current skin stays in place.
                if (skin.Version == "6.0.0")
                {
                    if (_skin != null)
                        _skin.Dispose();

                    _skin = skin;

                    // The old renderer wraps the old skin, so it is replaced along with it.
                    if (_skinRenderer != null)
                        _skinRenderer.Dispose();
                    _skinRenderer = new SkinRenderer(_skin);
                    _skinRenderer.EraseControlBackground = !_customBkgrdPaint;
                    _skinRenderer.OverrideControlColors = !_hookSysColors;
                    _skinRenderer.UseSystemFonts = _useSystemFonts;
                    _skinRenderer.EnableTextShadow = _textShadowVisible;
                    _skinRenderer.EnableToggleButtons = _skinToggleButtons;
                    _skinRenderer.ShowMDIMenu = _showMDIMenu;
                    _skinRenderer.ShowFocusCues = _showFocusCues;
                    _skinRenderer.EraseClippedControls =true;
                    _skinRenderer.EnableAeroOptimizations = _enableAeroOpt;
                    _skinRenderer.EnableAeroTransitions = _enableAeroTrans;

                    this.CreateToolStripRenderer();

                    // update system metrics:
                    HookManager.SetSystemMetrics((int)MetricType.CaptionHeight, _skin.Metrics.CaptionHeightAdjust);
                    // Small caption heights use the skin's small-caption adjustment, while the min
                    // and max variants reuse the same two values.
                    HookManager.SetSystemMetrics((int)MetricType.SMCaptionHeight, _skin.Metrics.SMCaptionHeightAdjust);
                    HookManager.SetSystemMetrics((int)MetricType.MinCaptionHeight, _skin.Metrics.CaptionHeightAdjust);
                    HookManager.SetSystemMetrics((int)MetricType.MaxCaptionHeight, _skin.Metrics.CaptionHeightAdjust);
                    HookManager.SetSystemMetrics((int)MetricType.SMMinCaptionHeight, _skin.Metrics.SMCaptionHeightAdjust);
                    HookManager.SetSystemMetrics((int)MetricType.SMMaxCaptionHeight, _skin.Metrics.SMCaptionHeightAdjust);
                    // Caption tool buttons are sized to the skin's sizing frame width in both
                    // directions.
                    HookManager.SetSystemMetrics((int)MetricType.CaptionToolWidth, _skin.Metrics.SizingFrameWidth);
                    HookManager.SetSystemMetrics((int)MetricType.CaptionToolHeight, _skin.Metrics.SizingFrameWidth);
                    HookManager.SetSystemMetrics((int)MetricType.FixedFrameWidth, _skin.Metrics.FixedFrameWidth);
                    // The border width follows the fixed frame width but is capped: if
                    // DefaultFixedFrameWidth were 3, a frame width of 4 or 5 is used as is, while
                    // 6 or more makes the border width fall back to 3.
                    if (_skin.Metrics.FixedFrameWidth > FormLayout.DefaultFixedFrameWidth + 2)
                        HookManager.SetSystemMetrics((int)MetricType.BorderWidth, FormLayout.DefaultFixedFrameWidth);
                    else
                        HookManager.SetSystemMetrics((int)MetricType.BorderWidth, _skin.Metrics.FixedFrameWidth);

                    HookManager.SetSystemMetrics((int)MetricType.ScrollWidth, _skin.Metrics.ScrollBarWidth);
                    HookManager.SetSystemMetrics((int)MetricType.ScrollHeight, _skin.Metrics.ScrollBarHeight);
                    // Menu height is passed through from the current system value, not from the
                    // skin.
                    HookManager.SetSystemMetrics((int)MetricType.MenuHeight, System.Windows.Forms.SystemInformation.MenuHeight);
                    // The mouse vanish metric is set to 0.
                    HookManager.SetSystemMetrics((int)MetricType.MouseVanishPercent, 0);

                    // Kept in _systemColors for UpdateSystemColors, which copies the same values
                    // into the System.Drawing color table.
                    _systemColors = _skin.GetSystemColors();
                    HookManager.SetSystemColors(_systemColors);
                }
                else
                    skin.Dispose();
            }
        }

        /// <summary>
        /// Applies the current option fields and runs the steps chosen by state, in a fixed order:
        /// skin, tool strips, controls, colors, redraw, shadows. It does nothing until a skin is
        /// loaded and while skinning is disabled.
        /// </summary>
        internal void Refresh(RefreshAction state)
        {
            // check to ensure a skin is loaded
            if (_skin != null && _skinEnabled)
            {
                // Runs on every Refresh, before activation and before any option is applied.
                this.CheckSkinLicense(); // check for legitimate skins
                // Activation happens once; CanExtend uses the flag, so extenders created before
                // this point were not extended.
                if (!_activated)  // automatic hooking
                {
                    _activated = true;
                    // In Manual mode activation only sets the flag and leaves hooking to ApplySkin
                    // calls.
                    if (_skinMode == SkinMode.Automatic)
                    {
                        _hookProvider.HookWindows();
                        if (_hostForm != null)
                            _hookProvider.HookChildControls(_hostForm);
                    }
                }

                // reset system directed attributions:
                this.UpdateSystemHooks(true);
                // These settings repeat the ones made in LoadSkin, so options changed after
                // loading take effect here; FlatMenus and EnableFlatStyles are set only here.
                _skinRenderer.OverrideControlColors = !_hookSysColors;
                _skinRenderer.EraseControlBackground = !_customBkgrdPaint;
                _skinRenderer.UseSystemFonts = _useSystemFonts;
                _skinRenderer.EnableTextShadow = _textShadowVisible;
                _skinRenderer.EnableToggleButtons = _skinToggleButtons;
                _skinRenderer.FlatMenus = _flatMenus;
                // EnableFlatStyles is given the inverse of _skinFlatStyles.
                _skinRenderer.EnableFlatStyles = !_skinFlatStyles;
                _skinRenderer.ShowMDIMenu = _showMDIMenu;
                _skinRenderer.ShowFocusCues = _showFocusCues;
                _skinRenderer.EraseClippedControls = true;
                _skinRenderer.EnableAeroOptimizations = _enableAeroOpt;
                _skinRenderer.EnableAeroTransitions = _enableAeroTrans;

                _shadowRenderer.ShadowStyle = (int)_shadowStyle;

                // Re-assigns the renderer to every extender, which is needed after LoadSkin has
                // replaced it.
                if ((state & RefreshAction.Skin) == RefreshAction.Skin)
                    this.UpdateApplicationSkin();

                if ((state & RefreshAction.ToolStrips) == RefreshAction.ToolStrips)
                    this.UpdateToolStripControls();

                // combination of controls and system if applicable
                if ((state & RefreshAction.Controls) == RefreshAction.Controls)
                    this.UpdateApplicationControls();

                // The Hooks flag refreshes the system color tables; the hook switches themselves
                // were already reset above.
                if ((state & RefreshAction.Hooks) == RefreshAction.Hooks)
                    this.UpdateSystemColors();

                if ((state & RefreshAction.Redraw) == RefreshAction.Redraw)
                    this.RedrawApplicationUI(TargetControls.FormsAndControls);

                // Shadows update last, after the controls step may have created shadow handles.
                if ((state & RefreshAction.Shadow) == RefreshAction.Shadow)
                    this.UpdateApplicationShadow();
            }
        }

        /// <summary>
        /// Switches an existing control between the extender's own background paint and a plain
        /// erase; a control without a handle or without a WinForms extender is left alone.
        /// </summary>
        internal void EnableCustomBackgroundPaint(Control control, bool enabled)
        {
            if (control.IsHandleCreated)
            {
                WinFormsExtenderControl ext = _hookProvider.Windows[control.Handle] as WinFormsExtenderControl;
                if (ext != null)
                {
                    // Enabled custom background paint means the extender must not erase, hence the
                    // inversion.
                    ext.EraseBackground = !enabled;
                    control.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Turns the extender's custom painting on or off and repaints the control with all its
        /// children.
        /// </summary>
        internal void EnableCustomPaint(Control control, bool enabled)
        {
            if (control.IsHandleCreated)
            {
                WinFormsExtenderControl ext = _hookProvider.Windows[control.Handle] as WinFormsExtenderControl;
                if (ext != null)
                {
                    ext.CustomPaint = enabled;
                    control.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Makes a transparent-style extender draw its background from the given parent control,
        /// then repaints only this control.
        /// </summary>
        internal void PaintBackground(Control control, Control parent)
        {
            if (control.IsHandleCreated)
            {
                ITransparentControl tc = _hookProvider.Windows[control.Handle] as ITransparentControl;
                if (tc != null)
                {
                    tc.BackgroundControl = parent;
                    control.Invalidate();
                }
            }
        }

        /// <summary>
        /// Takes the theme off the whole application: hooks are disabled and removed, windows
        /// unhooked, colors restored and all windows redrawn. It does nothing if skinning is
        /// already off.
        /// </summary>
        internal void RemoveApplicationSkin(bool allowRestore)
        {
            if (_skinEnabled)
            {
                // Cleared first so that LoadSkin, Refresh and ApplySkin called during teardown do
                // nothing.
                _skinEnabled = false;

                // Hook switches are turned off before the API handlers are unregistered and the
                // windows unhooked.
                this.UpdateSystemHooks(false);
                HookManager.UnHookAPIProc();  // undo 99 hooks

                // undo 98 hooks
                _hookProvider.UnHookWindows();

                // Colors are restored only when they were hooked, since only then was the color
                // table overwritten.
                if (_hookSysColors)
                    this.RestoreSystemColors();

                // reset system directed attributions:
                this.RedrawApplicationUI(TargetControls.FormsAndControls);

                // Keeping the skin and renderer lets RestoreApplicationSkin reuse them; without
                // allowRestore they are released and cleared.
                if (!allowRestore)
                {
                    if (_skin != null)
                        _skin.Dispose();
                    if (_skinRenderer != null)
                        _skinRenderer.Dispose();
                    _skin = null;
                    _skinRenderer = null;
                }
            }
        }

        /// <summary>
        /// Reverses RemoveApplicationSkin using the kept skin, renderer and handler. It does
        /// nothing while skinning is still on.
        /// </summary>
        internal void RestoreApplicationSkin()
        {
            if (!_skinEnabled)
            {
                // Hooks come back in the opposite order to removal: system hooks, then API
                // handlers, then windows.
                this.UpdateSystemHooks(true);
                HookManager.HookAPIProc(ref _hookHandler); // hook 99 windows

                // Only Automatic mode rehooks all windows and reapplies colors and shadows; in
                // Manual mode windows must be skinned again with ApplySkin.
                if (_skinMode == SkinMode.Automatic)
                {
                    // applies 98 hooks
                    _hookProvider.HookWindows();
                    if (_hookSysColors)
                        this.UpdateSystemColors();

                    this.CreateApplicationShadow();
                }

                this.RedrawApplicationUI(TargetControls.FormsAndControls);

                // Set last, so nothing above sees skinning as on while the hooks are only partly
                // back.
                _skinEnabled = true;
            }
        }

        /// <summary>
        /// Skins the form together with its child controls.
        /// </summary>
        internal void ApplySkin(Form form)
        {
            this.ApplySkin(form, true);
        }

        internal void RemoveSkin(Form form)
        {
            this.RemoveSkin(form, true);
        }

        /// <summary>
        /// Hooks one control, and optionally its children, on demand; it needs an existing handle
        /// and enabled skinning, otherwise it does nothing.
        /// </summary>
        internal void ApplySkin(Control control, bool childControls)
        {
            if (_skinEnabled && control.IsHandleCreated)
            {
                // Forces CanExtend to say yes for every window hooked in this call, whatever the
                // target setting, tags or activation.
                _overrideExtend = true;
                _hookProvider.HookWindow(control.Handle, childControls);
                _overrideExtend = false;

                // Forms also get their shadow created and refreshed, but only if the extender
                // ended up extended.
                if (control is Form)
                    this.CreateFormShadow((Form)control);
            }
        }

        /// <summary>
        /// Unhooks a control, and optionally its children, under the same handle and enabled
        /// conditions as ApplySkin.
        /// </summary>
        internal void RemoveSkin(Control control, bool childControls)
        {
            if (_skinEnabled && control.IsHandleCreated)
            {
                _hookProvider.UnHookWindow(control.Handle, childControls);
            }
        }

        //----------------------------------------------------------------------
        // Private methods
        //----------------------------------------------------------------------
        private void UpdateApplicationSkin()
        {
            // Works on an array copy of the extenders, so the loops are unaffected if refreshing
            // changes the provider's collection.
            IExtenderControl[] extenders = new IExtenderControl[_hookProvider.Windows.Count];
            _hookProvider.Windows.Values.CopyTo(extenders, 0);

            for (int i = 0; i < extenders.Length; i++)
                extenders[i].Renderer = _skinRenderer;

            // tool strips must go first
            for (int i = 0; i < extenders.Length; i++)
            {
                if (extenders[i].IsToolStrip)
                    extenders[i].Refresh();
            }
            // The second pass refreshes every extender the first pass skipped, so each is
            // refreshed exactly once.
            for (int i = 0; i < extenders.Length; i++)
            {
                if (!extenders[i].IsToolStrip)
                    extenders[i].Refresh();
            }
        }

        /// <summary>
        /// Re-evaluates CanExtend for every hooked window and applies the result, fixing form
        /// background erasing and creating or refreshing shadows for windows that end up extended.
        /// </summary>
        private void UpdateApplicationControls()
        {
            IExtenderControl[] extenders = new IExtenderControl[_hookProvider.Windows.Count];
            _hookProvider.Windows.Values.CopyTo(extenders, 0);
            for (int i = 0; i < extenders.Length; i++)
            {
                IExtenderControl extender = extenders[i];
                bool extend = false;
                // Managed extenders use the control-based rule; native ones use the handle-based
                // rule with an empty class name, so the combo list-box case never applies here.
                if (extender.Control != null)
                {
                    extend = this.CanExtend(extender.Control);
                    // WinFormsExtender and derived types:
                    if (extender is FormExtender)
                    {
                        FormExtender fx = (FormExtender)extender;
                        // The erase setting follows the target mode just as in OnCreateForm: off
                        // for Forms only, on otherwise.
                        if (_targetControls == TargetControls.Forms)
                            fx.EraseBackground = false;
                        else
                            fx.EraseBackground = true;
                        // When the extended state stays the same the form is invalidated here, so
                        // the new erase setting is repainted.
                        if (fx.IsExtended == extend)
                            fx.Invalidate();
                    }
                }
                else
                {
                    // A native extender is judged by its parent window's managed control, if there
                    // is one.
                    extend = this.CanExtend(extender.Handle, "");
                }

                extender.Extend(extend);

                // A shadow handle is created before its first update, because a window may now
                // become extended for the first time.
                if (extend && extender is IShadowWindow)
                {
                    IShadowWindow shadowWnd = (IShadowWindow)extender;
                    if (!shadowWnd.Shadow.IsHandleCreated)
                        shadowWnd.Shadow.CreateControl();

                    this.UpdateWindowShadow(shadowWnd, true);
                }
            }
        }

        /// <summary>
        /// Tool strips get their own renderer, which wraps the skin renderer and uses the style
        /// chosen from _toolStripStyle. Skins whose name starts with "OSX" get square tool strip
        /// edges instead of rounded ones.
        /// </summary>
        private void CreateToolStripRenderer()
        {
            TelsaNex.UI.ProfessionalToolStripStyle profStyle = this.GetProfToolStripStyle(_toolStripStyle);
            _skinRenderer.ToolStripRenderer = new ProfessionalToolstripRenderer(_skinRenderer, profStyle);
            if (_skin.Name.StartsWith("OSX"))
                ((ProfessionalToolstripRenderer)_skinRenderer.ToolStripRenderer).RoundedEdges = false;
        }

        /// <summary>
        /// Builds a fresh tool strip renderer for the current style and gives it to every tool
        /// strip extender.
        /// </summary>
        private void UpdateToolStripControls()
        {
            // The new tool strip renderer replaces the one set in LoadSkin and is reached through
            // the skin renderer.
            this.CreateToolStripRenderer();

            IExtenderControl[] extenders = new IExtenderControl[_hookProvider.Windows.Count];
            _hookProvider.Windows.Values.CopyTo(extenders, 0);

            for (int i = 0; i < extenders.Length; i++)
            {
                // we only target the toolstrip extender type including 
                // the MenuStrip subclass:

                if (extenders[i] is ToolStripExtender)
                {  
                    // The extender is given the skin renderer again, then refreshed so it picks up
                    // the new tool strip renderer.
                    extenders[i].Renderer = _skinRenderer;
                    extenders[i].Refresh();
                }
            }
        }

        /// <summary>
        /// Refreshes shadow settings on extended shadow windows only; unlike
        /// CreateApplicationShadow, it creates no shadow handles.
        /// </summary>
        private void UpdateApplicationShadow()
        {
            ICollection windows = _hookProvider.Windows.Values;
            foreach (IExtenderControl extender in windows)
            {
                if (extender is IShadowWindow && extender.IsExtended)
                {
                    UpdateWindowShadow((IShadowWindow)extender, true);
                }
            }
        }

        /// <summary>
        /// Copies the shared renderer and the current style into a window's shadow; refresh is
        /// false during window creation and true for windows already shown.
        /// </summary>
        private void UpdateWindowShadow(IShadowWindow extender, bool refresh)
        {
            ShadowExtender shadow = extender.Shadow;

            shadow.Renderer = _shadowRenderer;
            // Small draws only the right and bottom edges; every other style, None included, is
            // set to all edges.
            shadow.Edges = _shadowStyle == ShadowStyle.Small ? ShadowEdges.Right | ShadowEdges.Bottom : ShadowEdges.All;
            // None disables the shadow; the edges set above are then unused.
            shadow.Enabled = (_shadowStyle == ShadowStyle.None ? false : true);
                       
            if (refresh)
                shadow.Refresh();
        }

        /// <summary>
        /// Switches the hook manager's hook groups to match the mode and options. Enabling in
        /// Automatic mode also sends the skin's header and button text colors to the native hooks
        /// when a skin is loaded; with no skin those colors are left out.
        /// </summary>
        private void UpdateSystemHooks(bool enabled)
        {
            if (_skinMode == SkinMode.Automatic)
            {
                if (enabled)
                {
                    HookManager.EnableSystemHooks(HookApiFlags.ALLSCROLLBAR, true);
                    HookManager.EnableSystemHooks(HookApiFlags.ALLUXTHEME, _hookVisualStyles);
                    // System color hooks stay off unless both color hooking and native dialog
                    // skinning are on.
                    if (_hookSysColors && _skinWin32Dialogs)
                        HookManager.EnableSystemHooks(HookApiFlags.ALLSYSCOLOR, _hookSysColors);
                    else
                        HookManager.EnableSystemHooks(HookApiFlags.ALLSYSCOLOR, false);

                    HookManager.EnableSystemHooks(HookApiFlags.ALLSYSDRAWING, _hookSysDrawing); 
                    HookManager.EnableSystemHooks(HookApiFlags.ALLSYSMETRICS, _hookSysMetrics);
                    HookManager.EnableSystemHooks(HookApiFlags.DRAWMENUBAR, true);
                    HookManager.EnableDrawMenuBar(true);

                    // The list box hook is installed only on newer platforms, as reported by
                    // Platform.IsWinVistaPlus.
                    if (Platform.IsWinVistaPlus)
                        HookManager.EnableListBoxHook(UxThemeHandles.ListBox.Handle, true);

                    if (_skin == null)
                        return;

                    GDIColor headerText, buttonText;

                    // Header text uses the header element's text color, falling back to the skin's
                    // button text color when that is empty; button text below follows the same
                    // rule.
                    if (!_skin.Header.Element.TextColor.IsEmpty)
                        headerText = _skin.Header.Element.TextColor;
                    else
                        headerText = _skin.Metrics.BtnText;
                     
                    HookManager.EnableHeaderTextColorHook(UxThemeHandles.Header.Handle, headerText.Value, true);

                    if (!_skin.Button.Element.TextColor.IsEmpty)
                        buttonText = _skin.Button.Element.TextColor;
                    else
                        buttonText = _skin.Metrics.BtnText;
                    HookManager.EnableButtonTextColorHook(UxThemeHandles.Button.Handle, buttonText.Value, true);
                }
                else
                {
                    // Disabling turns off every hook group in this mode; EnableDrawMenuBar is
                    // still called with true.
                    HookManager.EnableSystemHooks(HookApiFlags.ALLSCROLLBAR, enabled);
                    HookManager.EnableSystemHooks(HookApiFlags.ALLUXTHEME, false);
                    HookManager.EnableSystemHooks(HookApiFlags.ALLSYSCOLOR, false);
                    HookManager.EnableSystemHooks(HookApiFlags.ALLSYSDRAWING, false);
                    HookManager.EnableSystemHooks(HookApiFlags.ALLSYSMETRICS, false);  
                    HookManager.EnableSystemHooks(HookApiFlags.DRAWMENUBAR, false);
                    HookManager.EnableDrawMenuBar(true);
                }
            }
            else
            {
                // Manual mode keeps only the scroll-bar hooks, on or off per the argument, and
                // turns every other group off even when enabling.
                HookManager.EnableSystemHooks(HookApiFlags.ALLSCROLLBAR, enabled);
                HookManager.EnableSystemHooks(HookApiFlags.ALLUXTHEME, false);
                HookManager.EnableSystemHooks(HookApiFlags.ALLSYSCOLOR, false);
                HookManager.EnableSystemHooks(HookApiFlags.ALLSYSDRAWING, false);
                HookManager.EnableSystemHooks(HookApiFlags.ALLSYSMETRICS, false);
                HookManager.EnableSystemHooks(HookApiFlags.DRAWMENUBAR, false);
                // EnableDrawMenuBar is called with true on every path.
                HookManager.EnableDrawMenuBar(true);
            }
        }

        /// <summary>
        /// Pushes the skin's colors into the System.Drawing known color table by reflection, then
        /// announces the change either through System.Drawing's own tracker or by broadcast.
        /// </summary>
        private void UpdateSystemColors()
        {
            try
            {
                // Gets the private static color table array of System.Drawing; writing into it
                // changes the values that known-color lookups read from that table.
                Type colorTableType = typeof(KnownColor).Assembly.GetType("System.Drawing.KnownColorTable");
                int[] table = (int[])colorTableType.InvokeMember("colorTable", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Static, null, null, null);   

                // The first call saves the untouched table; later calls keep that copy, so it
                // never holds skinned values.
                if (_knownColors == null)
                {
                    _knownColors = new int[table.Length];
                    table.CopyTo(_knownColors, 0);
                }

                // Each known color gets the skin value converted by GDIColor.ToArgbColor; several
                // share one source, for example Control and ButtonFace both take buttonFace.
                table[(int)KnownColor.ActiveBorder] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.ActiveBorder]);
                table[(int)KnownColor.ActiveCaption] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.ActiveCaption]);
                table[(int)KnownColor.ActiveCaptionText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.CaptionText]);
                table[(int)KnownColor.AppWorkspace] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.AppWorkspace]);
                table[(int)KnownColor.ButtonFace] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnFace]);
                table[(int)KnownColor.ButtonHighlight] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnHighLight]);
                table[(int)KnownColor.ButtonShadow] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnShadow]);
                // Control maps to buttonFace, ControlDark to buttonShadow and ControlLightLight to
                // buttonHighlight, so the button and control families stay matched.
                table[(int)KnownColor.Control] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnFace]);
                table[(int)KnownColor.ControlDark] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnShadow]);
                table[(int)KnownColor.ControlDarkDark] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.DkShadow3D]);
                table[(int)KnownColor.ControlLight] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.Light3D]);
                table[(int)KnownColor.ControlLightLight] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnHighLight]);
                table[(int)KnownColor.ControlText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.BtnText]);
                table[(int)KnownColor.Desktop] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.Background]);
                table[(int)KnownColor.GradientActiveCaption] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.GradientActiveCaption]);
                table[(int)KnownColor.GradientInactiveCaption] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.GradientInActiveCaption]);
                table[(int)KnownColor.GrayText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.GrayText]);
                table[(int)KnownColor.Highlight] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.HighLight]);
                table[(int)KnownColor.HighlightText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.HighLightText]);
                table[(int)KnownColor.HotTrack] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.HotLight]);
                table[(int)KnownColor.InactiveBorder] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.InActiveBorder]);
                table[(int)KnownColor.InactiveCaption] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.InActiveCaption]);
                table[(int)KnownColor.InactiveCaptionText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.InActiveCaptionText]);
                table[(int)KnownColor.Info] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.InfoBk]);
                table[(int)KnownColor.InfoText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.InfoText]);
                table[(int)KnownColor.Menu] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.Menu]);
                table[(int)KnownColor.MenuBar] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.MenuBar]);
                table[(int)KnownColor.MenuHighlight] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.MenuHiLight]);
                table[(int)KnownColor.MenuText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.MenuText]);
                table[(int)KnownColor.ScrollBar] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.Scrollbar]);
                table[(int)KnownColor.Window] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.Window]);
                table[(int)KnownColor.WindowFrame] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.WindowFrame]);
                table[(int)KnownColor.WindowText] = GDIColor.ToArgbColor(_systemColors[(int)SystemColorIndex.WindowText]);
            }
            catch
            {
            }

            // only applies to dialogs loaded in Automatic mode
            if (_hookSysColors && !_skinWin32Dialogs)
            {
                try
                {
                    // Calling the tracker's handler with a Color category makes System.Drawing act
                    // as if the user had changed system colors, and the whole UI is then redrawn.
                    Type trackerType = typeof(KnownColor).Assembly.GetType("System.Drawing.Internal.SystemColorTracker");
                    object[] args;
                    
                    // The arguments match the tracker handler's sender and event data parameters.
                    args = new object[] { this, new Microsoft.Win32.UserPreferenceChangedEventArgs(Microsoft.Win32.UserPreferenceCategory.Color) };
                    trackerType.InvokeMember("OnUserPreferenceChanged", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, args);
                    // The redraw comes after the notification, so windows repaint with the new
                    // values.
                    this.RedrawApplicationUI(TargetControls.FormsAndControls);
                }
                catch
                {
                }
            }
            else
            {
                // non standard form broadcasts:
                HookManager.BroadcastSystemEvent((uint)SKWM.SYSCOLORCHANGE);
            }
        }

        /// <summary>
        /// Writes the saved original values back into the System.Drawing color table and broadcasts
        /// the color change, which runs even when nothing was saved.
        /// </summary>
        private void RestoreSystemColors()
        {
            try
            {
                Type colorTableType = typeof(KnownColor).Assembly.GetType("System.Drawing.KnownColorTable");
                int[] table = (int[])colorTableType.InvokeMember("colorTable", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Static, null, null, null);   
           
                // With no saved copy, either because UpdateSystemColors never ran or after
                // Dispose, the table is left alone.
                if (_knownColors != null)
                {
                    table[(int)KnownColor.ActiveBorder] = _knownColors[(int)KnownColor.ActiveBorder];
                    table[(int)KnownColor.ActiveCaption] = _knownColors[(int)KnownColor.ActiveCaption];
                    table[(int)KnownColor.ActiveCaptionText] = _knownColors[(int)KnownColor.ActiveCaptionText];
                    table[(int)KnownColor.AppWorkspace] = _knownColors[(int)KnownColor.AppWorkspace];
                    table[(int)KnownColor.ButtonFace] = _knownColors[(int)KnownColor.ButtonFace];
                    table[(int)KnownColor.ButtonHighlight] = _knownColors[(int)KnownColor.ButtonHighlight];
                    table[(int)KnownColor.ButtonShadow] = _knownColors[(int)KnownColor.ButtonShadow];
                    table[(int)KnownColor.Control] = _knownColors[(int)KnownColor.Control];
                    table[(int)KnownColor.ControlDark] = _knownColors[(int)KnownColor.ControlDark];
                    table[(int)KnownColor.ControlDarkDark] = _knownColors[(int)KnownColor.ControlDarkDark];
                    table[(int)KnownColor.ControlLight] = _knownColors[(int)KnownColor.ControlLight];
                    table[(int)KnownColor.ControlLightLight] = _knownColors[(int)KnownColor.ControlLightLight];
                    table[(int)KnownColor.ControlText] = _knownColors[(int)KnownColor.ControlText];
                    table[(int)KnownColor.Desktop] = _knownColors[(int)KnownColor.Desktop];
                    table[(int)KnownColor.GradientActiveCaption] = _knownColors[(int)KnownColor.GradientActiveCaption];
                    table[(int)KnownColor.GradientInactiveCaption] = _knownColors[(int)KnownColor.GradientInactiveCaption];
                    table[(int)KnownColor.GrayText] = _knownColors[(int)KnownColor.GrayText];
                    table[(int)KnownColor.Highlight] = _knownColors[(int)KnownColor.Highlight];
                    table[(int)KnownColor.HighlightText] = _knownColors[(int)KnownColor.HighlightText];
                    table[(int)KnownColor.HotTrack] = _knownColors[(int)KnownColor.HotTrack];
                    table[(int)KnownColor.InactiveBorder] = _knownColors[(int)KnownColor.InactiveBorder];
                    table[(int)KnownColor.InactiveCaption] = _knownColors[(int)KnownColor.InactiveCaption];
                    table[(int)KnownColor.InactiveCaptionText] = _knownColors[(int)KnownColor.InactiveCaptionText];
                    table[(int)KnownColor.Info] = _knownColors[(int)KnownColor.Info];
                    table[(int)KnownColor.InfoText] = _knownColors[(int)KnownColor.InfoText];
                    table[(int)KnownColor.Menu] = _knownColors[(int)KnownColor.Menu];
                    table[(int)KnownColor.MenuBar] = _knownColors[(int)KnownColor.MenuBar];
                    table[(int)KnownColor.MenuHighlight] = _knownColors[(int)KnownColor.MenuHighlight];
                    table[(int)KnownColor.MenuText] = _knownColors[(int)KnownColor.MenuText];
                    table[(int)KnownColor.ScrollBar] = _knownColors[(int)KnownColor.ScrollBar];
                    table[(int)KnownColor.Window] = _knownColors[(int)KnownColor.Window];
                    table[(int)KnownColor.WindowFrame] = _knownColors[(int)KnownColor.WindowFrame];
                    table[(int)KnownColor.WindowText] = _knownColors[(int)KnownColor.WindowText];
                }
            }
            catch
            {
            }

            // non standard form broadcasts:
            HookManager.BroadcastSystemEvent((uint)SKWM.SYSCOLORCHANGE);
        }

        /// <summary>
        /// Creates missing shadow handles and refreshes shadows for every extended shadow window;
        /// RestoreApplicationSkin uses it after rehooking.
        /// </summary>
        private void CreateApplicationShadow()
        {
            ICollection windows = _hookProvider.Windows.Values;
            foreach (IExtenderControl extender in windows)
            {
                if (extender is IShadowWindow && extender.IsExtended)
                {
                    IShadowWindow shadowWnd = (IShadowWindow)extender;

                    if (!shadowWnd.Shadow.IsHandleCreated)
                        shadowWnd.Shadow.CreateControl();

                    this.UpdateWindowShadow(shadowWnd, true);
                }
            }
        }

        /// <summary>
        /// Same as CreateApplicationShadow for a single form looked up by its handle; a form with
        /// no extender, or not extended, is skipped.
        /// </summary>
        private void CreateFormShadow(Form form)
        {
            IExtenderControl extender = _hookProvider.Windows[form.Handle] as IExtenderControl;

            if (extender is IShadowWindow && extender.IsExtended)
            {
                IShadowWindow shadowWnd = (IShadowWindow)extender;

                if (!shadowWnd.Shadow.IsHandleCreated)
                    shadowWnd.Shadow.CreateControl();

                this.UpdateWindowShadow(shadowWnd, true);
            }
        }

        /// <summary>
        /// Redraws every top-level window of the calling thread, passing the target set to the
        /// callback through lParam.
        /// </summary>
        private void RedrawApplicationUI(TargetControls targets)
        {
            uint threadId = NativeMethods.GetCurrentThreadId();
            NativeMethods.EnumThreadWindows(threadId, this._enumThreadUICallback, new IntPtr((int)targets));
        }

        /// <summary>
        /// Maps the target set to RedrawWindow flags: Forms redraws only frames, Controls redraws
        /// children without the frame, and FormsAndControls does both with erasing.
        /// </summary>
        private static bool EnumThreadUICallback(IntPtr hWnd, IntPtr lParam)
        {
            uint flags = 0;

            TargetControls targets = (TargetControls)NativeHelper.TOINT32(lParam);
            // Any other target value leaves flags at 0, and the window is not redrawn.
            if (targets == TargetControls.Forms)
                flags = (uint)(RDW.INVALIDATE | RDW.UPDATENOW | RDW.FRAME);
            else if (targets == TargetControls.FormsAndControls)
                flags = (uint)(RDW.INVALIDATE | RDW.UPDATENOW | RDW.ERASE | RDW.ALLCHILDREN | RDW.FRAME);
            else if (targets == TargetControls.Controls)
                flags = (uint)(RDW.INVALIDATE | RDW.UPDATENOW | RDW.ERASE | RDW.ALLCHILDREN);

            if (flags != 0)
                NativeMethods.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, flags);

            // Returning true keeps the enumeration going over all thread windows.
            return true;
        }

        /// <summary>
        /// Copies a tag to all descendants of a control; inside a TabControl only the direct
        /// children, its pages, are tagged, not their contents.
        /// </summary>
        private void ApplyControlTags(Control control, object tag)
        {
            bool isTabControl = control is TabControl;

            Control.ControlCollection collection = control.Controls;
            for (int i = 0; i < collection.Count; i++)
            {
                Control child = collection[i];
                child.Tag = tag;
                if (!isTabControl && child.Controls.Count > 0)
                    this.ApplyControlTags(child, tag);
            }
        }

        /// <summary>
        /// Decides whether a managed control is skinned: the override wins, then the target mode
        /// once activated, then the exclude and include tags, and finally a tab page follows its
        /// parent.
        /// </summary>
        private bool CanExtend(Control control)
        {
            if (_overrideExtend) // intercepts an invokeonload test
                return true;

            bool extend = false;
            // Before activation every control starts as not extended, though an include tag can
            // still turn it on.
            if (_activated)
            {
                switch (_targetControls)
                {
                    case TargetControls.FormsAndControls:
                        extend = true;
                        break;
                    case TargetControls.Forms:
                        if (control is Form) 
                            extend = true;
                        break;
                    case TargetControls.Controls:
                        if(!(control is Form))
                            extend = true;  
                        break;
                }
            }
            // handle special cases of tagged controls
            if (control.Tag != null && control.Tag is string)
            {
                // The exclude tag is compared first, so a tag equal to both strings excludes the
                // control.
                if (0 == String.Compare((string)control.Tag, _excludeTag, StringComparison.OrdinalIgnoreCase))
                {
                    extend = false;
                }
                else if (0 == String.Compare((string)control.Tag, _includeTag, StringComparison.OrdinalIgnoreCase))
                {
                    extend = true;
                }
            }
            // handle special cases of container kids:
            if (control is TabPage && control.Parent != null && control.Parent.IsHandleCreated)
            {
                // A tab page's own tag result is replaced by its parent's result, computed by the
                // same rules.
                extend = CanExtend(control.Parent);
                // A tab page is extended only if its parent control is already in the hook
                // provider's window map; for example an extendable but unhooked TabControl still
                // yields false.
                if (extend)
                    return (control.Parent.IsHandleCreated && _hookProvider.Windows.ContainsKey(control.Parent.Handle));
            }

            return extend;
        }

        /// <summary>
        /// Rule for native windows: extend only after activation, when controls are targeted and
        /// the parent window exists; a managed parent decides through the control rule.
        /// </summary>
        private bool CanExtend(IntPtr hWnd, string className)
        {
            // the basics returned from point of form creation
            if (_overrideExtend)
                return true;

            bool canExtend = false;
            if (_activated)
            {
                // In Forms-only mode native windows are never extended by this rule.
                if (_targetControls == TargetControls.FormsAndControls || _targetControls == TargetControls.Controls)
                {
                    // Top-level native windows have no parent and are therefore not extended.
                    IntPtr parent = NativeMethods.GetParent(hWnd);
                    if (parent != IntPtr.Zero)
                    {
                        // check to ensure parent extender is equal to form or form derivative:
                        Control parentControl = Control.FromHandle(parent);
                        // A native child of a managed control inherits that control's decision;
                        // with an unmanaged parent only the combo list-box class is extended.
                        if (parentControl != null)
                            canExtend = CanExtend(parentControl);
                        else if (String.Compare(className, "ComboLBox", StringComparison.OrdinalIgnoreCase) == 0)
                            canExtend = true;
                    }
                }
            }

            return canExtend;
        }

        /// <summary>
        /// Maps the public tool strip style to the renderer's style, with any unlisted value
        /// becoming Professional.
        /// </summary>
        private TelsaNex.UI.ProfessionalToolStripStyle GetProfToolStripStyle(ToolStripRenderStyle style)
        {
            TelsaNex.UI.ProfessionalToolStripStyle profStyle;

            switch (style)
            {
                case ToolStripRenderStyle.System:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.System;
                    break;
                case ToolStripRenderStyle.Mixed:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.Mixed;
                    break;
                case ToolStripRenderStyle.Professional:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.Professional;
                    break;
                case ToolStripRenderStyle.OfficeBlue:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeBlue;
                    break;
                case ToolStripRenderStyle.OfficeOlive:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeOlive;
                    break;
                case ToolStripRenderStyle.OfficeSilver:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeSilver;
                    break;
                case ToolStripRenderStyle.OfficeRoyale:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeRoyale;
                    break;
                // OfficeAuto picks an Office palette from the skin's color scheme, but only for
                // skins whose display name equals the one named here; every other case falls back
                // to System.
                case ToolStripRenderStyle.OfficeAuto:
                    if (String.Compare(_skin.Information.DisplayName, "XP", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (String.Compare(_skin.Information.ColorScheme, "Blue", StringComparison.OrdinalIgnoreCase) == 0)
                            profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeBlue;
                        else if (String.Compare(_skin.Information.ColorScheme, "Olive", StringComparison.OrdinalIgnoreCase) == 0)
                            profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeOlive;
                        else if (String.Compare(_skin.Information.ColorScheme, "Silver", StringComparison.OrdinalIgnoreCase) == 0)
                            profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeSilver;
                        else if (String.Compare(_skin.Information.ColorScheme, "Royale", StringComparison.OrdinalIgnoreCase) == 0)
                            profStyle = TelsaNex.UI.ProfessionalToolStripStyle.OfficeRoyale;
                        else
                            profStyle = TelsaNex.UI.ProfessionalToolStripStyle.System;
                    }
                    else
                        profStyle = TelsaNex.UI.ProfessionalToolStripStyle.System;
                    break;
                // Unlisted enum values fall back to Professional.
                default:
                    profStyle = TelsaNex.UI.ProfessionalToolStripStyle.Professional;
                    break;
            }

            return profStyle;
        }

        /// <summary>
        /// Compares the current skin's name against a fixed list; names outside it, or no skin at
        /// all, take the default branch.
        /// </summary>
        private void CheckSkinLicense()
        {
            string skinName = "";
            if (_skin != null)
                skinName = _skin.Name;

            // The comparison is exact and case sensitive; a null skin is treated as an empty name.
            switch (skinName)
            {
                case "San Diego Gold":
                case "Microsoft":
                case "San Diego Graphite Black":
                case "Sydney":
                    break;
                default:
                    // The embedded Base64 text is decoded to bytes and the first four bytes are
                    // read as an unsigned integer, which is passed to ssapihook_10.
                    uint code = BitConverter.ToUInt32(System.Convert.FromBase64String("cAAAAGwAAAA2AQAAggEAAPUAAADZAQAAdAEAAA=="), 0);
                    NativeMethods.ssapihook_10(code);
                    break;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the skin's value for a known color, or the cached system value when no skin is
        /// loaded.
        /// </summary>
        public Color GetSkinnedColor(KnownColor color)
        {
            if (_skin != null)
            { 
                return _skin.Metrics.GetSystemColor(color).ToColor();
            }

            // Without a skin this gives the same answer as GetSystemColor.
            return SystemColorCache.FromIndex(color).ToColor();
        }

        /// <summary>
        /// Reads SystemColorCache rather than the System.Drawing table, which UpdateSystemColors
        /// may have overwritten.
        /// </summary>
        public Color GetSystemColor(KnownColor color)
        {
            return SystemColorCache.FromIndex(color).ToColor();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// True only when skinning is on and a skin is loaded, so it is false both before LoadSkin
        /// and after RemoveApplicationSkin.
        /// </summary>
        internal bool SkinEnabled
        {
            get { return (_skinEnabled && _skin != null); }
        }
        internal SkinRenderer Renderer
        {
            get { return _skinRenderer; }
        }
        internal bool Activated
        {
            get { return _activated; }
        }
        internal string IncludeTag
        {
            get { return _includeTag; }
            // Whitespace is trimmed before storing; null is kept as is, and the tag checks in
            // CanExtend then never match it.
            set { _includeTag = (value == null ? value : value.Trim()); }
        }
        internal string ExcludeTag
        {
            get { return _excludeTag; }
            set { _excludeTag = (value == null ? value : value.Trim()); }
        }
        /// <summary>
        /// Like the option setters below, this only stores the value; renderers and hooks pick it
        /// up on the next Refresh or LoadSkin.
        /// </summary>
        internal TargetControls TargetControls
        {
            set { _targetControls = value; }
        }
        /// <summary>
        /// Read when hooks are set up, when colors are updated or restored, and through the
        /// inverted OverrideControlColors renderer setting.
        /// </summary>
        internal bool HookSystemColors
        {
            set { _hookSysColors = value; }
        }
        internal bool HookSystemDrawing
        {
            set { _hookSysDrawing = value; }
        }
        internal bool HookVisualStyles
        {
            set { _hookVisualStyles = value; }
        }
        internal bool HookSystemMetrics
        {
            set { _hookSysMetrics = value; }
        }
        internal bool CustomBackgroundPaint
        {
            set { _customBkgrdPaint = value; }
        }
        internal bool EnableAeroOptimizations
        {
            set { _enableAeroOpt = value; }
        }
        internal bool EnableAeroTransitions
        {
            set { _enableAeroTrans = value; }
        }
        internal ToolStripRenderStyle ToolStripStyle
        {
            set { _toolStripStyle = value; }
        }
        internal bool UseSystemFonts
        {
            set { _useSystemFonts = value; }
        }
        /// <summary>
        /// Read when each dialog or window is created and when the system color hooks are set, so a
        /// change alters how later windows are handled.
        /// </summary>
        internal bool SkinNativeDialogs
        {
            set { _skinWin32Dialogs = value; }
        }
        public bool SkinToggleButtons
        {
            set { _skinToggleButtons = value; }
        }
        public bool SkinFlatStyles
        {
            set { _skinFlatStyles = value; }
        }
        public bool FlatMenus
        {
            set { _flatMenus = value; }
        }
        internal bool TextShadowVisible
        {
            set { _textShadowVisible = value; }
        }
        internal bool ShowMDIMenu
        {
            set { _showMDIMenu = value; }
        }
        internal bool ShowFocusCues
        {
            set { _showFocusCues = value; }
        }
        /// <summary>
        /// Reaches the shadow renderer and each window's shadow on the next Refresh that runs the
        /// Shadow or Controls step.
        /// </summary>
        internal ShadowStyle ShadowStyle
        {
            set { _shadowStyle = value; }
        }
        /// <summary>
        /// Read only on the first Refresh in Automatic mode, so it must be set before activation to
        /// have its children hooked.
        /// </summary>
        internal Form HostForm
        {
            set { _hostForm = value; }
        }
        public bool DoubleBufferUI
        {
            set { _doubleBufferUI = value; }
        } 
        /// <summary>
        /// Returns the loaded skin, which is null before LoadSkin and after a non-restorable
        /// removal or Dispose.
        /// </summary>
        internal VisualStyleSkin Skin
        {
            get { return _skin; } 
        }
        #endregion
    }
}
