/*
 * Appends the salt to the token, hashes the UTF-8 bytes with MD5 and returns the 16-byte digest as
 * 24 characters of Base64, the same for equal inputs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace App.Licensing.Support
{
    internal static class CryptoHelpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string hr(string token, string salt)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(token + salt)));
            }
        }
    }
}
