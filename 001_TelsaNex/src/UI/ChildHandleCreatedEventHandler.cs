/*
 * Delegate signature for handlers that receive ChildHandleCreatedEventArgs.
 */
using System.Security.Permissions;

namespace TelsaNex.UI
{
	internal delegate void ChildHandleCreatedEventHandler(object sender, ChildHandleCreatedEventArgs e);
}
