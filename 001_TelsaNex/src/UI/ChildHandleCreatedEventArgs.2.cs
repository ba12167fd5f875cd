/*
 * Declares the handler signature for ChildHandleCreatedEventArgs notifications.
 */
namespace TelsaNex.UI
{
	internal delegate void ChildHandleCreatedEventHandler(object sender, ChildHandleCreatedEventArgs e);
}
