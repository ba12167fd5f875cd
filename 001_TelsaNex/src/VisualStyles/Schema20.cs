/*
 * Schema20 holds integer codes for scroll bar, arrow button, size box, menu, list box and tab
 * parts and their states. Each group starts again at zero, so a value only means something
 * together with its group.
 */
using TelsaNex.Drawing;

namespace TelsaNex.VisualStyles
{
	/// <summary>
	/// Identifies the constants defined in Visual Style schema 2.0.
	/// </summary>
	internal sealed class Schema20
	{
		// Scrollbar parts
		public const int SCROLLBAR_PART_ARROWBTN					= 0;
		public const int SCROLLBAR_PART_THUMBBTNHORZ				= 1;
		public const int SCROLLBAR_PART_THUMBBTNVERT				= 2;
		public const int SCROLLBAR_PART_LOWERTRACKHORZ				= 3;
		public const int SCROLLBAR_PART_UPPERTRACKHORZ				= 4;
		public const int SCROLLBAR_PART_LOWERTRACKVERT				= 5;
		public const int SCROLLBAR_PART_UPPERTRACKVERT				= 6;
		public const int SCROLLBAR_PART_GRIPPERHORZ					= 7;
		public const int SCROLLBAR_PART_GRIPPERVERT					= 8;
		public const int SCROLLBAR_PART_SIZEBOX						= 9;

		// ARROWBTN parts states
		public const int ARROWBTN_STATE_UPNORMAL					= 0;
		/// <summary>
		/// Arrow states come in blocks of four per direction (up, down, left, right), each ordered
		/// normal, hot, pressed, disabled. A state is 4 × direction + offset, for example left
		/// pressed = 4 × 2 + 2 = 10.
		/// </summary>
		public const int ARROWBTN_STATE_UPHOT						= 1;
		public const int ARROWBTN_STATE_UPPRESSED					= 2;
		public const int ARROWBTN_STATE_UPDISABLED					= 3;
		public const int ARROWBTN_STATE_DOWNNORMAL					= 4;
		public const int ARROWBTN_STATE_DOWNHOT						= 5;
		public const int ARROWBTN_STATE_DOWNPRESSED					= 6;
		public const int ARROWBTN_STATE_DOWNDISABLED				= 7;
		public const int ARROWBTN_STATE_LEFTNORMAL					= 8;
		public const int ARROWBTN_STATE_LEFTHOT						= 9;
		public const int ARROWBTN_STATE_LEFTPRESSED					= 10;
		public const int ARROWBTN_STATE_LEFTDISABLED				= 11;
		public const int ARROWBTN_STATE_RIGHTNORMAL					= 12;
		public const int ARROWBTN_STATE_RIGHTHOT					= 13;
		public const int ARROWBTN_STATE_RIGHTPRESSED				= 14;
		public const int ARROWBTN_STATE_RIGHTDISABLED				= 15;
		// Values ligned to 3.x schema
		public const int ARROWBTN_STATE_UPHOVER						= 16;
		/// <summary>
		/// The hover states keep the same up, down, left, right order after the sixteen block
		/// values. Up hover is 16 + 0 and right hover is 16 + 3.
		/// </summary>
		public const int ARROWBTN_STATE_DOWNHOVER					= 17;
		public const int ARROWBTN_STATE_LEFTHOVER					= 18;
		public const int ARROWBTN_STATE_RIGHTHOVER					= 19;

		// Scrollbar parts states
		public const int SCROLLBAR_STATE_NORMAL						= 0;
		/// <summary>
		/// The first four scroll bar states use the same offsets as each arrow block. HOVER at 4
		/// has no matching slot inside an arrow block.
		/// </summary>
		public const int SCROLLBAR_STATE_HOT						= 1;
		public const int SCROLLBAR_STATE_PRESSED					= 2;
		public const int SCROLLBAR_STATE_DISABLED					= 3;
		public const int SCROLLBAR_STATE_HOVER						= 4;

		// Sizebox (Gripper) parts states
		public const int SIZEBOX_STATE_RIGHTALIGN					= 0;
		public const int SIZEBOX_STATE_LEFTALIGN					= 1;

		// MENU State values
		public const int MENU_STATE_NORMAL							= 0;
		public const int MENU_STATE_SELECTED						= 1;
		public const int MENU_STATE_DEMOTED							= 2;

		// Menu parts
		public const int MENU_PART_MENUITEM							= 0;
		public const int MENU_PART_MENUDROPDOWN						= 1;
		public const int MENU_PART_MENUBARITEM						= 2;
		public const int MENU_PART_MENUBARDROPDOWN					= 3;
		public const int MENU_PART_CHEVRON							= 4;
		public const int MENU_PART_SEPARATOR						= 5;

		// Listbox parts
		public const int LISTBOX_PART_BORDER_HSCROLL				= 0;
		/// <summary>
		/// The border parts follow the order HSCROLL, HVSCROLL, NOSCROLL, VSCROLL. This is not a
		/// bit pattern of the two scroll bars, so each combination must be mapped on its own.
		/// </summary>
		public const int LISTBOX_PART_BORDER_HVSCROLL				= 1;
		public const int LISTBOX_PART_BORDER_NOSCROLL				= 2;
		public const int LISTBOX_PART_BORDER_VSCROLL				= 3;
		public const int LISTBOX_PART_ITEM							= 4;

		// Listbox parts states
		public const int LISTBOX_ITEM_STATE_HOT						= 0;
		/// <summary>
		/// Item states begin with HOT at zero, and there is no normal state value. Zero is
		/// therefore not a neutral state here.
		/// </summary>
		public const int LISTBOX_ITEM_STATE_HOTSELECTED				= 1;
		public const int LISTBOX_ITEM_STATE_SELECTED				= 2;
		public const int LISTBOX_ITEM_STATE_SELECTEDNOTFOCUS		= 3;

		// Tabs parts
		public const int TABP_TABITEM								= 0;
		/// <summary>
		/// Tab items come in four edge variants: plain, left, right and both. The top-row set
		/// repeats them from 4, so top right edge = 4 + 2 = 6. Pane, body and wizard body follow at
		/// 8 to 10.
		/// </summary>
		public const int TABP_TABITEMLEFTEDGE						= 1;
		public const int TABP_TABITEMRIGHTEDGE						= 2;
		public const int TABP_TABITEMBOTHEDGE						= 3;
		public const int TABP_TOPTABITEM							= 4;
		public const int TABP_TOPTABITEMLEFTEDGE					= 5;
		public const int TABP_TOPTABITEMRIGHTEDGE					= 6;
		public const int TABP_TOPTABITEMBOTHEDGE					= 7;
		public const int TABP_PANE									= 8;
		public const int TABP_BODY									= 9;
		public const int TABP_AEROWIZARDBODY						= 10;
	}
}
