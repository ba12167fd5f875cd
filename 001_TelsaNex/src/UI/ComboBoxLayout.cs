namespace TelsaNex.UI
{
  using System;
  using TelsaNex.Drawing;

  /// <summary>
  /// Provides the layout manager for ComboBox controls.
  /// </summary>
  internal sealed class ComboBoxLayout : ILayoutManager
  {
    private RectangleX _bounds;
    private RectangleX _button;
    private RectangleX _client;
    private int _borderSize;
    private int _buttonWidth;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComboBoxLayout"/> class.
    /// </summary>
    public ComboBoxLayout()
    {
    }

    /// <summary>
    /// Performs the layout of the combobox parts
    /// </summary>
    public void PerformLayout(RectangleX bounds)
    {
      _bounds = bounds;
      _client = bounds;
      _client.Deflate(_borderSize);

      _client.Right -= _buttonWidth;

      _button = new RectangleX(_bounds.Right - _buttonWidth,
        _bounds.Top, _bounds.Right, _bounds.Bottom);
    }

    /// <summary>
    /// Test the specified mouse location.
    /// </summary>
    /// <param name="mouse">The mouse.</param>
    int ILayoutManager.HitTest(PointX mouse)
    {
      return (int)HitTest(mouse);
    }

    /// <summary>
    /// Tests the current mouse location, and finds out which part of the control
    /// the mouse pointer is in.
    /// </summary>
    /// <param name="mouse">Position of the mouse pointer.</param>
    /// <returns>The layout part in which the mouse pointer lies.</returns>
    public ComboBoxHitCode HitTest(PointX mouse)
    {
      if (_button.Contains(mouse))
        return ComboBoxHitCode.Button;

      return ComboBoxHitCode.ComboBox;
    }

    /// <summary>
    /// Gets the parts managed by this layout manager.
    /// </summary>
    /// <value>The parts managed by this layout.</value>
    public RectangleX[] Parts
    {
      get
      {
        RectangleX[] rs = new RectangleX[1];

        rs[0] = _button;

        return rs;
      }
    }

    /// <summary>
    /// Gets or sets the size of the border.
    /// </summary>
    /// <value>The size of the border.</value>
    public int BorderSize
    {
      get
      {
        return _borderSize;
      }
      set
      {
        _borderSize = value;
      }
    }

    /// <summary>
    /// Gets or sets the width of the button.
    /// </summary>
    /// <value>The width of the button.</value>
    public int ButtonWidth
    {
      get
      {
        return _buttonWidth;
      }
      set
      {
        _buttonWidth = value;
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

    /// <summary>
    /// Gets the button bounds.
    /// </summary>
    /// <value>The button bounds.</value>
    public RectangleX Button
    {
      get
      {
        return _button;
      }
    }

    /// <summary>
    /// Gets the client rectangle.
    /// </summary>
    /// <value>The client.</value>
    public RectangleX ClientRectangle
    {
      get
      {
        return _client;
      }
    }
  }
}
