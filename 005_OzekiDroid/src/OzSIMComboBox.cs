using System.Collections.Generic;
using System.Linq;


namespace Ozeki.Droid
{
    ///<summary>
    ///SIM comboboxes that display the list of allowed SIM cards
    ///</summary>
    public class OzSIMComboBox : OzGPC_ComboBox<OzAndroidSIMCard>
    {
        /// <summary>
        /// The dictionary is keyed by SIM slot index, and the order of its values is what
        /// SelectedIndex indexes into.
        /// </summary>
        private Dictionary<int, OzAndroidSIMCard> _simCardDict;

        ///<summary>
        ///Inherits the event handler method
        ///</summary>
        private void SIMSelector_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzAndroidSIMCard> e)
        {
            setValueSelectedIndex();
        }

        ///<summary>
        ///Selects the first item on the Value setting
        ///</summary>
        public override void SetValue(object value)
        {
            // A null value selects by the current SelectedIndex; otherwise the value is selected
            // by slot index and throws KeyNotFoundException when the slot is not listed.
            if (value == null)
                setValueSelectedIndex();
            else
                setValueSelectedIndex((value as OzAndroidSIMCard).SlotIndex);
        }

        private void setValueSelectedIndex(int slot)
        {
            Value = _simCardDict[slot];
        }
        private void setValueSelectedIndex()
        {
            // Relies on the dictionary's enumeration order matching the order in which the items
            // are shown in the combo box.
            Value = _simCardDict.Values.ToList()[SelectedIndex];
        }
        ///<summary>
        ///Inherits the interface method
        ///</summary>
        public override bool TryParse(Ozeki.OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Ignores the request, so the posted form value never changes the selection.
            to = Value;
            return true;
        }
    }
}
