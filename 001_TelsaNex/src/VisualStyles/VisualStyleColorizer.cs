/*
 * Drives colorization of a whole skin. It builds one colorized object for the system colors and
 * one for each valid part, then sends every user action to all of them in a loop: set levels,
 * adjust levels, change brightness, change settings, lock, reset and save. The objects live in a
 * name-keyed collection and are also copied once into an array, which every loop walks by index.
 * Each object keeps its own levels and modified flags; this class only pushes settings into them
 * and calls Colorize, Reset or ApplyChanges. After Dispose the collection is null, so no other
 * method can be called.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelsaNex.VisualStyles
{
    internal sealed partial class VisualStyleColorizer : IDisposable
    {

        #region Member Variables

        /// <summary>
        /// Set once the managed cleanup has run, so a second Dispose does nothing.
        /// </summary>
        private bool _disposed;
        private VisualStyleSkin _skin;
        private ColorizedObjectCollection _colorizedElements;
        /// <summary>
        /// Snapshot of the collection's values taken in the constructor, in the hashtable's order,
        /// which is not defined.
        /// </summary>
        private IColorizedObject[] _colorizedObjects;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the VisualStyleColorizer class
        /// </summary>
        public VisualStyleColorizer(VisualStyleSkin skin)
        {
            // Must be assigned before CreateColorizedElements runs, because that method reads
            // _skin rather than its parameter.
            _skin = skin;

            _colorizedElements = CreateColorizedElements(skin);

            // The loops below index this array up to the collection's Count, so both must hold the
            // same objects; an entry added to the collection later would not appear here.
            _colorizedObjects = new IColorizedObject[_colorizedElements.Count];
            _colorizedElements.Values.CopyTo(_colorizedObjects, 0);
        }

        ~VisualStyleColorizer()
        {
            Dispose(false);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases all resources used by this VisualStyleColorizer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit path does any work; when the finalizer passes false, nothing is
        /// released.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                if (_colorizedElements != null)
                    _colorizedElements.Dispose();

                if (_colorizedObjects != null)
                    Array.Clear(_colorizedObjects, 0, _colorizedObjects.Length);

                _skin = null;
                _colorizedElements = null;
                _colorizedObjects = null;
                _disposed = true;
            }
        }

        /// <summary>
        /// Applies color modification changes
        /// </summary>
        public bool ApplyChanges(VisualStyleFile file, string imagePath)
        {
            bool applied = false;

            // Saves only objects that report IsModified, and each object's ApplyChanges clears its
            // own flags. A second call with no colorizing in between therefore writes nothing and
            // returns false.
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                if (colorized.IsModified)
                {
                    applied = true;

                    colorized.ApplyChanges(file, imagePath);
                }
            }

            return applied;
        }

        /// <summary>
        /// Applies color modifications to an element based on the current hue 
        /// and saturation level.
        /// </summary>
        public void ApplyColorization()
        {
            // Re-applies the current levels only to objects marked Colorized; Colorize checks that
            // flag again itself.
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                if (colorized.Colorized)
                    colorized.Colorize();
            }
        }

        /// <summary>
        /// Resets color modifications to an element.
        /// </summary>
        public void ResetColorization(bool resetAll)
        {
            // With resetAll false only colorized objects are restored; with true every object is.
            // A ColorizedPart ignores Reset while locked, whereas ColorizedMetrics restores
            // regardless of Locked.
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                if (colorized.Colorized || resetAll)
                    colorized.Reset();
            }
        }

        /// <summary>
        /// Locks all elements to prevent colorization.
        /// </summary>
        public void LockChanges(bool locked)
        {
            // A locked object skips Colorize, and a locked part also skips Reset and the restores
            // triggered by switching an update flag off.
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                colorized.Locked = locked;
            }
        }

        /// <summary>
        /// Apply color modification settings to all elements.
        /// </summary>
        public void ApplySettings(bool updateImages, bool updateGlyphs, bool updateColors, bool colorizeGrayscale)
        {
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                // Switching an update flag from true to false makes the object restore that
                // category first, unless it is locked. The Colorize that follows then re-applies
                // levels only to the categories still enabled.
                colorized.UpdateColors = updateColors;
                colorized.UpdateImages = updateImages;
                colorized.UpdateGlyphs = updateGlyphs;
                colorized.ColorizeGrayScale = colorizeGrayscale;

                colorized.Colorize();
            }
        }

        /// <summary>
        /// Applies color modifications to an element based on the hue, saturation and brightness level.
        /// </summary>
        public void ApplyLevels(int hue, int saturation, int brightness)
        {
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                // Sets absolute levels with ShiftHueValues false; AdjustLevels differs only by
                // setting it true. Objects not marked Colorized store the numbers, but their
                // Colorize changes nothing.
                colorized.ShiftHueValues = false;
                colorized.Hue = hue;
                colorized.Saturation = saturation;
                colorized.Brightness = brightness;

                // With hue, saturation and brightness all zero, Colorize does nothing, so 0,0,0
                // leaves the last result in place; restoring the originals goes through
                // ResetColorization.
                colorized.Colorize();
            }
        }

        /// <summary>
        /// Adjusts color modifications to an element based on the hue, 
        /// saturation and brightness level.
        /// </summary>
        public void AdjustLevels(int hue, int saturation, int brightness)
        {
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                colorized.ShiftHueValues = true;
                colorized.Hue = hue;
                colorized.Saturation = saturation;
                colorized.Brightness = brightness;

                colorized.Colorize();
            }
        }

        /// <summary>
        /// Adjusts the brightness of an element.
        /// </summary>
        public void AdjustBrightness(int level)
        {
            for (int i = 0; i < _colorizedElements.Count; i++)
            {
                IColorizedObject colorized = _colorizedObjects[i];

                // Changes brightness only; hue, saturation and ShiftHueValues keep whatever the
                // last ApplyLevels or AdjustLevels call left.
                colorized.Brightness = level;

                colorized.Colorize();
            }
        }
        #endregion

        #region Private Methods

        private ColorizedObjectCollection CreateColorizedElements(VisualStyleSkin skin)
        {
            ColorizedObjectCollection collection = new ColorizedObjectCollection();

            // System Metrics
            ColorizedMetrics metrics = new ColorizedMetrics(_skin.Metrics);

            // The system colors use a fixed key. Keys are compared without case, so a part whose
            // Schema matched this key in any casing would make Add throw.
            collection.Add("SYSCOLORS", metrics);

            // Colorized Elements
            ICollection elementCollection = _skin.Elements.Values;

            foreach (object element in elementCollection)
            {
                VisualStylePart part = element as VisualStylePart;

                // Entries that are not parts, and parts whose IsValid is false, are skipped, so
                // they are never colorized or saved.
                if (part != null && part.IsValid)
                {
                    ColorizedPart colorizedElement = new ColorizedPart(part);

                    // Keyed by Schema, the same name ColorizedPart.ApplyChanges uses to find its
                    // section in the theme file.
                    collection.Add(part.Schema, colorizedElement);
                }
            }

            return collection;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a collection of elements designed for colorization
        /// </summary>
        public ColorizedObjectCollection ColorizedElements
        {
            // Returns the live collection, not a copy; after Dispose it is null.
            get { return _colorizedElements; }
        }

        #endregion

    }

}
