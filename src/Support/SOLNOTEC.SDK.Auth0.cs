using System;
using System.Text;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// What the sign-in client's calls share: form encoding, and whether a failed call is worth
    /// retrying later.
    /// </summary>
    public static class SOLNOTECAuth0
    {
        /// <summary>Name and value pairs as "name=value&amp;…", each escaped.</summary>
        public static string form(params string[] pairs)
        {
            var builder = new StringBuilder();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (builder.Length > 0)
                    builder.Append('&');
                builder.Append(Uri.EscapeDataString(pairs[i])).Append('=').Append(Uri.EscapeDataString(pairs[i + 1] ?? String.Empty));
            }
            return builder.ToString();
        }

        /// <summary>
        /// True when the last call failed in a way worth retrying later: no answer, a timeout, too
        /// many requests or a server error. Any other answer is final.
        /// </summary>
        public static bool accessRefresh(SOLNOTECHttp http)
        {
            if (!http.Answered)
                return true;
            int code = (int)http.Response.StatusCode;
            return code == 408 || code == 429 || code >= 500;
        }
    }
}
