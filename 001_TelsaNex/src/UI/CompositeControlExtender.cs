using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;

namespace TelsaNex.UI
{
	/// <summary>
	/// Represents an extender object that extends the capabilities of the base
	/// <see cref="ScrollableControlExtender">ScrollableControlExtender</see> class to provide additional functionality
	/// for custom version of the standart input controls.
	/// </summary>
	internal sealed class CompositeControlExtender : ScrollableControlExtender, IPaletteControl
	{
		private Control _control;
		private IScrollableControlRenderer _renderer;
		private SystemBorderStyle _borderStyle;
		private Color _backColor;
		private Color _foreColor;

		/// <summary>
		/// Initializes a new instance of the <see cref="CompositeControlExtender">CompositeControlExtender</see> class that
		/// will extend the specified control.
		/// </summary>
		/// <param name="control">A <see cref="Control">Control</see> that specifies the control to extend.</param>
		/// <exception cref="ArgumentNullException">The <i>control</i> parameter was NULL.</exception>
		public CompositeControlExtender(Control control)
			: base(control, new ScrollableControlLayout())
		{
			_control = control;
			_backColor = Color.Empty;
			_foreColor = Color.Empty;
		}

		///
		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);
		}

		#region IExtenderControl Members

		///
		public override void Refresh()
		{
			base.Refresh();
			if (IsExtended)
			{
				UpdateControlColors();
			}
		}

		#endregion

		#region IExtenderControl Properties
		/// <summary>
		/// Specifies that this instance is extender for the composite control.
		/// </summary>
		public override bool IsCompositeControl
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region IExtenderControl Members

		///
		public override object Renderer
		{
			get
			{
				return _renderer;
			}
			set
			{
				_renderer = (IScrollableControlRenderer) value;
				base.Renderer = value;
			}
		}

		#endregion

		#region IPaletteControl

		///
		void IPaletteControl.UpdateControlColors()
		{
			UpdateControlColors();
		}

		///
		void IPaletteControl.RestoreControlColors()
		{
			RestoreControlColors();
		}

		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="CompositeControlExtender">CompositeControlExtender</see>
		/// and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_control = null;
				_renderer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called when the <see cref="IExtenderControl">IExtenderControl</see> is gonna be extended.
		/// </summary>
		/// <param name="handle">A <see cref="IntPtr">IntPtr</see> that specifies the handle to the control.</param>
		protected override void InitializeControl(IntPtr handle)
		{
			base.InitializeControl(handle);

			if (IsValidControlProperty("BackColor", typeof(Color)))
			{
				_backColor = _control.BackColor;
			}
			if (IsValidControlProperty("ForeColor", typeof(Color)))
			{
				_foreColor = _control.ForeColor;
			}

			int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
			int exstyle = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_EXSTYLE);
			if ((exstyle & NativeMethods.WS_EX_CLIENTEDGE) != 0)
			{
				_borderStyle = SystemBorderStyle.ClientEdge;
			}
			else if ((exstyle & NativeMethods.WS_EX_STATICEDGE) != 0)
			{
				_borderStyle = SystemBorderStyle.StaticEdge;
			}
			else if ((style & NativeMethods.WS_BORDER) != 0)
			{
				_borderStyle = SystemBorderStyle.Border;
			}
			else
			{
				_borderStyle = SystemBorderStyle.None;
			}

			UpdateControlColors();
			UpdateNCMetrics();
		}

		/// <summary>
		/// Called when the <see cref="IExtenderControl">IExtenderControl</see> is gonna be restored.
		/// </summary>
		/// <param name="handle">A <see cref="IntPtr">IntPtr</see> that specifies the handle to the control.</param>
		protected override void RestoreControl(IntPtr handle)
		{
			base.RestoreControl(handle);

			RestoreControlColors();
			UpdateNCMetrics();
		}

		/// <summary>
		/// Redraw the extended color controls.
		/// </summary>
		private void UpdateControlColors()
		{
			try
			{
				if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
				{
					_control.BackColor = _renderer.GetSystemColor(_backColor.ToKnownColor()).ToColor();
				}
				if (_renderer.OverrideControlColors && _foreColor.IsSystemColor)
				{
					_control.ForeColor = _renderer.GetSystemColor(_foreColor.ToKnownColor()).ToColor();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Invoked after the extender class has restored the extended controls.
		/// </summary>
		private void RestoreControlColors()
		{
			try
			{
				if (_renderer.OverrideControlColors && _backColor.IsSystemColor)
				{
					_control.BackColor = _backColor;
				}
				if (_renderer.OverrideControlColors && _foreColor.IsSystemColor)
				{
					_control.ForeColor = _foreColor;
				}
			}
			catch
			{
			}
		}

		///
		protected override void OnNcCalcLayout(IScrollableControlLayout layout)
		{
			base.OnNcCalcLayout(layout);

			// Get control styles
			int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
			// Determine whether NC area should reserve scroll bar space
			layout.VScrollBar.Visible = ((style & NativeMethods.WS_VSCROLL) != 0);
			layout.HScrollBar.Visible = ((style & NativeMethods.WS_HSCROLL) != 0);

			// Setup the border metrics of the control
			if (_borderStyle == SystemBorderStyle.ClientEdge)
				layout.BorderWidth = 2;
			else if (_borderStyle == SystemBorderStyle.StaticEdge)
				layout.BorderWidth = 1;
			else if (_borderStyle == SystemBorderStyle.Border)
				layout.BorderWidth = 1;
			else
				layout.BorderWidth = 0;
		}

		///
		protected override void OnNcPaint(GDISurface surface, RectangleX bounds, IntPtr region)
		{
			// Paint border if any
			if (_borderStyle != SystemBorderStyle.None)
			{
				_renderer.DrawBorder(surface, bounds, _borderStyle);
			}
			// Paint scrollbars if any
			base.OnNcPaint (surface, bounds, region);
		}

		///
		protected override void OnScroll(IScrollBarLayout scrollBar)
		{
			// Skip special communication through non client area, when the control is scrolling itself
			if (!IsScrolling)
			{
				bool visible = (scrollBar.PagePos > 0) && (scrollBar.PagePos <= scrollBar.Maximum);
				if (visible != scrollBar.Visible)
				{
					scrollBar.Visible = visible;
					int nStyle = ((scrollBar.Type == ScrollBarType.Vertical) ? NativeMethods.WS_VSCROLL : NativeMethods.WS_HSCROLL);

					// Update NC style
					int style = NativeHelper.GetWindowLongInt(Handle, NativeMethods.GWL_STYLE);
					if (visible)
						style |= nStyle;
					else
						style &= ~nStyle;
					NativeHelper.SetWindowLong(Handle, NativeMethods.GWL_STYLE, style);

					// Force the layout recalculation
					UpdateNCMetrics();
				}
			}
		}

		/// <summary>
		/// Determine if the specified component contains the given property.
		/// </summary>
		/// <param name="propName">A <see cref="String">String</see> that specifies the name of the requested property.</param>
		/// <param name="propType">A <see cref="Type">Type</see> that specifies the type of the requested property.</param>
		/// <returns>True if the specified property exists; otherwise, False.</returns>
		private bool IsValidControlProperty(string propName, Type propType)
		{
			PropertyDescriptor prop = TypeDescriptor.GetProperties(_control)[propName];
			return (prop != null) && (prop.PropertyType == propType) &&
				prop.IsBrowsable && !prop.IsReadOnly && !prop.DesignTimeOnly;
		}
	}
}
