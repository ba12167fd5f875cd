/*
 * Declares an attribute whose static constructor checks the containing assembly's public key
 * token. The token's Base64 text from KeyToBase64 and a decoded string go to CryptoHelpers.hr. If
 * the result differs from the expected decoded string, the attribute type fails to initialize.
 */
using System;
using App.Licensing.Support;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Licensing2
{
    class LicenseCheckAttribute : Attribute
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseCheckAttribute()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static LicenseCheckAttribute()
        {
            byte l = 0;

            if (CryptoHelpers.hr((string)KeyToBase64(typeof(LicenseCheckAttribute).Assembly.GetName().GetPublicKeyToken()), TextDecoder.DecodeBase64Unicode("aAB2AGcAbgCQAIoAjgCHAJMAbACYADQAmABoAJwAjACOAIwA")) != TextDecoder.DecodeBase64Unicode("UwAxAEQAUwAxADcAYQBXAE4ANABZAFQAcABzADUAZQAxAC8ANQBxAEEAbgA5AHIAOQBmAGUAdwBiAGsATQBZADMATgBTAFMATQBIAGUAbwBJAGUAZwA9AA=="))
            {
                l = (byte)(l - l);
                // Zero divided by zero throws DivideByZeroException, so the failure appears as a
                // TypeInitializationException where LicenseCheckAttribute is first used.
                l = (byte)(l / l);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object KeyToBase64(byte[] key)
        {
            return System.Convert.ToBase64String(key);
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
