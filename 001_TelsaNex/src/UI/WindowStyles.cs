/*
 * Holds a copy of a window's style and extended style bits (read through GetWindowLongInt, or
 * given as the WM_CREATE style values) and answers questions about the frame they describe.
 * WinStyle and WinExStyle change only this copy, never the window. Empty and IsEmpty mean that
 * no bit is set.
 */
using System;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
    internal struct WindowStyles
    {
        public const int WS_HSCROLL = NativeConstants.WS_HSCROLL;
        public const int WS_VSCROLL = NativeConstants.WS_VSCROLL;

        private int _winStyle;
        private int _winExStyle;

        public WindowStyles(IntPtr handle)
        {
            _winStyle = NativeHelper.GetWindowLongInt(handle, NativeConstants.GWL_STYLE);
            _winExStyle = NativeHelper.GetWindowLongInt(handle, NativeConstants.GWL_EXSTYLE);
        }

        public WindowStyles(IntPtr winStyle, IntPtr winExStyle)
        {
            _winStyle = NativeHelper.TOINT32(winStyle);
            _winExStyle = NativeHelper.TOINT32(winExStyle);
        }

        public static WindowStyles Empty
        {
            get { return new WindowStyles(); }
        }

        public int WinStyle
        {
            get { return _winStyle; }
            set { _winStyle = value; }
        }

        public int WinExStyle
        {
            get { return _winExStyle; }
            set { _winExStyle = value; }
        }

        public bool IsEmpty
        {
            get { return _winStyle == 0 && _winExStyle == 0; }
        }

        public bool Caption
        {
            get { return (_winStyle & NativeConstants.WS_CAPTION) == NativeConstants.WS_CAPTION; }
        }

        public bool Border
        {
            get { return (_winStyle & NativeConstants.WS_BORDER) != 0; }
        }

        public bool Sizable
        {
            get { return (_winStyle & NativeConstants.WS_SIZEBOX) != 0; }
        }

        /// <summary>A dialog frame: the modal-frame extended style, or WS_DLGFRAME without a sizing frame.</summary>
        public bool FixedFrame
        {
            get { return DialogModalFrame || ((_winStyle & NativeConstants.WS_DLGFRAME) != 0 && !Sizable); }
        }

        /// <summary>Any non-client frame: a border, a dialog frame or a sizing frame.</summary>
        public bool Framed
        {
            get { return Border || FixedFrame || Sizable; }
        }

        public bool Child
        {
            get { return (_winStyle & NativeConstants.WS_CHILD) != 0; }
        }

        public bool SysMenu
        {
            get { return (_winStyle & NativeConstants.WS_SYSMENU) != 0; }
        }

        public bool MaximizeBox
        {
            get { return (_winStyle & NativeConstants.WS_MAXIMIZEBOX) != 0; }
        }

        public bool MinimizeBox
        {
            get { return (_winStyle & NativeConstants.WS_MINIMIZEBOX) != 0; }
        }

        public bool Maximized
        {
            get { return (_winStyle & NativeConstants.WS_MAXIMIZE) != 0; }
        }

        public bool HScrollBar
        {
            get { return (_winStyle & NativeConstants.WS_HSCROLL) != 0; }
        }

        public bool VScrollBar
        {
            get { return (_winStyle & NativeConstants.WS_VSCROLL) != 0; }
        }

        /// <summary>The DS_MODALFRAME style of dialog templates.</summary>
        public bool ModalDialog
        {
            get { return (_winStyle & NativeConstants.DS_MODALFRAME) != 0; }
        }

        public bool DialogModalFrame
        {
            get { return (_winExStyle & NativeConstants.WS_EX_DLGMODALFRAME) != 0; }
        }

        public bool ClientEdge
        {
            get { return (_winExStyle & NativeConstants.WS_EX_CLIENTEDGE) != 0; }
        }

        public bool ToolWindow
        {
            get { return (_winExStyle & NativeConstants.WS_EX_TOOLWINDOW) != 0; }
        }

        public bool HelpBox
        {
            get { return (_winExStyle & NativeConstants.WS_EX_CONTEXTHELP) != 0; }
        }

        public bool Layered
        {
            get { return (_winExStyle & NativeConstants.WS_EX_LAYERED) != 0; }
        }
    }
}
