/*
 * Contracts between the hook providers, the skin context and the extenders: an extender's life
 * cycle and renderer (IExtenderControl), the callbacks that build extenders for new windows
 * (IWindowHook, IControlHook), the scroll-bar API calls routed to an extender (IScrollBarHandler),
 * the non-client layouts the extenders hit-test against, and the optional abilities an extender
 * may offer (palette, transparency, shadow, child handle, native dialog).
 */
using System;
using System.Windows.Forms;
using TelsaNex.Drawing;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.UI
{
	/// <summary>
	/// Renderer is typed object, but extenders cast it. HScrollBarExtender casts it to
	/// IHScrollBarRenderer, so any other renderer type throws InvalidCastException there.
	/// </summary>
	internal interface IExtenderControl : IDisposable
	{
		event EventHandler HandleDestroyed;

		void Extend(bool extended);
		void Refresh();
		void Destroy();

		bool IsExtended { get; }
		bool DesignMode { get; set; }
		bool IsDisposed { get; }
		object Renderer { get; set; }
		Control Control { get; }
		IntPtr Handle { get; }
		bool IsCompositeControl { get; }
		bool IsToolStrip { get; }
		bool IsHandleCreated { get; }
	}

	/// <summary>
	/// The OnCreate callbacks return the extender built for a new form, dialog, control or window.
	/// The OnDestroy callbacks get that extender back, or only the handle for a dialog.
	/// </summary>
	internal interface IWindowHook
	{
		IExtenderControl OnCreateForm(Form form, WindowStyles styles);
		IExtenderControl OnCreateDialog(IntPtr hWnd, WindowStyles styles);
		IExtenderControl OnCreateControl(Control control);
		IExtenderControl OnCreateWindow(IntPtr hWnd, string className, WindowStyles styles);
		void OnDestroyDialog(IntPtr hWnd);
		void OnDestroyControl(IExtenderControl extender);
		void OnDestroyWindow(IExtenderControl extender);
	}

	/// <summary>
	/// Each Hook method returns object, so the caller must know what type to expect back.
	/// </summary>
	internal interface IControlHook
	{
		object HookForm(Form form);
		object HookControl(Control control);
		object HookWindow(IntPtr handle, string className, WindowStyles styles);
		void OnControlDisposed(Control control);
	}

	/// <summary>
	/// Mirrors the user32 scroll-bar functions parameter for parameter. nBar selects the
	/// horizontal, vertical or control bar, and lpsi is passed by reference so GetScrollInfo can
	/// fill it.
	/// </summary>
	internal interface IScrollBarHandler
	{
		bool EnableScrollBar(IntPtr hWnd, int nBar, uint nFlags);
		bool ShowScrollBar(IntPtr hWnd, int nBar, bool fShow);
		int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool fRedraw);
		bool GetScrollInfo(IntPtr hWnd, int nBar, ref SCROLLINFO lpsi);
		int SetScrollInfo(IntPtr hWnd, int nBar, ref SCROLLINFO lpsi, bool fRedraw);
	}

	/// <summary>
	/// HitTest returns a plain int code, while IScrollBarLayout returns a ScrollBarHitCode.
	/// </summary>
	internal interface ILayoutManager
	{
		void PerformLayout(RectangleX bounds);
		int HitTest(PointX mouse);

		RectangleX[] Parts { get; }
		RectangleX Bounds { get; }
	}

	internal interface IScrollableControlLayout : ILayoutManager
	{
		VScrollBarLayout VScrollBar { get; }
		HScrollBarLayout HScrollBar { get; }
		RectangleX ClientRectangle { get; }
		Margins ClientMargins { get; }
		RectangleX SizeBox { get; }
		int VerticalScrollBarWidth { get; set; }
		int HorizontalScrollBarHeight { get; set; }
		int BorderWidth { get; set; }
	}

	/// <summary>
	/// HScrollBarExtender calls HitTest on every mouse move, ScrollThumb while the thumb is
	/// dragged, and SetScrollInfo whenever SBM_SETSCROLLINFO arrives.
	/// </summary>
	internal interface IScrollBarLayout
	{
		/// <summary>
		/// All four values are set together. To change one, a caller passes the current values for
		/// the rest, as SbmSetScrollInfo does.
		/// </summary>
		void SetScrollInfo(int min, int max, int pos, int page);
		/// <summary>
		/// Takes the thumb's new top-left corner, not the mouse point. The extender passes the
		/// mouse point minus the offset where the thumb was grabbed.
		/// </summary>
		void ScrollThumb(PointX location);
		ScrollBarHitCode HitTest(PointX mouse);

		ScrollBarType Type { get; }
		int Minimum { get; }
		int Maximum { get; }
		int PagePos { get; }
		int Page { get; }
		int Position { get; }
		/// <summary>
		/// The value the extender sends in the high word of SB_THUMBTRACK and SB_THUMBPOSITION, and
		/// returns as nTrackPos.
		/// </summary>
		int ThumbPosition { get; }
		RectangleX UpLeftArrow { get; }
		RectangleX DownRightArrow { get; }
		RectangleX Thumb { get; }
		/// <summary>
		/// RedrawScrollBar draws both track pieces and the thumb, then copies only Track to the
		/// screen, so Track has to cover all three.
		/// </summary>
		RectangleX Track { get; }
		RectangleX UpLeftTrack { get; }
		RectangleX DownRightTrack { get; }
		/// <summary>
		/// Set from the renderer's ScrollArrowWidth whenever the renderer changes and when the
		/// control is initialised.
		/// </summary>
		int ArrowSize { get; set; }
		bool Visible { get; set; }
		bool Enabled { get; set; }
		ScrollBarStates State { get; set; }
	}

	internal interface IPaletteControl
	{
		void UpdateControlColors();
		void RestoreControlColors();
	}

	internal interface ITransparentControl
	{
		Control BackgroundControl { get; set; }
	}

	/// <summary>
	/// The ShadowExtender that goes with the window.
	/// </summary>
	internal interface IShadowWindow
	{
		ShadowExtender Shadow { get; }
	}

	/// <summary>
	/// Handlers are told through ChildHandleCreated when the child window behind ChildHandle is
	/// created.
	/// </summary>
	internal interface IChildHandle
	{
		event ChildHandleCreatedEventHandler ChildHandleCreated;

		IntPtr ChildHandle { get; }
	}

	internal interface INativeDialog
	{
		event EventHandler InitDialog;

		IntPtr Handle { get; }
	}
}
