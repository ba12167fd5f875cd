/*
 * Defines the skinning options and the component that carries them to a SkinContext. The setters
 * for targets, shadow, tool strips and tags store their value and call UpdateContext.
 * UpdateContext does nothing until a context exists; after that it copies all five options onto
 * the context and refreshes only the parts named by the RefreshAction flags. Setting SkinFile at
 * run time makes LoadSkin check the licence and, when it is validated, makes ApplySkinFile create,
 * load and fully refresh the context, which also sends options set earlier. ApplySkin and
 * RemoveSkin forward to the context and do nothing before it exists.
 */
using System.Xml.XPath;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Hashtable = System.Collections.Hashtable;
using DesignerAttribute = System.ComponentModel.DesignerAttribute;
using DesignerCategoryAttribute = System.ComponentModel.DesignerCategoryAttribute;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;
using System.IO;
using TelsaNex.Licensing;
using TelsaNex.VisualStyler.Licensing;

namespace TelsaNex.VisualStyler
{
        /// <summary>
        /// Shadow size copied to the context; changing it refreshes only RefreshAction.Shadow.
        /// </summary>
        public enum ShadowStyle
        {
                None,
                Small,
                Medium,
                Bold
        }

        public enum SkinMode
        {
                Manual,
                Automatic
        }
        
        /// <summary>
        /// Which kinds of window the context skins; the component starts at FormsAndControls, and a
        /// change refreshes Controls and Redraw in one Refresh call.
        /// </summary>
        public enum TargetControls
        {
                None,
                Forms,
                Controls,
                FormsAndControls
        }

        /// <summary>
        /// Tool strip renderer choice; the component starts at System, and a change refreshes only
        /// RefreshAction.ToolStrips.
        /// </summary>
        public enum ToolStripRenderStyle
        {
                System,
                Professional,
                Mixed,
                OfficeBlue,
                OfficeOlive,
                OfficeSilver,
                OfficeRoyale,
                OfficeAuto
        }

        /// <summary>
        /// Skins the program's forms and controls from a skin file. Setting SkinFile at run time
        /// checks the licence, creates the thread's skin context with SkinMode, loads the skin into
        /// it and applies it; the other settings reach the context then and on every later change.
        /// Disposing the component removes the skin.
        /// </summary>
        [Designer(typeof(Design.VisualStylerDesigner))]
        public class VisualStyler : Component
        {
                /// <summary>
                /// Starting values of IncludeSkinTag and ExcludeSkinTag; the setters accept any
                /// string, null included, and pass it to the context unchanged, refreshing only
                /// RefreshAction.Controls.
                /// </summary>
                public const string DefaultIncludeSkinTag = "XS";
                public const string DefaultExcludeSkinTag = "XNS";

                /// <summary>
                /// Null until ApplySkinFile gets a context from SkinManager.CreateContext, and
                /// again after Dispose; every member that uses it checks for null first, so before
                /// a skin loads, option changes are only stored and ApplySkin does nothing.
                /// </summary>
                private SkinContext _context;
                private string _skinFile;
                private SkinMode _skinMode = SkinMode.Automatic;
                private TargetControls _targetControls = TargetControls.FormsAndControls;
                private ShadowStyle _shadowStyle = ShadowStyle.Small;
                private ToolStripRenderStyle _toolStripStyle = ToolStripRenderStyle.System;
                private string _includeTag = DefaultIncludeSkinTag;
                private string _excludeTag = DefaultExcludeSkinTag;
                /// <summary>
                /// Its SavedKey is the key handed to LicenseValidator.Validate; with no licence
                /// set, null is passed instead.
                /// </summary>
                private VisualStylerLicense _license;

                public VisualStyler()
                {
                }

                /// <summary>
                /// Once the component is in the container, disposing the container disposes this
                /// component too, which runs Dispose and removes the skin.
                /// </summary>
                public VisualStyler(IContainer container)
                {
                        container.Add(this);
                }

                public string SkinFile
                {
                        get { return _skinFile; }
                        set
                        {
                                // Stored before loading so that ApplySkinFile opens the new path;
                                // in design mode, or for null, only the path is stored, and null
                                // does not take off a skin already applied.
                                _skinFile = value;
                                if (!DesignMode && value != null)
                                        LoadSkin();
                        }
                }

                /// <summary>
                /// Read when the context is created, so it must be set before SkinFile.
                /// </summary>
                public SkinMode SkinMode
                {
                        get { return _skinMode; }
                        // Unlike the other option setters, this does not call UpdateContext, so an
                        // existing context keeps the mode it was created with.
                        set { _skinMode = value; }
                }

                public TargetControls TargetControls
                {
                        get { return _targetControls; }
                        set { _targetControls = value; UpdateContext(SkinContext.RefreshAction.Controls | SkinContext.RefreshAction.Redraw); }
                }

                public ShadowStyle ShadowStyle
                {
                        get { return _shadowStyle; }
                        set { _shadowStyle = value; UpdateContext(SkinContext.RefreshAction.Shadow); }
                }

                public ToolStripRenderStyle ToolStripStyle
                {
                        get { return _toolStripStyle; }
                        set { _toolStripStyle = value; UpdateContext(SkinContext.RefreshAction.ToolStrips); }
                }

                public string IncludeSkinTag
                {
                        get { return _includeTag; }
                        set { _includeTag = value; UpdateContext(SkinContext.RefreshAction.Controls); }
                }

                public string ExcludeSkinTag
                {
                        get { return _excludeTag; }
                        set { _excludeTag = value; UpdateContext(SkinContext.RefreshAction.Controls); }
                }

                public VisualStylerLicense License
                {
                        get { return _license; }
                        set { _license = value; }
                }

                /// <summary>
                /// Skins the form and its controls; in SkinMode.Manual the only way they are skinned.
                /// </summary>
                public void ApplySkin(Form form)
                {
                        if (_context != null)
                                _context.ApplySkin(form);
                }

                /// <summary>
                /// Takes the skin off the form and its controls.
                /// </summary>
                public void RemoveSkin(Form form)
                {
                        if (_context != null)
                                _context.RemoveSkin(form);
                }

                /// <summary>
                /// Nothing is skinned unless LicenseValidator has validated a key; an empty key throws
                /// its LicenseException from here.
                /// </summary>
                private void LoadSkin()
                {
                        // Validate runs on every run-time SkinFile assignment; its outcome is read
                        // back from the static LicenseValidator.State rather than from a return
                        // value.
                        LicenseValidator.Validate(GetType(), this, true, _license == null ? null : _license.SavedKey);
                        // A mask test: State may hold other bits, so only the Validated bit
                        // counts; if that bit is clear, no context is created and the method
                        // returns without error.
                        if ((LicenseValidator.State & (uint)LicenseValidator.LicenseState.Validated) != (uint)LicenseValidator.LicenseState.Validated)
                                return;

                        ApplySkinFile();
                }

                /// <summary>
                /// Once the licence is validated: creates the thread's skin context, loads SkinFile into
                /// it and applies it.
                /// </summary>
                internal void ApplySkinFile()
                {
                        // A null result leaves _context null, so nothing is loaded and later
                        // option changes are only stored.
                        _context = SkinManager.CreateContext(_skinMode);
                        if (_context == null)
                                return;

                        // File.OpenRead throws for a missing or unreadable path, and that
                        // exception leaves through the SkinFile setter; the using block closes the
                        // stream whether or not LoadSkin throws.
                        using (Stream stream = File.OpenRead(_skinFile))
                                _context.LoadSkin(stream);
                        // Sends every current option at once, covering values set before the
                        // context existed.
                        UpdateContext(SkinContext.RefreshAction.All);
                }

                /// <summary>
                /// Copies all five options every time, not just the changed one, so the context
                /// always matches the component; action limits only what Refresh redoes. Example:
                /// setting ShadowStyle to Bold copies every field, then refreshes just Shadow.
                /// </summary>
                private void UpdateContext(SkinContext.RefreshAction action)
                {
                        if (_context == null)
                                return;

                        _context.TargetControls = _targetControls;
                        _context.ShadowStyle = _shadowStyle;
                        _context.ToolStripStyle = _toolStripStyle;
                        _context.IncludeTag = _includeTag;
                        _context.ExcludeTag = _excludeTag;
                        _context.Refresh(action);
                }

                /// <summary>
                /// Runs only on explicit disposal while a context exists: calls
                /// RemoveApplicationSkin(false), shuts the context down through SkinManager and
                /// clears the field, so a second Dispose skips this block.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                        if (disposing && _context != null)
                        {
                                _context.RemoveApplicationSkin(false);
                                SkinManager.ShutdownContext();
                                _context = null;
                        }
                        base.Dispose(disposing);
                }
        }
}
