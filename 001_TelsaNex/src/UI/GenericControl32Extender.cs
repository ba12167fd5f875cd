/*
 * Repaints a native window's background and text colors from an IStaticRenderer: WndProc routes
 * erase-background, set-text and reflected static color messages to handlers that read colors, a
 * brush and an off-screen surface from the renderer, and passes every other message to the base
 * class. The Renderer setter has to run before any of these messages arrive, since each handler
 * dereferences _renderer.
 */
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
   internal sealed class GenericControl32Extender : Win32ExtenderControl
   {
      private IStaticRenderer _renderer;

      public GenericControl32Extender(System.IntPtr hWnd)
         : base(hWnd)
      {
      }

      protected override void WndProc(ref Win32ExtenderControl.Message m)
      {
         switch (m.Msg)
         {
            case (int)WindowMessages.WM_ERASEBKGND:
               WmEraseBkgrd (ref m);
               break;
            case (int)WindowMessages.WM_SETTEXT:
               WmSetText(ref m);
               break;
            case (int)ReflectMessages.OCM_CTLCOLORSTATIC:
               SmReflectCtlColorStatic(ref m);
               break;
            default:
               base.WndProc(ref m);
               break;
         }
      }

      private void WmEraseBkgrd(ref Win32ExtenderControl.Message m)
      {
         NativeMethods.RECT targetRect;
            
         // For WM_ERASEBKGND the WParam is the device context; its clip box limits the fill to the
         // area being erased, and an empty box skips painting.
         NativeMethods.GetClipBox(m.WParam, out targetRect);

         RectangleX target = NativeHelper.ToRectangle(targetRect);
         if (target.IsValid)
         {
            RectangleX client = NativeHelper.GetClientRect(m.HWnd);
            GDISurface surface = _renderer.GetSurface(client.Size);

            surface.SelectClip(target);
            surface.FillRectangle(target, _renderer.BackColor);
            surface.BitBlt(m.WParam, target);
         }
         // Returning nonzero tells Windows the background counts as erased, even when the clip box
         // was empty.
         m.Result = new System.IntPtr(1);
      }

      private void SmReflectCtlColorStatic(ref Win32ExtenderControl.Message m)
      {
         NativeMethods.SetTextColor(m.WParam, _renderer.TextColor.Value);
         NativeMethods.SetBkColor(m.WParam, _renderer.BackColor.Value);
         // The returned brush handle paints the control's background, so text color, text
         // background and brush all come from the same renderer.
         m.Result = _renderer.BkgrdBrush.Handle;
      }

      private void WmSetText(ref Win32ExtenderControl.Message m)
      {
         // The base call stores the new text first; only then is the control redrawn, so the new
         // text shows with the renderer's colors.
         base.WndProc(ref m);
         this.Redraw();
         m.Result = new System.IntPtr(1);
      }

      public override object Renderer
      {
         get  
         {
            return _renderer;
         }
         set  
         {
            _renderer = (IStaticRenderer)value;
            base.Renderer = value;
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (!IsDisposed)
            {
               _renderer  = null;
            }
         }
         base.Dispose(disposing);
      }

      protected override void InitializeControl(System.IntPtr handle)
      {
         base.InitializeControl(handle);
      }
   }
}
