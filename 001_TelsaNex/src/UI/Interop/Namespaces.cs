/*
 * Namespaces that using directives of the UI and WinForms files name but that hold no types.
 */
namespace TelsaNex.UI.Renderers { }
namespace TelsaNex.UI.Resources { }
namespace TelsaNex.VisualStyler.Hook { }
namespace TelsaNex.Utility { }
