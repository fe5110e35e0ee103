/*
 * Holds how an extension presents itself as plain settable values with no checks: bools start
 * false, strings null and defPort zero. CPLLCSDKConfigurationValues copies defHost, defUsername
 * and defPassword into its items once, when it is constructed. Changing them afterwards leaves the
 * configured values as they were.
 */
namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// How an extension presents itself to the host: its kind, its licence key, the defaults of its
    /// connection items, its icons and title, and which prompts and options its tiles offer.
    /// </summary>
    public class CPLLCSDKDeviceSettings
    {
        private bool _isExtension;
        private string _licenseKey;
        private bool _isDevice;
        private bool _useSaveState;
        private bool _isTcp;
        /// <summary>
        /// Becomes the starting value of the extensionHost item, which the general step then
        /// overwrites.
        /// </summary>
        private string _defHost;
        private int _defPort;
        private bool _hasLogin;
        /// <summary>
        /// With defPassword below, this seeds the username and password items, which hold them
        /// until a general step replaces them.
        /// </summary>
        private string _defUsername;
        private string _defPassword;
        /// <summary>
        /// Each button list sends this to the host as its "item.icon" text when the list is
        /// created. It must therefore be set before establishProperties builds that list.
        /// </summary>
        private string _coverType;
        private string _uiTitle;
        private string _iconClose;
        private bool _promptScreen;
        private bool _promptClick;
        private bool _promptFields;
        private bool _promptPin;
        private bool _promptAuto;
        private bool _promptFeedback;
        private bool _promptTileOnly;
        private bool _promptPolling;
        private bool _promptIcons;
        private bool _defClick;
        private bool _defFeedback;
        private bool _defHome;
        private bool _defRoom;
        private bool _defTileOnly;

        public CPLLCSDKDeviceSettings()
        {
        }

        public bool isExtension { get => _isExtension; set => _isExtension = value; }
        public string licenseKey { get => _licenseKey; set => _licenseKey = value; }
        public bool isDevice { get => _isDevice; set => _isDevice = value; }
        public bool useSaveState { get => _useSaveState; set => _useSaveState = value; }
        public bool isTcp { get => _isTcp; set => _isTcp = value; }
        public string defHost { get => _defHost; set => _defHost = value; }
        public int defPort { get => _defPort; set => _defPort = value; }
        public bool hasLogin { get => _hasLogin; set => _hasLogin = value; }
        public string defUsername { get => _defUsername; set => _defUsername = value; }
        public string defPassword { get => _defPassword; set => _defPassword = value; }
        public string coverType { get => _coverType; set => _coverType = value; }
        public string uiTitle { get => _uiTitle; set => _uiTitle = value; }
        public string iconClose { get => _iconClose; set => _iconClose = value; }
        public bool promptScreen { get => _promptScreen; set => _promptScreen = value; }
        public bool promptClick { get => _promptClick; set => _promptClick = value; }
        public bool promptFields { get => _promptFields; set => _promptFields = value; }
        public bool promptPin { get => _promptPin; set => _promptPin = value; }
        public bool promptAuto { get => _promptAuto; set => _promptAuto = value; }
        public bool promptFeedback { get => _promptFeedback; set => _promptFeedback = value; }
        public bool promptTileOnly { get => _promptTileOnly; set => _promptTileOnly = value; }
        public bool promptPolling { get => _promptPolling; set => _promptPolling = value; }
        public bool promptIcons { get => _promptIcons; set => _promptIcons = value; }
        public bool defClick { get => _defClick; set => _defClick = value; }
        public bool defFeedback { get => _defFeedback; set => _defFeedback = value; }
        public bool defHome { get => _defHome; set => _defHome = value; }
        public bool defRoom { get => _defRoom; set => _defRoom = value; }
        public bool defTileOnly { get => _defTileOnly; set => _defTileOnly = value; }
    }
}
