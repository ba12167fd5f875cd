/*
 * Paints a Windows Forms TabPage's background, border and colors through a tab page renderer.
 * WndProc sends erase-background and print-client messages into OnPaintBackground, along with a
 * custom message carrying a GCHandle to paint arguments. OnPaintBackground fills either the whole
 * client area or only the clip box on an off-screen surface, which is then copied to the target
 * device context. When EraseBackground is off, native drawing is left to the base class;
 * UpdateControlColors then swaps a system back color for the renderer's version, and
 * RestoreControlColors undoes it. OnNcCalcLayout sets border width and scroll bar visibility, and
 * OnNcPaint draws the border there.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
   internal sealed class TabPageExtender : ScrollableControlExtender, IPaletteControl
   {
      // Original TabPage Control
      private TabPage          _control;
      private ITabPageRenderer _renderer;
      /// <summary>
      /// The back color at construction; it is only read afterwards, so a restore always writes
      /// back the original.
      /// </summary>
      private Color            _backColor;
      
      public TabPageExtender(TabPage control)
         : base(control, new ScrollableControlLayout())
      {
         _control   = control;
         _backColor = _control.BackColor;
      }

      // Raises event that will draw the tab pages background
      protected override void WndProc(ref Message m)
      {
         switch (m.Msg)
         {
            case WindowMessages.WM_ERASEBKGND:
               WmEraseBkgrd(ref m);
               break;
            case WindowMessages.WM_PRINTCLIENT:
               WmPrintClient(ref m);
               break;
            case (int)UserMessages.SM_PAINTPARENTBKGRD:
               SmPaintParentBkgrd(ref m);
               break;
            default:
               base.WndProc(ref m);
               break;
         }
      }

      private void WmPaint(ref Message m)
      {
         if (m.WParam != System.IntPtr.Zero)
         {
            WmPaint(m.WParam);
            m.Result = System.IntPtr.Zero;
         }
         else
         {
            base.WndProc(ref m);
         }
      }

      private void SmPaintParentBkgrd(ref Message m)
      {
         // LParam carries a GCHandle whose target is the paint arguments; if the target is another
         // type nothing is painted, but the message still returns 1.
         GCHandle args = (GCHandle)m.LParam;
         PaintParentBkgrdEventArgs e = (args.Target as PaintParentBkgrdEventArgs);
         if (e != null)
         {
            OnPaintParentBackground(e);
         }
         m.Result = new System.IntPtr(1);
      }
      
      private void WmPrintClient(ref Message m)
      {
         // Check if we need to custom draw the tab page's background or not
         if (EraseBackground && m.WParam != System.IntPtr.Zero)
         {
            WmPaint(m.WParam);
            m.Result = System.IntPtr.Zero;
         }
         else
         {
            base.WndProc(ref m);
         }
      }

      private void WmPaint(IntPtr hDC)
      {
         // The clip equals the client rectangle here, so the full page background is drawn and
         // copied.
         RectangleX client = NativeHelper.GetClientRect(base.Handle);
         GDISurface surface = _renderer.GetSurface(client.Size);

         OnPaintBackground(surface, client, client);
         surface.BitBlt(hDC, client);
      }
      
      private void WmEraseBkgrd(ref Message m)
      {
         // Check if we need to custom draw the tab page's background or not
         if (EraseBackground && m.WParam != System.IntPtr.Zero)
         {
            IntPtr hDC = m.WParam;
            NativeMethods.RECT targetRect;
            
            // The clip box of the device context limits both the painting and the copy back to the
            // region being erased; an empty box still returns 1 with nothing drawn.
            NativeMethods.GetClipBox(hDC, out targetRect);

            RectangleX target = NativeHelper.ToRectangle(targetRect);
            if (target.IsValid)
            {
               RectangleX client = NativeHelper.GetClientRect(m.HWnd);
               GDISurface surface = _renderer.GetSurface(client.Size);

               surface.SelectClip(target);
               OnPaintBackground(surface, client, target);
               surface.BitBlt(hDC, target);
            }
            m.Result = new System.IntPtr(1);
         }
         else
         {
            base.WndProc(ref m);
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
            _renderer = (ITabPageRenderer)value;
            base.Renderer = value;
         }
      }

      public override void Refresh()
      {
         base.Refresh();
         if (IsExtended)
         {
            UpdateControlColors();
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

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (!IsDisposed)
            {
               _control  = null;
               _renderer = null;
            }
         }
         // References are released only on the first disposing call; the base Dispose always runs.
         base.Dispose(disposing);
      }

      internal void OnPaintBackground(GDISurface surface, 
         RectangleX client, 
         RectangleX clip)
      {
         // Check for transparent background color
         GDIColor backgroundColor    = new GDIColor(_control.BackColor);
         // Some examples: a page left at SystemColors.Control or a transparent color gets the
         // renderer's tab body, drawn for the parent TabControl's alignment, or for Top if the
         // parent is not a TabControl. SystemColors.Window gets the renderer's brush for Window,
         // and a custom RGB color is filled as is.
         if (backgroundColor.ColorIndex == KnownColor.Control || backgroundColor.IsTransparent)
         {
            TabControl parent = _control.Parent as TabControl;
            if(parent != null) 
            {
               _renderer.DrawBody(surface, client, clip, TabBodyStates.Normal, parent.Alignment);
            }
            else
            {
               _renderer.DrawBody(surface, client, clip, TabBodyStates.Normal, TabAlignment.Top);
            }
         }
         else if (backgroundColor.IsSystemColor)
         {
            // Replace the system color with the users background color
            surface.FillRectangle(clip, _renderer.GetSystemBrush(backgroundColor.ColorIndex));
         }
         else
         {
            // Fill in with the TabPages back color
            surface.FillRectangle(clip, backgroundColor);
         }

         // Paint the background picture
         Image backgroundImage = _control.BackgroundImage;
         if (backgroundImage != null)
         {
            // The image is placed at the display rectangle's location and drawn only inside the
            // clip.
            RectangleX displayArea = (RectangleX)_control.DisplayRectangle;
            SystemPaint.DrawBackgroundImage(
               surface, _control, displayArea, clip, displayArea.Location);
         }
      }

      internal void OnPaintParentBackground(PaintParentBkgrdEventArgs e)
      {
         // When the page paints its own background, the parent's surface receives the same
         // drawing. Otherwise WM_PRINTCLIENT comes back through WndProc, where WmPrintClient finds
         // EraseBackground off and lets the base class print the native background.
         if (EraseBackground)
         {
            RectangleX client = NativeHelper.GetClientRect(base.Handle);
            OnPaintBackground(e.Surface, client, e.Clip);
         }
         else
         {
            // Send the message back along to the original tab window to have it redraw itself
            NativeMethods.SendMessageW(
               base.Handle,
               (uint)WindowMessages.WM_PRINTCLIENT,
               e.Surface.Handle,
               new IntPtr(NativeMethods.PRF_CLIENT)); // PRF_CLIENT
         }
      }

      private void UpdateControlColors()
      {
         try
         {
            // Colors change only when native drawing is kept and the renderer asks to override
            // colors, and only a system back color is replaced; any exception thrown here is
            // caught and ignored.
            if (!EraseBackground && _renderer.OverrideControlColors)
            {
               if (_backColor.IsSystemColor)
               {
                  _control.BackColor = _renderer.GetSystemColor(_backColor.ToKnownColor()).ToColor();
               }
            }
         }
         catch {}
      }

      private void RestoreControlColors()
      {
         try
         {
            // The same conditions as UpdateControlColors apply, so only a color that could have
            // been replaced is written back.
            if (!EraseBackground && _renderer.OverrideControlColors)
            {
               if (_backColor.IsSystemColor)
               {
                  _control.BackColor = _backColor;
               }
            }
         }
         catch {}
      }
      
      protected override void InitializeControl(IntPtr handle)
      {
         base.InitializeControl(handle);

         UpdateControlColors();
         UpdateNCMetrics();
      }

      protected override void RestoreControl(IntPtr handle)
      {
         base.RestoreControl(handle);

         RestoreControlColors();
         UpdateNCMetrics();
      }

      protected override void OnScroll(IScrollBarLayout scrollBar)
      {
         // While scrolling, the whole page is invalidated before the base scroll handling runs.
         if (IsScrolling)
         {
            Invalidate();
         }
         base.OnScroll(scrollBar);
      }

      protected override void OnNcCalcLayout(IScrollableControlLayout layout)
      {
         base.OnNcCalcLayout(layout);

         // Scroll bar visibility follows the WS_VSCROLL and WS_HSCROLL bits of the window's
         // current style.
         int style = NativeHelper.GetWindowLongInt(this.Handle, WindowLongIndex.GWL_STYLE);
         layout.VScrollBar.Visible = (style & WindowStyles.WS_VSCROLL) != 0;
         layout.HScrollBar.Visible = (style & WindowStyles.WS_HSCROLL) != 0;

         // Tab pages don't really have borders but we can simulate one if we want
         if (_control.BorderStyle == BorderStyle.FixedSingle)
         {
            // Border widths here come from system metrics, not from the renderer.
            layout.BorderWidth = System.Windows.Forms.SystemInformation.BorderSize.Width;
         }
         else if (_control.BorderStyle == BorderStyle.Fixed3D)
         {
            layout.BorderWidth = System.Windows.Forms.SystemInformation.Border3DSize.Width;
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
         if (_control.BorderStyle != BorderStyle.None)
         {
            // Any style other than None is passed to the renderer, which draws both FixedSingle
            // and Fixed3D borders before the base class paints.
            _renderer.DrawBorder(surface, bounds, _control.BorderStyle);
         }
         base.OnNcPaint(surface, bounds, region);
      }
   }
}
