/*
 * Runs two separate one-time checks of the containing assembly's public key token, one in
 * LicenseVerifier's static constructor and one in the nested TokenCheck struct's. Each passes the
 * token's Base64 text and a decoded string to CryptoHelpers.hr and compares the result with an
 * expected decoded string. A mismatch makes the owning type fail to initialize, and each check
 * runs on first use of its own type.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using App.Licensing.Support;

internal class LicenseVerifier
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    static LicenseVerifier()
    {
        byte l = 0;

        if (CryptoHelpers.hr(Convert.ToBase64String(((AssemblyName)GetAssemblyName(typeof(LicenseVerifier).Assembly)).GetPublicKeyToken()), TextDecoder.DecodeBase64Unicode("cACRAGgAjACQAG0AkACdAJMAeAA1AGgAmQA1AGIAOACaAG0A")) != TextDecoder.DecodeBase64Unicode("RwBOAFVKsyWjNTKBcLWnJG7AKJDSFRDKjuP8CAlBjTKhTDtFoCCdVSTYrzKgMJBAVSIdDKQZLFXqKDDYSnUrRJLSLkITMGxKAYV5AZ7HbOKiUXUVjvE8GP=="))
        {
            l = (byte)(l - l);
            // Zero divided by zero throws DivideByZeroException, so LicenseVerifier fails to
            // initialize and cannot be used.
            l = (byte)(l / l);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetAssemblyName(object assembly)
    {
        return ((Assembly)assembly).GetName();
    }

    internal static bool AlwaysTrue()
    {
        return true;
    }

    internal static bool AlwaysFalse()
    {
        return false;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 13)]
    private struct TokenCheck
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static TokenCheck()
        {
            byte h = 0;

            // Unlike the outer check, the inequality goes through NotEquals, which casts both
            // values to string before comparing them by value. A non-string result from
            // CryptoHelpers.hr would therefore throw InvalidCastException instead of being
            // compared.
            if (NotEquals(CryptoHelpers.hr(Convert.ToBase64String(GetTypeFromHandle(typeof(TokenCheck).TypeHandle).Assembly.GetName().GetPublicKeyToken()), TextDecoder.DecodeBase64Unicode("")), TextDecoder.DecodeBase64Unicode("VwB4AGIANAA3AGYANABuAHIARQBPAGYAYQBSADMAMwBmAE8AMgBaAGYAMwB0AFIAcABEAHoAVwBRAEEANwBFADkANwAvADIAcwBRAG8AVwBoAGIAdwA9AA==")))
            {
                h = (byte)(h - h);
                h = (byte)(h / h);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool NotEquals(object first, object second)
        {
            return (string)first != (string)second;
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
}
