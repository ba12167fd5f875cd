/*
 * Carries either a native window handle or a managed Control, depending on which constructor was
 * used; the other property stays at its default, IntPtr.Zero or null, so readers must check which
 * one is set.
 */
using System;
using System.Windows.Forms;

namespace TelsaNex.UI
{
    internal sealed class ChildHandleCreatedEventArgs : EventArgs
    {
        private IntPtr _handle;
        private Control _control;

        public ChildHandleCreatedEventArgs(IntPtr handle)
        {
            _handle = handle;
        }

        public ChildHandleCreatedEventArgs(Control control)
        {
            _control = control;
        }

        internal IntPtr Handle
        {
            get
            {
                return _handle;
            }
        }

        internal Control Control
        {
            get
            {
                return _control;
            }
        }
    }
}
