/*
 * Holds a native icon handle, either loaded by resource ID through LoadIconW with a null module
 * handle or supplied directly by the caller, and exposes it through Handle.
 */
using System;

using TelsaNex.Drawing.Interop;

namespace TelsaNex.Drawing
{
    internal sealed class GDIIcon
    {
        private IntPtr _handle;

        public GDIIcon(uint resourceID)
        {
            _handle = NativeMethods.LoadIconW(IntPtr.Zero, new IntPtr(resourceID));
            GC.SuppressFinalize(this);
        }

        public GDIIcon(IntPtr handle)
        {
            _handle = handle;
            GC.SuppressFinalize(this);
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }
    }
}
