using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A configuration step of up to number buttons, each "field,field,…" with the fields
    /// Parameters names (the first is its description), shown to the host as a list of commands. A
    /// press hands the button's fields to the device's setPress, then raises onButtonPressed.
    /// </summary>
    public class CPLLCSDKDeviceButtonList : IDisposable
    {
        private readonly ICPLLCOwner _Extension;
        private readonly SOLNOTECListButtonsDevice _Device;
        private readonly string _item;
        private readonly string[][] _values;
        private string[] _Parameters = new string[0];
        private string _Example = String.Empty;
        private bool _initialized;
        protected CPLLCSDKExtensionUIButtonList _list;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<int> onButtonPressed;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
        {
            _Extension = owner;
            _Device = device;
            _item = item;
            _values = new string[number][];
            for (int b = 0; b < number; b++)
                _values[b] = new string[0];
        }

        public ICPLLCOwner Extension { get => _Extension; }
        public SOLNOTECListButtonsDevice Device { get => _Device; }
        public CPLLCSDKDeviceSettings CoverPanel { get => _Extension.Settings; }
        public string[] Parameters { get => _Parameters; set => _Parameters = value; }
        public string Example { get => _Example; set => _Example = value; }

        /// <summary>The configuration item of button b.</summary>
        private string itemId(int b)
        {
            return _item + (b + 1);
        } // itemId

        /// <summary>Offers the buttons' step to the host, applied through apply.</summary>
        public void establishAttributes(Func<DataDrivenConfigurationController.ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.establishAttributes " + _item);

            var ids = new string[_values.Length];
            for (int b = 0; b < ids.Length; b++)
                ids[b] = itemId(b);
            Extension.Configuration.AddStep(_item, apply, ids);
            Extension.SetText(_item, Example);
        } // establishAttributes

        public void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.establishProperties " + _item);

            _list = newList(_item, _values.Length);
        } // establishProperties

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke(String.Format("{0}.CPLLCSDKDeviceButtonList(item={1},number={2}", Device.Name, item, number));

            return new CPLLCSDKExtensionUIButtonList(Extension, CoverPanel.coverType, 100, item, number);
        } // newList

        /// <summary>Links the list to what is configured already.</summary>
        public void Link()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.Link " + _item);

            RetrieveAttributes();
            establishActions();
            establishEvents();
        } // Link

        /// <summary>Reads each button's fields from its configured value.</summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.RetrieveAttributes " + _item);

            for (int b = 0; b < _values.Length; b++)
            {
                string value = (Extension.Values.getString(itemId(b)) ?? String.Empty).Trim();
                _values[b] = value == String.Empty ? new string[0] : Array.ConvertAll(value.Split(new[] { ',' }, Parameters.Length), S => S.Trim());
            }
        } // RetrieveAttributes

        /// <summary>Button b's configured fields; none when it is not configured.</summary>
        public string[] getValues(int b)
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.getValues " + b);

            return _values[b];
        } // getValues

        /// <summary>Offers a command for each button with a description and withdraws the others.</summary>
        public void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.establishActions " + _item);

            for (int b = 0; b < _values.Length; b++)
                _list.setAction(b, _values[b].Length > 0 ? _values[b][0] : String.Empty);
        } // establishActions

        public void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.establishEvents " + _item);

            _list.onPressed = press;
        } // establishEvents

        /// <summary>After a configuration pass, shows the labels again once the host has shown them.</summary>
        public void handleInitialization()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.handleInitialization " + _initialized);

            if (_initialized)
                updateUI();
        } // handleInitialization

        public void updateUIInitialize()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.updateUIInitialize " + _item);

            _initialized = true;
            updateUI();
        } // updateUIInitialize

        public void updateUI()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.updateUI " + _item);

            for (int b = 0; b < _values.Length; b++)
                _list.updateLabel(b);
        } // updateUI

        private void press(int b)
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.press " + b);

            try
            {
                Device.setPress(b, getValues(b));
                onButtonPressed?.Invoke(b);
            }
            catch (Exception ex) { onException?.Invoke("CPLLCSDKDeviceButtonList.press", ex); }
        } // press

        /// <summary>Withdraws the buttons from the host.</summary>
        public void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButtonList.Dispose " + _item);

            for (int b = 0; b < _values.Length; b++)
                _list?.setAction(b, String.Empty);
        } // Dispose
    }
}
