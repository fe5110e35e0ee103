using System;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list of which one entry at most is selected, the current mode; the host sees
    /// each entry's state as the text "id.selected", "on" or "off".
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        private int _selected = -1;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner extension, string coverType, int first, string item, int number)
            : base(extension, coverType, first, item, number)
        {
        }

        /// <summary>The label of the selected entry; empty while none is.</summary>
        public string Current { get => _selected < 0 ? String.Empty : label(_selected); }

        /// <summary>Selects the entry labelled mode, and only that one.</summary>
        public void setMode(string mode)
        {
            _selected = -1;
            for (int index = 0; index < Count; index++)
            {
                if (_selected < 0 && label(index) != String.Empty && label(index) == mode)
                    _selected = index;
                extension.SetText(id(index) + ".selected", index == _selected ? "on" : "off");
            }
        } // setMode
    }
}
