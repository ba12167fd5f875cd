using System;
using System.Drawing;
using TelsaNex.UI.Resources;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
   internal sealed class TextBoxExtender : ScrollableControlExtender
   {
      // Base of the color notifications reflected from the parent window
      private const int SM_REFLECT = 0x9000;

      private ITextBoxRenderer    _renderer;
      private System.Windows.Forms.TextBoxBase _control;
      private GDIBrush            _customBkgrdBrush;
      private bool                _clientBorder;
      private bool                _showDisabled;

      public TextBoxExtender(System.Windows.Forms.TextBoxBase control) : base(control, new ScrollableControlLayout())
      {
         _control = control;
      }

      protected override void WndProc(ref System.Windows.Forms.Message m)
      {
         if (DesignMode)
         {
            switch (m.Msg)
            {
               // we hook these messages only at runtime
               case NativeMethods.WM_LBUTTONDOWN:
                  // we must allow this message or the caret won't be positioned correctly
                  break;
               case NativeMethods.WM_NCMOUSEMOVE:
               case NativeMethods.WM_NCLBUTTONDOWN:
               case NativeMethods.WM_NCLBUTTONUP:
               case NativeMethods.WM_NCLBUTTONDBLCLK:
               case NativeMethods.WM_NCRBUTTONDOWN:
               case NativeMethods.WM_NCRBUTTONUP:
               case NativeMethods.WM_MOUSEMOVE:
               case NativeMethods.WM_LBUTTONUP:
                  // At design-time these mouse messages go to the default window procedure
                  DefWndProc(ref m);
                  return;
            }
         }
         switch (m.Msg)
         {
            // We must intercept the notifications from parent window
            // in order to adjust the colors of the control at runtime.
            case SM_REFLECT + NativeMethods.WM_CTLCOLOREDIT:
               SmReflectCtlColorEdit(ref m);
               break;
            case SM_REFLECT + NativeMethods.WM_CTLCOLORSTATIC:
               SmReflectCtlColorStatic(ref m);
               break;
            case NativeMethods.WM_PAINT:
               WmPaint(ref m);
               break;
            default:
               // Forward all other messages to the native control
               base.WndProc(ref m);
               break;
         }
      }

      private void WmPaint(ref System.Windows.Forms.Message m)
      {
         // Draw the client border
         DefWndProc(ref m);
         if (_clientBorder)
         {
            IntPtr hDC = NativeMethods.GetDC(m.HWnd);
            RectangleX rcClient = NativeHelper.GetClientRect(m.HWnd);

            GDISurface surface = _renderer.GetSurface(rcClient.Size);
            surface.Attach(hDC);

            surface.DrawRectangle(rcClient, _renderer.GetSystemColor(SystemColorIndex.WindowFrame));
              
            surface.Detach(hDC);
            NativeMethods.ReleaseDC(m.HWnd, hDC);
         }
      }

      // Reflect the edit control background and text color
      private void SmReflectCtlColorStatic(ref System.Windows.Forms.Message m)
      {
         // Build the final values for the control
         GDIColor foreColor = new GDIColor(_control.ForeColor);
         GDIColor backColor = new GDIColor(_control.BackColor);

         // Get the DC
         IntPtr hDC = m.WParam;

         if (!_control.Enabled)
         {
            // If the control is disabled, always use the disabled background
            // colors with the foreground color.
            if (backColor.ColorIndex == System.Drawing.KnownColor.Window)
            {
               // The default disabled background keeps the same color as the active window
               NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
               m.Result = _renderer.DisabledBkgrdBrush.Handle;
            }
            else if (backColor.IsSystemColor)
            {
               // A system color is used
               NativeMethods.SetBkColor(hDC, _renderer.GetSystemColor(backColor.ColorIndex).Value);
               m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
            }
            else
            {
               // The color is a custom color
               NativeMethods.SetBkColor(hDC, backColor.Value);
               m.Result = GetCustomBkgrdBrush(backColor).Handle;
            }
         }
         else if (_control.ReadOnly)
         {
            // If the control is readonly, the backcolor is disable but the forecolor is the same as normal.
            // Set the foreground color first
            if (foreColor.ColorIndex == System.Drawing.KnownColor.WindowText)
            {
               // We let the control painting the string
               NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
            }
            else if (foreColor.IsSystemColor)
            {
               NativeMethods.SetTextColor(hDC, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
            }
            else
            {
               NativeMethods.SetTextColor(hDC, foreColor.Value);
            }
            if (backColor.ColorIndex == System.Drawing.KnownColor.Window)
            {
               NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
               m.Result = _renderer.DisabledBkgrdBrush.Handle;
            }
            else if (backColor.IsSystemColor)
            {
               // A system color is used
               NativeMethods.SetBkColor(hDC, _renderer.GetSystemColor(backColor.ColorIndex).Value);
               m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
            }
            else
            {
               // The color is a custom color
               NativeMethods.SetBkColor(hDC, backColor.Value);
               m.Result = GetCustomBkgrdBrush(backColor).Handle;
            }
         }
      }

      // Reflect the edit control background and text color
      private void SmReflectCtlColorEdit(ref System.Windows.Forms.Message m)
      {
          // Get the DC
         IntPtr hDC = m.WParam;

         // Build the final values for the control
         GDIColor foreColor = new GDIColor(_control.ForeColor);
         GDIColor backColor = new GDIColor(_control.BackColor);

         if (_showDisabled)
         {
            // When the control is disabled, Windows paint the text in embossed white color.
            // To keep a uniform look, we always use the "active" background color
            NativeMethods.SetBkColor(hDC, _renderer.DisabledBackColor.Value);
            NativeMethods.SetTextColor(hDC, _renderer.GetSystemColor(SystemColorIndex.GrayText).Value);
            m.Result = _renderer.DisabledBkgrdBrush.Handle;
         }
         else
         {
            // Set the foreground color first
            if (foreColor.ColorIndex == System.Drawing.KnownColor.WindowText)
            {
               // We let the control painting the string
               NativeMethods.SetTextColor(hDC, _renderer.TextColor.Value);
            }
            else if (foreColor.IsSystemColor)
            {
               NativeMethods.SetTextColor(hDC, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
            }
            else
            {
               NativeMethods.SetTextColor(hDC, foreColor.Value);
            }
            // Set the background color then
            if (backColor.ColorIndex == System.Drawing.KnownColor.Window)
            {
               // The default background keeps the same color as the active window
               NativeMethods.SetBkColor(hDC, _renderer.BackColor.Value);
               m.Result = _renderer.BkgrdBrush.Handle;
            }
            else if (backColor.IsSystemColor)
            {
               // A system color is used
               NativeMethods.SetBkColor(hDC, _renderer.GetSystemColor(backColor.ColorIndex).Value);
               m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
            }
            else
            {
               // The color is a custom color
               NativeMethods.SetBkColor(hDC, backColor.Value);
               m.Result = GetCustomBkgrdBrush(backColor).Handle;
            }
         }
      }

      #region public members

      public override object Renderer
      {
         get
         {
            return _renderer;
         }
         set
         {
            _renderer = (ITextBoxRenderer)value;
            base.Renderer = value;
         }
      }

      protected override void Dispose (bool disposing)
      {
         if (disposing && !IsDisposed)
         {
            if (_customBkgrdBrush != null)
            {
               _customBkgrdBrush.Dispose();
            }
            _control = null;
            _renderer = null;
            _customBkgrdBrush = null;
         }
         base.Dispose(disposing);
      }

      protected override void InitializeControl(IntPtr handle)
      {
         base.InitializeControl (handle);

         // Update the non client area
         UpdateNCMetrics();

         // Single line edit has no scrollbars
         RectangleX thumbBounds = VScrollBar.Thumb;
         if (thumbBounds.IsEmpty)
         {
            VScrollBar.Enabled = false;
         }
         if (HScrollBar.Thumb.IsEmpty)
         {
            HScrollBar.Enabled = false;
         }
         Invalidate();
      }

      protected override void RestoreControl(IntPtr handle)
      {
         base.RestoreControl(handle);

         if (VScrollBar.Visible || HScrollBar.Visible)
         {
            // Restore existing scrollbars
            int style = NativeHelper.GetWindowLongInt(this.Handle, NativeMethods.GWL_STYLE);
            if (VScrollBar.Visible)
            {
               style |= NativeMethods.WS_VSCROLL;
            }
            if (HScrollBar.Visible)
            {
               style |= NativeMethods.WS_HSCROLL;
            }
            NativeHelper.SetWindowLong(this.Handle, NativeMethods.GWL_STYLE, style);
         }

         // Update the non client area
         UpdateNCMetrics();
         Invalidate();
      }

      protected override void OnScroll(IScrollBarLayout scrollBar)
      {
         bool makeEnabled = _control.Enabled && (scrollBar.PagePos > 0 &&
                     scrollBar.PagePos <= scrollBar.Maximum && scrollBar.Minimum != scrollBar.Maximum);

         if (_showDisabled)
         {
            scrollBar.Enabled = false;
            // wait till the last minute to redraw otherwise we
            // will get skrewed up drawing with the non-theme renderer
            // if we are not painting a themed texbox
            RedrawFrame();
         }
         else if (makeEnabled != scrollBar.Enabled)
         {
            scrollBar.Enabled = makeEnabled;
            RedrawFrame();
         }
      }

      protected override void OnNcCalcLayout(IScrollableControlLayout layout)
      {
         base.OnNcCalcLayout (layout);

         // Set scrollbars visibility
         int style = NativeHelper.GetWindowLongInt(this.Handle, NativeMethods.GWL_STYLE);
         layout.VScrollBar.Visible = (style & NativeMethods.WS_VSCROLL) != 0;
         layout.HScrollBar.Visible = (style & NativeMethods.WS_HSCROLL) != 0;
         this._clientBorder = false;

         if (_control.BorderStyle == System.Windows.Forms.BorderStyle.Fixed3D)
         {
            // Set a border width for the 3D border
            layout.BorderWidth = _renderer.BorderSize;
         }
         else if (_control.BorderStyle == System.Windows.Forms.BorderStyle.FixedSingle)
         {
             // some times .net '2.0's multiline textbox with border style fixed 
             // single will still have the borders drawn by windows.
             if ((style & NativeMethods.WS_BORDER) != 0)
             {
                 layout.BorderWidth = 1;
             }
             else
             {
                 layout.BorderWidth = 0;
                 _clientBorder = true;
             }

         }
         else
         {
            // No borders
            layout.BorderWidth = 0;
         }
      }

      protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
      {
         if (_control.BorderStyle == System.Windows.Forms.BorderStyle.Fixed3D)
         {
            _renderer.DrawBorder(surface, bounds, TextBoxStates.Normal);
         }
         else if (_control.BorderStyle == System.Windows.Forms.BorderStyle.FixedSingle && !_clientBorder)
         {
            surface.DrawRectangle(bounds, _renderer.GetSystemColor(SystemColorIndex.WindowFrame));
         }

         // Draw remaining non-client area
         base.OnNcPaint (surface, bounds, region);
      }

      /// <summary>
      /// Gets a brush suitable for background painting
      /// </summary>
      /// <param name="backColor">Requested background color</param>
      /// <returns>A new or a cached background brush</returns>
      public GDIBrush GetCustomBkgrdBrush(GDIColor backColor)
      {
         if (backColor.IsEmpty )
         {
            return null;
         }
         if (_customBkgrdBrush == null)
         {
            _customBkgrdBrush = new GDIBrush(backColor);
         }
         else if (backColor != _customBkgrdBrush.Color)
         {
            _customBkgrdBrush.Dispose();
            _customBkgrdBrush = new GDIBrush(backColor);
         }
         return _customBkgrdBrush;
      }

      #endregion

      #region private members

      internal bool ShowDisabled
      {
         get
         {
            return _showDisabled;
         }
         set
         {
            _showDisabled = value;
         }
      }

      #endregion
   }
}
