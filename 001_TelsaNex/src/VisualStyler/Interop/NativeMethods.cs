/*
 * user32 function that SkinManager calls.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace TelsaNex.VisualStyler.Interop
{
	[SuppressUnmanagedCodeSecurity]
	internal static partial class NativeMethods
	{
		/// <summary>
		/// Turns off window ghosting for this whole process, so Windows never swaps an unresponsive
		/// window for a ghost copy.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern void DisableProcessWindowsGhosting();
	}
}
