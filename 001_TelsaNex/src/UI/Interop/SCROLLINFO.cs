/*
 * Field-for-field layout of the Win32 SCROLLINFO structure: size, mask, range, page size, position
 * and thumb tracking position.
 */
using System.Security.Permissions;
using System.Security;

namespace TelsaNex.UI.Interop
{
        internal struct SCROLLINFO
        {
            public uint cbSize;
            public uint fMask;
            public int nMin;
            public int nMax;
            public int nPage;
            public int nPos;
            public int nTrackPos;
        }
}
