/*
 * Wraps a button-list device whose list is built as an interlock list: the overridden factory
 * creates that list, and Current and setMode pass through to it, each logging through onConsole
 * when a listener is attached.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(
        ICPLLCOwner owner,
        SOLNOTECListButtonsDevice device,
        string item,
        int number = 10)
        : base(owner, device, item, number)
        {
        }
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number) {
            onConsole?.Invoke(string.Format(@"{0}.CPLLCSDKDeviceListInterlock(item={1},number={2}", Device.Name, item, number));
            return new CPLLCSDKExtensionUIListInterlock(Extension, CoverPanel.coverType, 100, item, number);
        }
        
        
        /// <summary>
        /// Yields an empty string when _list is not an interlock list or its Current is null.
        /// </summary>
        public string Current { get { return (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty; } }
        
        /// <summary>
        /// The mode is still logged when _list is not an interlock list, but then no list call is
        /// made.
        /// </summary>
        public void setMode(string mode) {
            onConsole?.Invoke(@"CPLLCSDKDeviceListInterlock." + Device.Name + @"." + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
