/*
 * Provides the string decoders that the checks above call to recover their literal texts, plus
 * small wrappers around Base64, UTF-16 and string operations. DecodeBase64Unicode is the decoder
 * those checks use.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

internal class TextDecoder
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ReserveFlag(bool value)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DecodeXor(string encryptValue)
    {
        string encValue = "";

        for (int i = 0; i < encryptValue.Length; i++)
        {
            // Each char is cut to its low byte and subtracted from 255, so 'A' (65) becomes 190.
            // Applying the method twice restores any text whose chars are below 256, while higher
            // chars lose their upper byte.
            encValue += (char)(255 - (byte)encryptValue[i]);
        }

        return encValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DecodeBase64Unicode(string encryptValue)
    {
        // Invalid Base64 throws FormatException. The bytes are then read as UTF-16 little-endian,
        // so "QQA=" gives the bytes 65 and 0 and decodes to "A".
        byte[] data = System.Convert.FromBase64String(encryptValue);
        string decrypted = (string)GetString2(GetUnicodeEncoding(), data, 0, data.Length);

        return decrypted;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Zero()
    {
        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object NullValue()
    {
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Noop()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object Concatenate(object first, object second)
    {
        return string.Concat(first, second);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int GetLength(object text)
    {
        return ((string)text).Length;
    }

    internal static bool AlwaysTrue()
    {
        return true;
    }

    internal static bool AlwaysFalse()
    {
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetUnicodeEncoding()
    {
        return System.Text.Encoding.Unicode;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetString2(object encoding, byte[] bytes, int index, int count)
    {
        return ((System.Text.Encoding)encoding).GetString(bytes, index, count);
    }
}
