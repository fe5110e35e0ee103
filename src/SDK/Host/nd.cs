using System.Collections.Generic;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// The extension's configured values by item id; the connection items start at the settings'
    /// defaults.
    /// </summary>
    public class nd
    {
        public const string _extensionHost_N1 = "extensionHost";
        public const string _extensionUsername_N2 = "extensionUsername";
        public const string _extensionPassword_N3 = "extensionPassword";

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public nd(CPLLCSDKDeviceSettings settings)
        {
            _values[_extensionHost_N1] = settings.defHost;
            _values[_extensionUsername_N2] = settings.defUsername;
            _values[_extensionPassword_N3] = settings.defPassword;
        }

        /// <summary>The item's value, or null when it was never set.</summary>
        public string getString(string id)
        {
            lock (_values)
            {
                string value;
                return _values.TryGetValue(id, out value) ? value : null;
            }
        } // getString

        public void setString(string id, string value)
        {
            lock (_values)
                _values[id] = value;
        } // setString
    }
}
