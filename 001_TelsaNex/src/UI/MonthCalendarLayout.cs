/*
 * Computes the header band and the two arrow button rectangles for a month calendar, and maps
 * mouse points to them. PerformLayout must run after HeaderHeight is set and whenever the control
 * bounds change. HitTest, Parts and the bounds properties only read the rectangles it stored, so
 * they reflect the last layout.
 */
namespace TelsaNex.UI
{
  using System;
  using System.Windows.Forms;
  using TelsaNex.Drawing;

  #region Enumeration UpDownHitCode

  internal enum UpDownHitCode
  {
    NoWhere,
    DownLeftArrow,
    UpRightArrow,
  }

  #endregion

  /// <summary>
  /// Implements layout management for <see cref="System.Windows.Forms.MonthCalendar"/> controls.
  /// </summary>
  internal sealed class MonthCalendarLayout : ILayoutManager
  {
    /// <summary>
    /// Each arrow button has a fixed size of 16 by 15 pixels and is inset 8 pixels from the side
    /// edges of the header.
    /// </summary>
    private const int DEFAULT_BORDER_MARGINS = 8;
    private const int DEFAULT_BUTTON_WIDTH   = 16;
    private const int DEFAULT_BUTTON_HEIGHT  = 15;

    private RectangleX _bounds;
    private RectangleX _left;
    private RectangleX _right;
    private RectangleX _header;

    private int _headerHeight;			// calendar month title height, in pixels

    /// <summary>
    /// Initializes a new instance of the <see cref="MonthCalendarLayout"/> class.
    /// </summary>
    public MonthCalendarLayout()
    {
    }

    /// <summary>
    /// Performs the layout of the control using the specified bounds.
    /// </summary>
    /// <param name="bounds">The bounds, in pixels, of the control.</param>
    public void PerformLayout(RectangleX bounds)
    {
      _bounds = bounds;
      // The header is built from the control's top edge and HeaderHeight, so with the default
      // height of 0 the header band has no height.
      _header = new RectangleX(bounds.Left, bounds.Top, bounds.Right, bounds.Top + _headerHeight);
      _left   = new RectangleX(DEFAULT_BUTTON_WIDTH, DEFAULT_BUTTON_HEIGHT);
      // The left button is aligned to the header's top-left, centred vertically, then moved 8
      // pixels right; for a header starting at x 0 it ends at x 8.
      _left.AlignTL(_header);
      _left.AlignVC(_header);
      _left.X += DEFAULT_BORDER_MARGINS;
      _right   = new RectangleX(DEFAULT_BUTTON_WIDTH, DEFAULT_BUTTON_HEIGHT);
      // The right button mirrors the left one and moves 8 pixels left from the header's right
      // edge.
      _right.AlignTR(_header);
      _right.AlignVC(_header);
      _right.X -= DEFAULT_BORDER_MARGINS;
    }

    /// <summary>
    /// Returns a value indicating which part of the control is at the specified coordinates.
    /// </summary>
    /// <param name="mouse">The mouse (x, y) coordinates</param>
    /// <returns>
    /// Structure describing the part of the control which is at the point specified by the <i>mouse</i> parameter.
    /// </returns>
    int ILayoutManager.HitTest(PointX mouse)
    {
      // The enum is cast for the interface, giving NoWhere 0, DownLeftArrow 1 and UpRightArrow 2.
      return (int) HitTest(mouse);
    }

    /// <summary>
    /// Returns a value indicating which part of the monthcalendar control is at the specified 
    /// coordinates. This method can be used for layout management in combination with hit testing 
    /// functionality.
    /// </summary>
    /// <param name="mouse">The mouse (x, y) coordinates</param>
    /// <returns>
    /// Structure describing the part of the control which is at the point specified by the <i>mouse</i> parameter.
    /// </returns>
    public UpDownHitCode HitTest(PointX mouse)
    {
      // The left button is tested first, so where the two buttons overlap on a narrow header the
      // left one wins; points in the header outside both buttons return NoWhere.
      if (_left.Contains(mouse))
      {
        return UpDownHitCode.DownLeftArrow;
      }
      if (_right.Contains(mouse))
      {
        return UpDownHitCode.UpRightArrow;
      }
      return UpDownHitCode.NoWhere;
    }

    /// <summary>
    /// Returns an array of Rectangles, each element of array defines a part of the control.
    /// </summary>
    /// <value>Array of rectangles, each defining a part of the control.</value>
    public RectangleX[] Parts
    {
      get
      {
        // A new array is built on each call, always in the order left button, right button,
        // header.
        RectangleX[] areas = new RectangleX[3];
        areas[0] = _left;
        areas[1] = _right;
        areas[2] = _header;
        return areas;
      }
    }

    #region Properties

    /// <summary>
    /// Gets the bounds of the control as specified by the Windows Forms control.
    /// </summary>
    /// <value>Structure with the control's calculated bounds.</value>
    public RectangleX Bounds
    {
      get { return _bounds; }
    }

    /// <summary>
    /// Gets the bounds of the control's left scroll button.
    /// </summary>
    /// <value>Structure with the left scroll button's bounds.</value>
    public RectangleX LeftButton
    {
      get { return _left; }
    }

    /// <summary>
    /// Gets the bounds of the control's header area.
    /// </summary>
    /// <value>Structure with the header's bounds.</value>
    public RectangleX Header
    {
      get { return _header; }
    }

    /// <summary>
    /// Gets the bounds of the control's right scroll button.
    /// </summary>
    /// <value>Structure with the right scroll button's bounds.</value>
    public RectangleX RightButton
    {
      get { return _right; }
    }

    /// <summary>
    /// Gets or sets the height of calendar month title, in pixels
    /// </summary>
    /// <value>Header height, in pixels</value>
    public int HeaderHeight
    {
      get { return _headerHeight; }
      // A new value takes effect only at the next PerformLayout.
      set { _headerHeight = value; }
    }

    #endregion
  }
}
