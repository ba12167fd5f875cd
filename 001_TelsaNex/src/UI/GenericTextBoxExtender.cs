using System;
using System.Windows.Forms;
using System.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	/// <summary>
	/// Extender that applies the renderer colors to a hosted TextBox.
	/// </summary>
	internal sealed class GenericTextBoxExtender : WinFormsExtenderControl
	{
		/// <summary>
		/// reflected WM_CTLCOLOREDIT message
		/// </summary>
		private const int SM_REFLECT_CTLCOLOREDIT = 0x9133;

		/// <summary>
		/// reflected WM_CTLCOLORSTATIC message
		/// </summary>
		private const int SM_REFLECT_CTLCOLORSTATIC = 0x9138;

		public GenericTextBoxExtender(TextBox control) : base(control)
		{
			_control = control;
		}

		/// <summary>
		/// renderer for this control
		/// </summary>
		private ITextBoxRenderer _renderer;

		/// <summary>
		/// reference to the hosted TextBox
		/// </summary>
		private TextBox _control;

		/// <summary>
		/// private background brush
		/// </summary>
		private GDIBrush _customBkgrdBrush;

		#region WndProc

		protected override void WndProc(ref Message m)
		{
			// if in the design mode, all standard message processing
			if (DesignMode)
			{
				DefWndProc(ref m);
				return;
			}

			switch(m.Msg)
			{
				// process WM_CTLCOLOREDIT reflected messages
				case SM_REFLECT_CTLCOLOREDIT :
					this.SmReflectCtlColorEdit(ref m);
					break;

				// process WM_CTLCOLORSTATIC reflected messages
				case SM_REFLECT_CTLCOLORSTATIC :
					this.SmReflectCtlColorStatic(ref m);
					break;

				// call default message processor
				default :
					base.WndProc(ref m);
					break;
			}
		}

		#endregion

		#region message processing

		/// <summary>
		/// reflected WM_CTLCOLORSTATIC message handler
		/// </summary>
		private void SmReflectCtlColorStatic(ref Message m)
		{
			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);
			IntPtr dc = m.WParam;
			// check whether the control is enabled
			if (!_control.Enabled)
			{
				// use _renderer disabled background
				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(dc, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				// use system color as the control disabled background
				else if (backColor.IsSystemColor)
				{
					NativeMethods.SetBkColor(dc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
					m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
				}
				// create custom brush
				else
				{
					NativeMethods.SetBkColor(dc, backColor.Value);
					m.Result = GetCustomBkgrdBrush(backColor).Handle;
				}
			}
			// check whether the control read only
			else if(_control.ReadOnly)
			{
				// use _renderer text color
				if (foreColor.ColorIndex == KnownColor.WindowText)
					NativeMethods.SetTextColor(dc, _renderer.TextColor.Value);
				// use system text color
				else if (foreColor.IsSystemColor)
					NativeMethods.SetTextColor(dc, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
				// use custom text color
				else
					NativeMethods.SetTextColor(dc, foreColor.Value);

				// use _renderer disabled background
				if (backColor.ColorIndex == KnownColor.Window)
				{
					NativeMethods.SetBkColor(dc, _renderer.DisabledBackColor.Value);
					m.Result = _renderer.DisabledBkgrdBrush.Handle;
				}
				// use system color as the control disabled background
				else if (backColor.IsSystemColor)
				{
					NativeMethods.SetBkColor(dc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
					m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
				}
				// create custom brush
				else
				{
					NativeMethods.SetBkColor(dc, backColor.Value);
					m.Result = GetCustomBkgrdBrush(backColor).Handle;
				}
			}
		}

		/// <summary>
		/// reflected WM_CTLCOLOREDIT message handler
		/// </summary>
		private void SmReflectCtlColorEdit(ref Message m)
		{
			IntPtr dc = m.WParam;
			GDIColor foreColor = new GDIColor(_control.ForeColor);
			GDIColor backColor = new GDIColor(_control.BackColor);

			// use _renderer text color
			if (foreColor.ColorIndex == KnownColor.WindowText)
				NativeMethods.SetTextColor(dc, _renderer.TextColor.Value);
			// use system text color
			else if (foreColor.IsSystemColor)
				NativeMethods.SetTextColor(dc, _renderer.GetSystemColor(foreColor.ColorIndex).Value);
			// use custom text color
			else
				NativeMethods.SetTextColor(dc, foreColor.Value);

			// use _renderer background
			if (backColor.ColorIndex == KnownColor.Window)
			{
				NativeMethods.SetBkColor(dc, _renderer.BackColor.Value);
				m.Result = _renderer.BkgrdBrush.Handle;
			}
			// use system color as the control background
			else if (backColor.IsSystemColor)
			{
				NativeMethods.SetBkColor(dc, _renderer.GetSystemColor(backColor.ColorIndex).Value);
				m.Result = _renderer.GetSystemBrush(backColor.ColorIndex).Handle;
			}
			// create custom brush
			else
			{
				NativeMethods.SetBkColor(dc, backColor.Value);
				m.Result = GetCustomBkgrdBrush(backColor).Handle;
			}
		}

		#endregion

		#region IWinFormsControl Members

		public override object Renderer
		{
			get { return _renderer; }
			set
			{
				_renderer = (ITextBoxRenderer)value;
				base.Renderer = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				if (_customBkgrdBrush != null)
					_customBkgrdBrush.Dispose();
				_control = null;
				_renderer = null;
				_customBkgrdBrush = null;
			}
			base.Dispose(disposing);
		}

		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);
			UpdateNCMetrics();
			Invalidate();
		}

		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);
			UpdateNCMetrics();
			Invalidate();
		}

		#endregion

		/// <summary>
		/// Gets a brush with the specified GDIColor.
		/// </summary>
		/// <param name="backColor">A <see cref="GDIColor"/> that represents the background color of the brush to retrieve.</param>
		/// <returns>A <see cref="GDIBrush"/> with the specified GDIColor.</returns>
		public GDIBrush GetCustomBkgrdBrush(GDIColor backColor)
		{
			if (backColor.IsEmpty)
				return null;

			if (_customBkgrdBrush == null)
				_customBkgrdBrush = new GDIBrush(backColor);
			else if (backColor != _customBkgrdBrush.Color)
			{
				_customBkgrdBrush.Dispose();
				_customBkgrdBrush = new GDIBrush(backColor);
			}

			return _customBkgrdBrush;
		}
	}
}
