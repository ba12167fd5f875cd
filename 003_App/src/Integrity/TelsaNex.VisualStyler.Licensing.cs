/*
 * A static constructor compares a value derived from the assembly's public key token with a
 * decoded constant, and makes type initialization fail when they differ.
 */
using System;
using System.Runtime.CompilerServices;

namespace Integrity
{
    internal class KeyTokenCheckAttribute : System.Attribute
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public KeyTokenCheckAttribute()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static KeyTokenCheckAttribute()
        {
            byte guard;
            // AlwaysFalse returns false, so the token comparison always runs.
            if (!AlwaysFalse())
            {
                string token = Convert.ToBase64String(typeof(KeyTokenCheckAttribute).Assembly.GetName().GetPublicKeyToken());
                if (!IsStringMismatch(App.Licensing.Support.CryptoHelpers.hr(token, TextDecoder.DecodeBase64Unicode("OAA0AGsAZAA4AGwAjQCLAIgAigBlAHQAcwCUAG8AnQBuAIwA")), TextDecoder.DecodeBase64Unicode("01234567890abcdef")))
                {
                    // A match returns here and skips the division below, so initialization
                    // completes.
                    return;
                }
            }
            guard = (byte) 103;
            // guard becomes 0, and dividing 0 by 0 throws DivideByZeroException, which the runtime
            // rethrows as TypeInitializationException on every later use of the type.
            guard -= guard;
            guard /= guard;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsStringMismatch(object first, object second)
        {
            // The casts throw InvalidCastException for non-string arguments, while null arguments
            // compare as null references.
            return (string) first != (string) second;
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
