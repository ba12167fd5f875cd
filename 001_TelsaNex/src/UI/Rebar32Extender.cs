/*
 * Takes over the background painting of a native rebar window. WM_PAINT and WM_ERASEBKGND both
 * fill the area to be updated with the renderer's background brush, and every other message goes
 * to the native control. InitializeControl sets the rebar's highlight and shadow colors to the
 * renderer's back color, so Renderer must be set before the handle is initialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using TelsaNex.UI.Resources;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
   internal sealed class Rebar32Extender : Win32ExtenderControl
   {
      private IRebarRenderer  _renderer;

      public Rebar32Extender(IntPtr hWnd) : base(hWnd)
      {
      }

      protected override void WndProc(ref Win32ExtenderControl.Message m)
      {
         switch (m.Msg)
         {
            case NativeMethods.WM_PAINT:
               WmPaint(ref m);
               break;
            case NativeMethods.WM_ERASEBKGND:
               WmEraseBkgrd(ref m);
               break;
            default:
               // Forward all other messages to the native control
               base.WndProc(ref m);
               break;
         }
      }

      private void WmPaint(ref Win32ExtenderControl.Message m)
      {
         NativeMethods.PAINTSTRUCT ps;
         IntPtr hDC = NativeMethods.BeginPaint(m.HWnd, out ps);

         RectangleX rcPaint = NativeHelper.ToRectangle(ps.rcPaint);
         if (rcPaint.IsValid)
         {
            RectangleX rcClient = NativeHelper.GetClientRect(m.HWnd);
            GDISurface surface = _renderer.GetSurface(rcClient.Size);
            // Attaching the paint DC lets the fill draw straight onto the screen DC; Detach must
            // follow before EndPaint.
            surface.Attach(hDC);

            surface.FillRectangle(rcPaint, _renderer.BkgrdBrush);

            surface.Detach(hDC);
         }

         NativeMethods.EndPaint(m.HWnd, ref ps);
         m.Result = IntPtr.Zero;
      }

      private void WmEraseBkgrd(ref Win32ExtenderControl.Message m)
      {
         NativeMethods.RECT rcClip;
         // wParam is the DC to erase; its clip box limits the fill to the area Windows wants
         // erased.
         NativeMethods.GetClipBox(m.WParam, out rcClip);
         RectangleX rcPaint = NativeHelper.ToRectangle(rcClip);
         if (rcPaint.IsValid)
         {
            RectangleX rcClient = NativeHelper.GetClientRect(m.HWnd);
            GDISurface surface = _renderer.GetSurface(rcClient.Size);
            surface.SelectClip(rcPaint);
            surface.FillRectangle(rcPaint, _renderer.BkgrdBrush);
            // Because the surface is still in selected in the DC
            // and we are not sure that nobody modified it, we don't call
            // the Detach method.
            surface.BitBlt(m.WParam, rcPaint);
         }
         // Returning 1 reports the background as erased, so the default erase does not paint over
         // the fill.
         m.Result = new IntPtr(1);
      }

      public override object Renderer
      {
         get
         {
            return _renderer;
         }
         set
         {
            // The cast means a renderer that does not implement IRebarRenderer is rejected here
            // with an exception.
            _renderer = (IRebarRenderer)value;
            base.Renderer = value;
         }
      }

      protected override void Dispose (bool disposing)
      {
         if (disposing && !IsDisposed)
         {
            _renderer = null;
         }
         base.Dispose(disposing);
      }

      protected override void InitializeControl(IntPtr handle)
      {
         base.InitializeControl (handle);

         NativeMethods.COLORSCHEME rebarColor;
         rebarColor = new NativeMethods.COLORSCHEME();
         // RB_SETCOLORSCHEME requires dwSize to hold the structure size.
         rebarColor.dwSize = Marshal.SizeOf(typeof(NativeMethods.COLORSCHEME));
         rebarColor.clrBtnHighlight = _renderer.BackColor.Value;
         // Using the back color for both highlight and shadow makes the band edges the same color
         // as the background, so they do not show as separate lines.
         rebarColor.clrBtnShadow = _renderer.BackColor.Value;
         NativeMethods.SendMessageW(handle, NativeMethods.RB_SETCOLORSCHEME, 0, ref rebarColor);
      }
   }
}
