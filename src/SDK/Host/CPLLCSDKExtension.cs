using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Properties;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// Base of an extension: keeps its device, settings and configured values, offers the general
    /// step (host, username, password), and hands its feedback, errors, log and console lines to
    /// the host as texts.
    /// </summary>
    public class CPLLCSDKExtension : DriverEntity, ICPLLCOwner
    {
        public const string cFeedback = "Feedback";
        public const string cError = "Error";
        public const string cLog = "Log";
        public const string cConsole = "Console";
        public const string cInvalidIPAddress = "Invalid host or IP address";

        private readonly SOLNOTECBaseDevice _Device;
        private readonly CPLLCSDKDeviceSettings _Settings;
        private readonly CPLLCSDKConfigurationValues _Values;
        private readonly string _Name;
        /// <summary>
        /// Errors of the configuration pass by item id; each pass starts it empty.
        /// </summary>
        private readonly Dictionary<string, string> _eDict = new Dictionary<string, string>();
        private bool _isTesting;
        private bool _isAborted;
        public Action<string> onConsole;

        public CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, string name)
        {
            _Device = device;
            _Settings = settings;
            _Name = name;
            _Values = new CPLLCSDKConfigurationValues(settings);
            _isTesting = args.Debugging;
            onConsole = _isTesting ? toConsole : (Action<string>)null;
            Configuration.AddStep(Resources.GeneralDeviceConfigurationStepId, ApplyConfigurationItems, CPLLCSDKConfigurationValues.cExtensionHost, CPLLCSDKConfigurationValues.cExtensionUsername, CPLLCSDKConfigurationValues.cExtensionPassword);
        }

        public SOLNOTECBaseDevice Device { get => _Device; }
        public CPLLCSDKDeviceSettings Settings { get => _Settings; }
        public CPLLCSDKConfigurationValues Values { get => _Values; }
        public Dictionary<string, string> eDict { get => _eDict; }
        /// <summary>Whether debug mode is on: console lines reach the host only then.</summary>
        public bool isTesting { get => _isTesting; }
        /// <summary>Whether the extension gave up its device: true once unloaded.</summary>
        public bool isAborted { get => _isAborted; }

        public override void SetDebugging(bool on)
        {
            onConsole?.Invoke("CPLLCSDKExtension.SetDebugging " + _Name + " " + on);

            _isTesting = on;
            onConsole = on ? toConsole : (Action<string>)null;
            debuggingChanged(on);
        } // SetDebugging

        public virtual void debuggingChanged(bool on)
        {
            onConsole?.Invoke("CPLLCSDKExtension.debuggingChanged " + on);
        } // debuggingChanged

        public override void Initialize()
        {
            onConsole?.Invoke("CPLLCSDKExtension.Initialize " + _Name);

            onInitialize();
        } // Initialize

        public override void Update()
        {
            onConsole?.Invoke("CPLLCSDKExtension.Update " + _Name);

            onUpdate();
        } // Update

        public virtual void onInitialize()
        {
            onConsole?.Invoke("CPLLCSDKExtension.onInitialize");
        } // onInitialize

        public virtual void onUpdate()
        {
            onConsole?.Invoke("CPLLCSDKExtension.onUpdate");
        } // onUpdate

        /// <summary>
        /// Keeps the step's values where Values.getString reads them; the errors the pass collects
        /// in eDict go back to the host through handleApplyConfigurationItemsReturn.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke("CPLLCSDKExtension.ApplyConfigurationItems " + action + " " + stepId);

            lock (_eDict)
                _eDict.Clear();
            foreach (var value in values)
                Values.setString(value.Key, value.Value?.Value?.ToString());
            return handleApplyConfigurationItemsReturn();
        } // ApplyConfigurationItems

        /// <summary>The pass's errors for the host, or null when there are none.</summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            onConsole?.Invoke("CPLLCSDKExtension.handleApplyConfigurationItemsReturn");

            var errors = new ConfigurationItemErrors();
            lock (_eDict)
                foreach (var error in _eDict)
                    errors[error.Key] = error.Value;
            return errors.Count == 0 ? null : errors;
        } // handleApplyConfigurationItemsReturn

        public void invalidIPAddress()
        {
            onConsole?.Invoke("CPLLCSDKExtension.invalidIPAddress");

            report(CPLLCSDKConfigurationValues.cExtensionHost, cInvalidIPAddress);
        } // invalidIPAddress

        public void invalidUsernamePassword()
        {
            onConsole?.Invoke("CPLLCSDKExtension.invalidUsernamePassword");

            report(CPLLCSDKConfigurationValues.cExtensionUsername, Resources.login_error_invalid_username_password);
            report(CPLLCSDKConfigurationValues.cExtensionPassword, Resources.login_error_invalid_username_password);
        } // invalidUsernamePassword

        /// <summary>An error on a configuration item: in the pass's errors, and in the log.</summary>
        private void report(string id, string text)
        {
            onConsole?.Invoke("CPLLCSDKExtension.report " + id);

            lock (_eDict)
                _eDict[id] = text;
            onErrorLog(text);
        } // report

        /// <summary>Hands a console line to the host while debug mode is on.</summary>
        public void toConsole(string text)
        {
            if (_isTesting)
                SetText(cConsole, text);
        } // toConsole

        public void onFeedback(string data)
        {
            onConsole?.Invoke("CPLLCSDKExtension.onFeedback " + data);

            SetText(cFeedback, data);
        } // onFeedback

        public void onError(string text)
        {
            onConsole?.Invoke("CPLLCSDKExtension.onError " + text);

            SetText(cError, text);
        } // onError

        public void onErrorLog(string text)
        {
            onConsole?.Invoke("CPLLCSDKExtension.onErrorLog " + text);

            SetText(cLog, text);
        } // onErrorLog

        public void onException(string where, Exception ex)
        {
            onConsole?.Invoke("CPLLCSDKExtension.onException " + where);

            onErrorLog(where + ": " + ex.Message);
        } // onException

        /// <summary>A configuration pass went through: the error shown before it is cleared.</summary>
        public void onEnd()
        {
            onConsole?.Invoke("CPLLCSDKExtension.onEnd");

            SetText(cError, String.Empty);
        } // onEnd

        public void Abort(bool abort)
        {
            onConsole?.Invoke("CPLLCSDKExtension.Abort " + abort);

            _isAborted = abort;
        } // Abort

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKExtension.Dispose " + _Name);

            Abort(true);
            Device.Dispose();
            base.Dispose();
        } // Dispose
    }
}
