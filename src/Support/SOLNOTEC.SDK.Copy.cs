/*
 * Moves text between strings and byte arrays at one byte per character with no text encoding, so
 * char codes 0–255 map to bytes of the same value. It also expands \xHH escapes into single
 * characters.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECCopy
    {
        public static string BytesToString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            var text = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                text[i] = (char)data[i];
            }
            return new string(text);
        }

        public static byte[] StringToBytes(string data)
        {
            if (data == null)
            {
                return new byte[0];
            }
            byte[] bytes = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                bytes[i] = (byte)data[i];
            }
            return bytes;
        }

        /// <summary>
        /// Turns each \xHH escape in the input into the character with that code;
        /// everything else is copied unchanged.
        /// </summary>
        public static string ToBinaryString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            var builder = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                // An escape needs four characters: a backslash, an x and two hex digits. A
                // trailing "\x4" is therefore copied unchanged.
                if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x')
                {
                    int high = HexDigit(input[i + 2]);
                    int low = HexDigit(input[i + 3]);
                    if (high >= 0 && low >= 0)
                    {
                        // For \x4F, high 4 and low 15 give 0x4F. Then i += 3 plus the loop step
                        // passes all four characters.
                        builder.Append((char)(high << 4 | low));
                        i += 3;
                        continue;
                    }
                }
                // A malformed escape such as \xZZ lands here, so the backslash is copied and
                // scanning resumes at the next character.
                builder.Append(input[i]);
            }
            return builder.ToString();
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }
    }
}
