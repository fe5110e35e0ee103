using System;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The host's view of a button list: entry index is offered as a command, and shown with its
    /// label, under the id first + index; the list's icon is shown under "item.icon".
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        private readonly ICPLLCOwner _extension;
        private readonly int _first;
        private readonly string[] _labels;
        public Action<int> onPressed;

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner extension, string coverType, int first, string item, int number)
        {
            _extension = extension;
            _first = first;
            _labels = new string[number];
            for (int index = 0; index < number; index++)
                _labels[index] = String.Empty;
            extension.SetText(item + ".icon", coverType);
        }

        protected ICPLLCOwner extension { get => _extension; }
        protected int Count { get => _labels.Length; }

        protected string id(int index)
        {
            return (_first + index).ToString();
        } // id

        protected string label(int index)
        {
            return _labels[index];
        } // label

        /// <summary>Offers entry index as a command while it has a label, else withdraws it.</summary>
        public void setAction(int index, string label)
        {
            _labels[index] = label;
            _extension.SetCommand(id(index), label == String.Empty ? null : (Action)(() => onPressed?.Invoke(index)));
        } // setAction

        public void updateLabel(int index)
        {
            _extension.SetText(id(index), _labels[index]);
        } // updateLabel
    }
}
