/*
 * Adapts a Windows Forms ListView to a list view renderer. While the control is extended, its
 * colors are swapped for renderer colors, and they are put back when it is restored. The
 * non-client border is sized in OnNcCalcLayout and drawn in OnNcPaint. The native header child
 * window is looked up when the handle is initialized and, if still unknown, again when the list
 * view reports a child creation, and it is announced through ChildHandleCreated. The colors
 * captured in the constructor are the originals that both color methods work from. After each
 * color change, WM_SYSCOLORCHANGE is posted and the control is invalidated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
   internal sealed class ListViewExtender : ScrollableControlExtender, IChildHandle, IPaletteControl
   {
      private IListViewRenderer           _renderer;
      private ListView                    _control;
      /// <summary>
      /// Handle of the SysHeader32 child window; it stays zero until found and is exposed through
      /// ChildHandle.
      /// </summary>
      private IntPtr                      _headerHWND;
      /// <summary>
      /// These colors are only assigned in the constructor: UpdateControlColors maps them and
      /// RestoreControlColors writes them back, so renderer colors never replace the originals kept
      /// here.
      /// </summary>
      private Color                       _backColor;
      private Color                       _foreColor;
      public event ChildHandleCreatedEventHandler ChildHandleCreated;

      public ListViewExtender(ListView control)
         : base(control, new ScrollableControlLayout())
      {
         _control   = control;
         _backColor = _control.BackColor;
         _foreColor = _control.ForeColor;
      }

      protected override void WndProc(ref Message m)
      {
         // Ensure that a Windows control will not throw during design mode
         if (DesignMode)
         {
            // In design mode these mouse messages go straight to default processing and skip the
            // base class handling entirely.
            switch (m.Msg)
            {
               case (int)WindowMessages.WM_NCMOUSEMOVE:
               case (int)WindowMessages.WM_NCLBUTTONDOWN:
               case (int)WindowMessages.WM_NCLBUTTONUP:
               case (int)WindowMessages.WM_NCLBUTTONDBLCLK:
               case (int)WindowMessages.WM_NCRBUTTONDOWN:
               case (int)WindowMessages.WM_NCRBUTTONUP:
               case (int)WindowMessages.WM_MOUSEMOVE:
               case (int)WindowMessages.WM_LBUTTONUP:
                  DefWndProc(ref m);
                  return;
            }
         }

         switch (m.Msg)
         {
            case (int)WindowMessages.WM_PARENTNOTIFY:
               WmParentNotify(ref m);
               break;
            case (int)UserMessages.SM_REFLECTNMCUSTOMDRAW:
               SmReflectNmCustomDraw(ref m);
               break;
            default:
               base.WndProc(ref m);
               break;
         }
      }


      private void SmReflectNmCustomDraw(ref Message m)
      {
         // Every reflected custom-draw notification gets this same fixed result and is not passed
         // to the base class.
         m.Result = new IntPtr(0x01000000);
      }

      // Here we attempt to get notififed when the listview header has been created so we can provide it with our
      // custom sort of draw.
      private void WmParentNotify(ref Message m)
      {
         // The base class handles the notification first. LOWORD of WParam names the child event,
         // so only child creation is considered, and the header search runs only while no header
         // has been found yet.
         base.WndProc(ref m);
         if (NativeHelper.LOWORD(m.WParam) == (int)WindowMessages.WM_CREATE)
         {
            if (_headerHWND == System.IntPtr.Zero)
            {
               _headerHWND = NativeMethods.FindWindowExW(m.HWnd, System.IntPtr.Zero, "SysHeader32", System.IntPtr.Zero);
               if (_headerHWND != System.IntPtr.Zero)
               {
                  OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_headerHWND));
               }
            }
         }
      }


      public override object Renderer
      {
         get  
         {
            return _renderer;
         }
         set  
         {
            _renderer = (IListViewRenderer)value;
            base.Renderer = value;
         }
      }

      public override void Refresh()
      {
         base.Refresh();
         if (IsExtended)
         {
            UpdateControlColors();
            // The message is posted rather than sent, so the native list view handles the color
            // change after this call returns.
            NativeMethods.PostMessageW(Handle, (uint)(WindowMessages.WM_SYSCOLORCHANGE), 0, 0);
         }
      }

      // Explicit interface implementation
      void IPaletteControl.UpdateControlColors()
      {
         UpdateControlColors();
      }

      void IPaletteControl.RestoreControlColors()
      {
         RestoreControlColors();
      }

      public IntPtr ChildHandle
      {
         get 
         { 
            return _headerHWND; 
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (!IsDisposed)
            {
               // References are dropped only on the first disposing call; the base Dispose always
               // runs.
               ChildHandleCreated = null;
               _control           = null;
               _renderer          = null;
            }
         }
         base.Dispose(disposing);
      }

      protected override void InitializeControl(IntPtr handle)
      {
         base.InitializeControl(handle);

         // The header may already exist when the handle is initialized; if it does not,
         // WmParentNotify catches its later creation.
         _headerHWND = NativeMethods.FindWindowExW(
            handle, IntPtr.Zero, "SysHeader32", IntPtr.Zero);
      
         if (_headerHWND != System.IntPtr.Zero)
         {
            OnChildHandleCreated(this, new ChildHandleCreatedEventArgs(_headerHWND));
         }

         // Non-client metrics are recomputed before colors; then WM_SYSCOLORCHANGE is queued and
         // the control is invalidated, so it repaints with the new colors.
         UpdateNCMetrics();
         UpdateControlColors();
         
         NativeMethods.PostMessageW(handle, (uint)WindowMessages.WM_SYSCOLORCHANGE, 0, 0);
         this.Invalidate();
      }

      protected override void RestoreControl(IntPtr handle)
      {
         base.RestoreControl(handle);
         
         UpdateNCMetrics();
         RestoreControlColors();

         NativeMethods.PostMessageW(handle, (uint)WindowMessages.WM_SYSCOLORCHANGE, 0, 0);
         this.Invalidate();
      }

      private void UpdateControlColors()
      {
         // Only need to update when the control has been created
         if (IsHandleCreated)
         {
            // Only system colors are replaced. An original KnownColor.Window back color takes the
            // renderer's BackColor, another system color such as Control takes the renderer's
            // mapping for that color, and a custom RGB color stays as the user set it.
            GDIColor backColor = new GDIColor(_backColor);
            if (backColor.ColorIndex == KnownColor.Window)
            {
               _control.BackColor = _renderer.BackColor.ToColor();
            }
            else if (backColor.IsSystemColor)
            {
               _control.BackColor = _renderer.GetSystemColor(backColor.ColorIndex).ToColor();
            }

            GDIColor foreColor = new GDIColor(_foreColor);
            // The text color follows the same rule, with WindowText mapped to the renderer's
            // TextColor.
            if (foreColor.ColorIndex == KnownColor.WindowText)
            {
               _control.ForeColor = _renderer.TextColor.ToColor();
            }
            else if (foreColor.IsSystemColor)
            {
               _control.ForeColor = _renderer.GetSystemColor(foreColor.ColorIndex).ToColor();
            }
         }
      }

      private void RestoreControlColors()
      {
         // Only need to update when the control has been created
         if (IsHandleCreated)
         {
            _control.BackColor = _backColor;
            _control.ForeColor = _foreColor;
         }
      }
      
      private void OnChildHandleCreated(object sender, ChildHandleCreatedEventArgs e)
      {
         if (ChildHandleCreated != null)
         {
            ChildHandleCreated(sender, e);
         }
      }

      protected override void OnNcCalcLayout(IScrollableControlLayout layout)
      {
         base.OnNcCalcLayout(layout);

         // Fixed3D borders take the renderer's border size, FixedSingle one pixel and None zero;
         // OnNcPaint draws the matching border in that space.
         if (_control.BorderStyle == BorderStyle.Fixed3D)
         {
            layout.BorderWidth = _renderer.BorderSize;
         }
         else if (_control.BorderStyle == BorderStyle.FixedSingle)
         {
            layout.BorderWidth = 1;
         }
         else
         {
            layout.BorderWidth = 0;
         }
      }

      protected override void OnNcPaint(
         GDISurface surface,
         RectangleX bounds,
         IntPtr     region)
      {
         if (_control.BorderStyle == BorderStyle.Fixed3D)
         {
            // The border is drawn before the base class does its own non-client painting.
            _renderer.DrawBorder(surface, bounds, ListViewStates.Normal);
         }
         else if (_control.BorderStyle == BorderStyle.FixedSingle)
         {
            surface.DrawRectangle(bounds, GDIColor.Black);
         }
         base.OnNcPaint(surface, bounds, region);
      }
   }
}
