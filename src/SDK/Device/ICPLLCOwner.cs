using System;
using Crestron.DeviceDrivers.EntityModel;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// What a button list needs from the extension that owns it.
    /// </summary>
    public interface ICPLLCOwner
    {
        CPLLCSDKConfigurationValues Values { get; }
        CPLLCSDKDeviceSettings Settings { get; }
        DataDrivenConfigurationController Configuration { get; }
        void SetCommand(string id, Action command);
        void SetText(string id, string text);
    }
}
