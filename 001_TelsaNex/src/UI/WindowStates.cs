/*
 * Holds a copy of a window's style bits, read once through GetWindowLongInt with GWL_STYLE, and
 * answers questions about single flags. Setters change only this copy, never the window. Because
 * it is a struct, every assignment copies the bits. Empty and IsEmpty both mean that no bit is
 * set.
 */
using System;
using System.Windows.Forms;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal struct WindowStates
    {
        #region Fields
        /// <summary>
        /// Raw style bits. Every property reads or changes it by masking with NativeConstants
        /// flags.
        /// </summary>
        private int _winStates;
        #endregion
        #region Constructors and Destructors

        public WindowStates(IntPtr handle)
        {
            // unchecked lets the int casts of native constants keep their bit patterns instead of
            // raising overflow errors when a value exceeds int.MaxValue.
            unchecked
            {
                _winStates = NativeHelper.GetWindowLongInt(handle, (int)NativeConstants.GWL_STYLE);
            }
        }

        /// <summary>
        /// Never assigned, so it keeps default all-clear bits and Empty.IsEmpty is true.
        /// </summary>
        private static WindowStates _empty;
        #endregion
        #region Methods

        /// <summary>
        /// Reports only six flags, in a fixed order, each as a plus sign, a name and a trailing
        /// space. Example: visible with a vertical scroll bar gives "Style: +WS_VISIBLE +WS_VSCROLL
        /// ", and no reported flag gives "Style: ".
        /// </summary>
        public override string ToString()
        {
            unchecked
            {
                string value = "Style: ";
                if ((_winStates & (int)NativeConstants.WS_DISABLED) != 0)
                {
                    value += "+WS_DISABLED ";
                }
                if ((_winStates & (int)NativeConstants.WS_VISIBLE) != 0)
                {
                    value += "+WS_VISIBLE ";
                }
                if ((_winStates & (int)NativeConstants.WS_HSCROLL) != 0)
                {
                    value += "+WS_HSCROLL ";
                }
                if ((_winStates & (int)NativeConstants.WS_VSCROLL) != 0)
                {
                    value += "+WS_VSCROLL ";
                }
                if ((_winStates & (int)NativeConstants.WS_MINIMIZE) != 0)
                {
                    value += "+WS_MINIMIZE ";
                }
                if ((_winStates & (int)NativeConstants.WS_MAXIMIZE) != 0)
                {
                    value += "+WS_MAXIMIZE ";
                }
                return value;
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Replaces all bits at once on set, with no masking.
        /// </summary>
        public int WinStates
        {
            get
            {
                return _winStates;
            }
            set
            {
                _winStates = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return _winStates == 0;
            }
        }

        /// <summary>
        /// Each setter ORs the flag in for true and ANDs with its complement for false, leaving
        /// every other bit unchanged. Example: bits VISIBLE|DISABLED with Disabled = false leaves
        /// only VISIBLE.
        /// </summary>
        public bool Disabled
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & (int)NativeConstants.WS_DISABLED) != 0);
                }
            }
            set
            {
                unchecked
                {
                    if (value)
                    {
                        _winStates |= (int)NativeConstants.WS_DISABLED;
                    }
                    else
                    {
                        _winStates &= ~(int)NativeConstants.WS_DISABLED;
                    }
                }
            }
        }

        public bool HScrollBar
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & (int)NativeConstants.WS_HSCROLL) != 0);
                }
            }
            set
            {
                unchecked
                {
                    if (value)
                    {
                        _winStates |= (int)NativeConstants.WS_HSCROLL;
                    }
                    else
                    {
                        _winStates &= ~(int)NativeConstants.WS_HSCROLL;
                    }
                }
            }
        }

        public bool VScrollBar
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & (int)NativeConstants.WS_VSCROLL) != 0);
                }
            }
            set
            {
                unchecked
                {
                    if (value)
                    {
                        _winStates |= (int)NativeConstants.WS_VSCROLL;
                    }
                    else
                    {
                        _winStates &= ~(int)NativeConstants.WS_VSCROLL;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only, and true when either scroll bar flag is set.
        /// </summary>
        public bool ScrollBars
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & ((int)NativeConstants.WS_VSCROLL | (int)NativeConstants.WS_HSCROLL)) != 0);
                }
            }
        }

        /// <summary>
        /// Read-only. The minimize state can only be changed by replacing WinStates.
        /// </summary>
        public bool Minimized
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & (int)NativeConstants.WS_MINIMIZE) != 0);
                }
            }
        }

        public bool Maximized
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & (int)NativeConstants.WS_MAXIMIZE) != 0);
                }
            }
        }

        public bool Visible
        {
            get
            {
                unchecked
                {
                    return (((int)(_winStates) & (int)NativeConstants.WS_VISIBLE) != 0);
                }
            }
            set
            {
                unchecked
                {
                    if (value)
                    {
                        _winStates |= (int)NativeConstants.WS_VISIBLE;
                    }
                    else
                    {
                        _winStates &= ~(int)NativeConstants.WS_VISIBLE;
                    }
                }
            }
        }

        /// <summary>
        /// True only when neither minimize nor maximize is set, so an empty value counts as
        /// restored.
        /// </summary>
        public bool Restored
        {
            get
            {
                unchecked
                {
                    return ((_winStates & ((int)NativeConstants.WS_MINIMIZE | (int)NativeConstants.WS_MAXIMIZE)) == 0);
                }
            }
        }

        public static WindowStates Empty
        {
            get { return _empty; }
        }
        #endregion
    }
}
