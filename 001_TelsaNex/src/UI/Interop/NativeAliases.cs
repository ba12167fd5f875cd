/*
 * Other names under which UI files read the Win32 constants of NativeConstants (and GWL, read
 * unqualified, for NativeMethods.GWL): each is that class, so every constant is written once.
 */
global using BkMode = TelsaNex.UI.Interop.NativeConstants;
global using ButtonControlStyles = TelsaNex.UI.Interop.NativeConstants;
global using ComboBoxStyles = TelsaNex.UI.Interop.NativeConstants;
global using Constants = TelsaNex.UI.Interop.NativeConstants;
global using DrawTextFlag = TelsaNex.UI.Interop.NativeConstants;
global using DrawTextFlags = TelsaNex.UI.Interop.NativeConstants;
global using DrawTextFormat = TelsaNex.UI.Interop.NativeConstants;
global using DwmWindowAttributes = TelsaNex.UI.Interop.NativeConstants;
global using ExtendedStyle = TelsaNex.UI.Interop.NativeConstants;
global using ListViewExtendedStyles = TelsaNex.UI.Interop.NativeConstants;
global using ListViewMessage = TelsaNex.UI.Interop.NativeConstants;
global using NativeConst = TelsaNex.UI.Interop.NativeConstants;
global using NativeMessages = TelsaNex.UI.Interop.NativeConstants;
global using RegionCombineMode = TelsaNex.UI.Interop.NativeConstants;
global using ScrollBarControlStyles = TelsaNex.UI.Interop.NativeConstants;
global using ScrollInfoMask = TelsaNex.UI.Interop.NativeConstants;
global using ScrollStyle = TelsaNex.UI.Interop.NativeConstants;
global using ShellApi = TelsaNex.UI.Interop.NativeConstants;
global using Style = TelsaNex.UI.Interop.NativeConstants;
global using TVMsg = TelsaNex.UI.Interop.NativeConstants;
global using Win32Object = TelsaNex.UI.Interop.NativeConstants;
global using WinMessages = TelsaNex.UI.Interop.NativeConstants;
global using WindowExStyle = TelsaNex.UI.Interop.NativeConstants;
global using WindowLong = TelsaNex.UI.Interop.NativeConstants;
global using WindowLongIndex = TelsaNex.UI.Interop.NativeConstants;
global using WindowMessage = TelsaNex.UI.Interop.NativeConstants;
global using WindowMessages = TelsaNex.UI.Interop.NativeConstants;
global using WindowStyle = TelsaNex.UI.Interop.NativeConstants;
global using Windows = TelsaNex.UI.Interop.NativeConstants;
global using GWL = TelsaNex.UI.Interop.NativeMethods.GWL;
