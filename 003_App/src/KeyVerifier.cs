/*
 * Checks the public key token of the assembly that holds KeyVerifier, once, when KeyVerifier is
 * first used. The token is read through GetAssemblyName and GetPublicKeyToken6 and turned into
 * Base64 text by ToBase64. That text and a decoded string go to CryptoHelpers.hr, and the result
 * is compared with another decoded string. A mismatch stops the type from initializing.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using App.Licensing.Support;

internal class KeyVerifier
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    static KeyVerifier()
    {
        byte l = 0;

        if (CryptoHelpers.hr((string)ToBase64(GetPublicKeyToken6(GetAssemblyName(typeof(KeyVerifier).Assembly))), TextDecoder.DecodeBase64Unicode("lgA0AGwAaACfAHgAjwCUAGYAmgAzAJYAngCYAJIAagCNAI8A")) != TextDecoder.DecodeBase64Unicode("QgBXAEUANwByAFYAYwBlAFMAegA5AEQAeABBAEgAcgA4ADUAOAB1AGEAdwB0AEcAZwBUAGkAZABOAFgAegBUAGIAaQBOAE8AZABDAHgAMQBwAGkAdwA9AA=="))
        {
            // With l at zero, the subtraction keeps it zero, so the division throws
            // DivideByZeroException. The runtime reports that as a TypeInitializationException
            // when KeyVerifier is used.
            l = (byte)(l - l);
            l = (byte)(l / l);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetAssemblyName(object assembly)
    {
        return ((Assembly)assembly).GetName();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static byte[] GetPublicKeyToken6(object assemblyName)
    {
        return ((AssemblyName)assemblyName).GetPublicKeyToken();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ToBase64(byte[] bytes)
    {
        return Convert.ToBase64String(bytes);
    }

    internal static bool AlwaysTrue()
    {
        return true;
    }

    internal static bool AlwaysFalse()
    {
        return false;
    }
}
