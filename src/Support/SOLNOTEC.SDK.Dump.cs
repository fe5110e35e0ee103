/*
 * Renders bytes as uppercase two-digit hex after a leading label, separated by spaces, with a CRLF
 * before every twentieth byte. The string overload first maps chars to bytes through
 * SOLNOTECCopy.StringToBytes.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECDump
    {
        public static string Hex(string lead, string data)
        {
            return Hex(lead, SOLNOTECCopy.StringToBytes(data));
        }
        public static string Hex(string lead, byte[] data)
        {
            if (lead == null) { lead = string.Empty; }
            if (data == null || data.Length == 0) { return lead; }

            int rows = (data.Length + 20 - 1) / 20;
            StringBuilder builder = new StringBuilder(lead.Length + data.Length * 3 + rows * 2);
            builder.Append(lead);
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    // Index 20, 40 and so on start a new line, so no line ends with a trailing
                    // space.
                    if (i % 20 == 0) { builder.Append("\r\n"); }
                    else { builder.Append(' '); }
                }
                builder.Append(data[i].ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
