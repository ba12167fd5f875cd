// The namespace that WinForms/ImageBox.cs imports; it holds no types of its own.
namespace TelsaNex.Utility { }
