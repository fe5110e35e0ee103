using System;

namespace SOLNOTEC.Support
{
    public static class CPLLCP256
    {
        /// <summary>Base64 with the URL-safe alphabet and no padding, as PKCE uses.</summary>
        public static string base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
