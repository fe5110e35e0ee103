using System.Collections.Generic;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// The extension's configured values by item id; the connection items start at the settings'
    /// defaults.
    /// </summary>
    public class CPLLCSDKConfigurationValues
    {
        public const string cExtensionHost = "extensionHost";
        public const string cExtensionUsername = "extensionUsername";
        public const string cExtensionPassword = "extensionPassword";

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public CPLLCSDKConfigurationValues(CPLLCSDKDeviceSettings settings)
        {
            _values[cExtensionHost] = settings.defHost;
            _values[cExtensionUsername] = settings.defUsername;
            _values[cExtensionPassword] = settings.defPassword;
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
