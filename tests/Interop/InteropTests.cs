/*
 * Tests four native wrappers of the library against live Windows objects. Styles written with
 * NativeHelper.SetWindowLong are read back through WindowStyles, and a GDIBitmap round-trips
 * pixels through Copy and ToBitmap. HookManager switches hooks on and off, and Platform reports
 * the Windows version. The hook test shuts the manager down in finally, so a failed assertion does
 * not leave hooks set for later tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI;
using TelsaNex.UI.Interop;
using Xunit;

namespace Tests.Interop
{
    /// <summary>One caller per mapped DLL, through the library's own code, checking what comes back.</summary>
    public class InteropTests
    {
        [Fact]
        public void WindowStylesReadWhatNativeHelperWroteOnARealWindow()
        {
            using (Form form = new Form())
            {
                // Reading Handle creates the native window, so the styles below are set on a real
                // window.
                IntPtr handle = form.Handle;
                NativeHelper.SetWindowLong(handle, NativeConstants.GWL_EXSTYLE, NativeConstants.WS_EX_TOOLWINDOW | NativeConstants.WS_EX_CLIENTEDGE);
                // GWL_STYLE replaces the whole style word, and neither Child nor Layered is in
                // either value written, so both must read false.
                NativeHelper.SetWindowLong(handle, NativeConstants.GWL_STYLE, NativeConstants.WS_CAPTION | NativeConstants.WS_SIZEBOX);

                WindowStyles styles = new WindowStyles(handle);

                Assert.True(styles.ToolWindow && styles.ClientEdge && styles.Caption && styles.Sizable);
                Assert.False(styles.Child || styles.Layered);
            }
        }

        [Fact]
        public void GDIBitmapKeepsPixelsThroughCopyAndBack()
        {
            // Four opaque colours for the 2x2 bitmap, placed row by row: index i goes to (i % 2, i
            // / 2), so index 3, White, lands at (1, 1).
            Color[] colors = { Color.FromArgb(255, 200, 10, 20), Color.FromArgb(255, 0, 128, 255), Color.FromArgb(255, 30, 60, 90), Color.White };
            using (Bitmap source = new Bitmap(2, 2, PixelFormat.Format32bppArgb))
            {
                for (int i = 0; i < 4; i++)
                    source.SetPixel(i % 2, i / 2, colors[i]);

                using (GDIBitmap bitmap = new GDIBitmap(source))
                using (GDIBitmap copy = new GDIBitmap(2, 2))
                {
                    copy.Copy(bitmap);
                    // The copy must hold the same raw bits as the source, compared as whole byte
                    // arrays.
                    Assert.Equal(bitmap.GetBitmapBits(), copy.GetBitmapBits());
                    using (Bitmap back = bitmap.ToBitmap())
                    {
                        for (int i = 0; i < 4; i++)
                            Assert.Equal(colors[i].ToArgb(), back.GetPixel(i % 2, i / 2).ToArgb());
                    }
                }
            }
        }

        [Fact]
        public void HookManagerStartsSetsAndEndsTheHooks()
        {
            Assert.True(HookManager.Initialize(HookApiFlags.ENABLEDHOOKS, AppDomain.CurrentDomain.BaseDirectory));
            try
            {
                // EnableSystemHooks returns the mask in force before the call: NONE at first, then
                // GETSYSCOLOR once the first hook is on.
                Assert.Equal(HookApiFlags.NONE, HookManager.EnableSystemHooks(HookApiFlags.GETSYSCOLOR, true));
                Assert.Equal(HookApiFlags.GETSYSCOLOR, HookManager.EnableSystemHooks(HookApiFlags.DRAWEDGE, true));
                Assert.Equal(HookApiFlags.GETSYSCOLOR | HookApiFlags.DRAWEDGE, HookManager.HookMask);
            }
            finally
            {
                Assert.True(HookManager.Shutdown());
            }
            // After Shutdown the mask is back to NONE, so no hook bits outlive the manager.
            Assert.Equal(HookApiFlags.NONE, HookManager.HookMask);
        }

        [Fact]
        public void PlatformReadsTheWindowsVersion()
        {
            Assert.True(Platform.IsWin70 && Platform.IsWinVistaPlus);
        }
    }
}
