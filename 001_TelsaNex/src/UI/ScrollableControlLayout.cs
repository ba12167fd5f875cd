namespace TelsaNex.UI
{
  using System;
  using System.Windows.Forms;
  using TelsaNex.Drawing;

  /// <summary>
  /// Provides the layout manager that handles the layout of scrollable controls.
  /// </summary>
  internal sealed class ScrollableControlLayout : IScrollableControlLayout, ILayoutManager
  {
    private HScrollBarLayout _hsbLayout;
    private VScrollBarLayout _vsbLayout;
    private RectangleX _bounds;
    private RectangleX _client;
    private RectangleX _sizeBox;
    private int _borderWidth;
    private int _vsbWidth;
    private int _hsbHeight;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScrollableControlLayout"/> class.
    /// </summary>
    public ScrollableControlLayout()
    {
      _vsbLayout = new VScrollBarLayout();
      _hsbLayout = new HScrollBarLayout();

      // get the default metrics.
      _borderWidth = SystemInformation.Border3DSize.Width;

      _vsbWidth = SystemInformation.VerticalScrollBarWidth;
      _hsbHeight = SystemInformation.HorizontalScrollBarHeight;
    }

    /// <summary>
    /// Gets the layout manager of the vertical scrollbar.
    /// </summary>
    /// <value>The vertical scrollbar layout manager.</value>
    public VScrollBarLayout VScrollBar
    {
      get
      {
        return _vsbLayout;
      }
    }

    /// <summary>
    /// Gets the layout manager of the horizontal scrollbar.
    /// </summary>
    /// <value>The horizontal scrollbar layout manager.</value>
    public HScrollBarLayout HScrollBar
    {
      get
      {
        return _hsbLayout;
      }
    }

    /// <summary>
    /// Gets the client rectangle of the control.
    /// </summary>
    /// <value>The client rectangle of the control.</value>
    public RectangleX ClientRectangle
    {
      get
      {
        return _client;
      }
    }

    /// <summary>
    /// Gets the client margins of the scrollable control.
    /// </summary>
    /// <value>The client margins of the scrollable control.</value>
    public Margins ClientMargins
    {
      get
      {
        return new Margins(
                _client.Left, _client.Top,
                _bounds.Right - _client.Right,
                _bounds.Bottom - _client.Bottom);
      }
    }

    /// <summary>
    /// Gets the size box that is drawn when both scrollbars
    /// are visible.
    /// </summary>
    /// <value>The size box.</value>
    public RectangleX SizeBox
    {
      get
      {
        return _sizeBox;
      }
    }

    /// <summary>
    /// Gets or sets the width of the vertical scrollbar.
    /// </summary>
    /// <value>The width of the vertical scrollbar.</value>
    public int VerticalScrollBarWidth
    {
      get
      {
        return _vsbWidth;
      }
      set
      {
        _vsbWidth = value;
        _vsbLayout.ArrowSize = value;
      }
    }

    /// <summary>
    /// Gets or sets height of the horizontal scrollbar.
    /// </summary>
    /// <value>The height of the horizontal scrollbar.</value>
    public int HorizontalScrollBarHeight
    {
      get
      {
        return _hsbHeight;
      }
      set
      {
        _hsbHeight = value;
        _hsbLayout.ArrowSize = value;
      }
    }

    /// <summary>
    /// Gets or sets the width of the border.
    /// </summary>
    /// <value>The width of the border.</value>
    public int BorderWidth
    {
      get
      {
        return _borderWidth;
      }
      set
      {
        _borderWidth = value;
      }
    }

    /// <summary>
    /// Performs the layout of the client elements.
    /// </summary>
    /// <param name="bounds">The bounds.</param>
    public void PerformLayout(RectangleX bounds)
    {
      _bounds = bounds;

      RectangleX r = bounds;
      r.Inflate(-_borderWidth, -_borderWidth);

      _client = r;
      _sizeBox = RectangleX.Empty;

      if (_vsbLayout.Visible && _hsbLayout.Visible)
      {
        _sizeBox = new RectangleX(r.Right - _vsbWidth,
          r.Bottom - _hsbHeight, r.Right, r.Bottom);
      }

      if (_vsbLayout.Visible)
      {
        RectangleX vsbb = new RectangleX(r.Right - _vsbWidth, r.Top,
          r.Right, r.Bottom);

        if (_hsbLayout.Visible)
        {
          vsbb.Height -= _hsbHeight;
        }

        _vsbLayout.PerformLayout(vsbb);
        _client.Width -= _vsbWidth;
      }

      if (_hsbLayout.Visible)
      {
        RectangleX hsbb = new RectangleX(r.Left, r.Bottom - _hsbHeight,
          r.Right, r.Bottom);

        if (_vsbLayout.Visible)
        {
          hsbb.Width -= _vsbWidth;
        }

        _hsbLayout.PerformLayout(hsbb);
        _client.Height -= _hsbHeight;
      }
    }

    /// <summary>
    /// Test the specified mouse location.
    /// </summary>
    /// <param name="mouse">The mouse.</param>
    int ILayoutManager.HitTest(PointX mouse)
    {
      if (_client.Contains(mouse))
        return (int)ScrollableControlPart.Client;

      if (_borderWidth > 0)
      {
        bool left = mouse.X < _borderWidth;
        bool top = mouse.Y < _borderWidth;

        bool right = mouse.X > _bounds.Width - _borderWidth;
        bool bottom = mouse.Y > _bounds.Height - _borderWidth;

        if (left || top || right || bottom)
          return (int)ScrollableControlPart.Border;
      }

      if (_vsbLayout.Visible)
      {
        RectangleX vsbb = _vsbLayout.Bounds;

        if (vsbb.Contains(mouse))
          return (int)ScrollableControlPart.VerticalScrollBar;
      }

      if (_hsbLayout.Visible)
      {
        if (_hsbLayout.Bounds.Contains(mouse))
          return (int)ScrollableControlPart.HorizontalScrollBar;
      }

      return (int)ScrollableControlPart.None;
    }

    /// <summary>
    /// Gets the parts managed by this layout manager.
    /// </summary>
    /// <value>The parts managed by this layout manager.</value>
    public RectangleX[] Parts
    {
      get
      {
        RectangleX[] rs = new RectangleX[3];

        rs[0] = _bounds;
        rs[1] = _client;
        rs[2] = _sizeBox;

        return rs;
      }
    }

    /// <summary>
    /// Gets the bounds managed by this layout manager.
    /// </summary>
    /// <value>The bounds managed by this layout manager.</value>
    public RectangleX Bounds
    {
      get
      {
        return _bounds;
      }
    }
  }
}
