/*
 * Turns a string of lowercase-offset characters back into text, four input characters per output
 * character, removing a running 16-bit shift that starts from the key.
 */
namespace App.Licensing.Text
{
    internal class StringDecoder
    {
        public StringDecoder() { }

        public static string DecodeObfuscatedString(string text, int key)
        {
            ushort shift = (ushort)key;
            int count = text.Length / 4;
            char[] chars = new char[count];

            for (int index = 0; index < count; index++)
            {
                // Each character minus 'a' is one 4-bit digit, lowest first; for example "bcaa"
                // gives 1 + 2·16 = 33.
                ushort value = (ushort)(text[4 * index] - 'a'
                    + (text[4 * index + 1] - 'a' << 4)
                    + (text[4 * index + 2] - 'a' << 8)
                    + (text[4 * index + 3] - 'a' << 12));

                value -= shift;
                chars[index] = (char)value;
                // The shift grows by 1789 per character and wraps modulo 65536, so each output
                // character needs the shift used before it.
                shift += 1789;
            }

            return new string(chars);
        }
    }
}
