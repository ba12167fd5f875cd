/*
 * Stores the colorized objects by name in a Hashtable whose keys are compared ordinally and
 * without case. It also declares the IColorizedObject contract that ColorizedPart and
 * ColorizedMetrics both implement. The colorizer fills the collection once through the internal
 * Add, reads it back by name or through Values, and disposes it, which disposes every stored
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelsaNex.VisualStyles
{
    internal sealed partial class VisualStyleColorizer
    {

        /// <summary>
        /// A Hashtable wrapper that owns its values: disposing the collection disposes every object
        /// in it.
        /// </summary>
        internal sealed class ColorizedObjectCollection : ICollection, IDisposable
        {

            #region Member Variables

            private Hashtable _colorizedElements;
            private bool _disposed;

            #endregion

            #region Construction

            /// <summary>
            /// Initializes a new instance of the ColorizedObjectCollection class
            /// </summary>
            public ColorizedObjectCollection()
            {
                // Keys ignore case, so Button and BUTTON name the same entry, and adding both
                // makes Add throw.
                _colorizedElements = new Hashtable(StringComparer.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Release unmanaged resources and perform other cleanup operations before 
            /// garbage collection.
            /// </summary>
            ~ColorizedObjectCollection()
            {
                Dispose(false);
            }

            #endregion

            #region ICollection Members

            public bool IsSynchronized { get { return false; } }
            public int Count { get { return _colorizedElements.Count; } }

            /// <summary>
            /// Copies the values only, not keys or pairs, in the hashtable's unspecified order.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                _colorizedElements.Values.CopyTo(array, index);
            }

            public object SyncRoot { get { return null; } }

            #endregion

            #region IEnumerable Members

            /// <summary>
            /// Unlike CopyTo, enumeration yields DictionaryEntry pairs of name and object, so a
            /// foreach over the collection must use DictionaryEntry.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return _colorizedElements.GetEnumerator();
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Releases all resources used by this ColorizedObjectCollection
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            internal void Dispose(bool disposing)
            {
                if (disposing && !_disposed)
                {
                    ICollection elements = _colorizedElements.Values;

                    // Every value is cast to IDisposable; all stored values are IColorizedObject,
                    // which extends it.
                    foreach (IDisposable elem in elements)
                        if (elem != null) elem.Dispose();

                    _colorizedElements.Clear();
                    _colorizedElements = null;
                    _disposed = true;
                }
            }

            #endregion

            #region Public Access Methods

            /// <summary>
            /// Gets the item with the specified name.
            /// </summary>
            public IColorizedObject this[string name]
            {
                // A missing name returns null rather than throwing.
                get { return (IColorizedObject)_colorizedElements[name]; }
            }

            /// <summary>
            /// Adds an item to the collection
            /// </summary>
            internal void Add(string name, IColorizedObject value)
            {
                // Throws if the name already exists in any casing.
                _colorizedElements.Add(name, value);
            }

            public bool Contains(string name)
            {
                return _colorizedElements.ContainsKey(name);
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Live view of the keys, in the same unspecified order as Values.
            /// </summary>
            public ICollection Names
            {
                get { return _colorizedElements.Keys; }
            }

            /// <summary>
            /// Live view that the colorizer copies into its array at construction.
            /// </summary>
            public ICollection Values
            {
                get { return _colorizedElements.Values; }
            }

            #endregion

        }

        /// <summary>
        /// The surface the colorizer drives: it sets levels and flags in bulk, then calls Colorize
        /// to recompute, Reset to restore backups, Refresh to rebase them and ApplyChanges to write
        /// what changed.
        /// </summary>
        internal interface IColorizedObject : IDisposable
        {
            int Hue { get; set; }
            int Saturation { get; set; }
            int Brightness { get; set; }
            bool Colorized { get; set; }
            bool Locked { get; set; }
            bool UpdateColors { get; set; }
            bool UpdateImages { get; set; }
            bool UpdateGlyphs { get; set; }
            bool ColorizeGrayScale { get; set; }
            bool ShiftHueValues { get; set; }
            /// <summary>
            /// True while changes exist that ApplyChanges has not written.
            /// </summary>
            bool IsModified { get; }

            void ApplyChanges(VisualStyleFile file, string imagePath);
            /// <summary>
            /// schema names the single backup to rebase; ColorizedMetrics ignores it and rebases
            /// all of its backups.
            /// </summary>
            void Refresh(string schema);
            void Reset();
            void Colorize();
        }
    }
}
