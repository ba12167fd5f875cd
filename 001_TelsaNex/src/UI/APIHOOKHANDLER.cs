/*
 * Groups one handler delegate per intercepted call: scroll bar, edge, frame control, theme
 * background and theme color. Copying the struct copies the references, so the copies share the
 * same delegate objects.
 */
using System.Security.Permissions;
using System.Security;
using TelsaNex.UI.Interop;
using TelsaNex.Drawing;

namespace TelsaNex.UI
{
	internal struct APIHOOKHANDLER
	{
		public ShowScrollBarEvent      _showScrollBarEvent;
		public EnableScrollBarEvent    _enableScrollBarEvent;
		public SetScrollPosEvent       _setScrollPosEvent;
		public GetScrollInfoEvent      _getScrollInfoEvent;
		public SetScrollInfoEvent      _setScrollInfoEvent;
		public DrawEdgeEvent           _drawEdgeEvent;
		public DrawFrameControlEvent   _drawFrameControlEvent;
		public DrawThemeBackgroundEvent _drawThemeBackgroundEvent;
		public GetThemeColorEvent      _getThemeColorEvent;
	}
}
