using System;

using Android.Content.PM;
using Android.Telephony;

using Ozeki.Droid;


namespace Ozeki.Droid
{
    ///<summary>
    ///Structure for checking the SIM cards assigned to the device
    ///</summary>  
    public class OzConstraint_SIMCard : OzConstraint<OzC>
    {        
        public override bool Remove(OzC item)
        {
            return true;
        }

        /// <summary>
        /// Only Android SMS connections are restricted; all other kinds of connection are accepted.
        /// </summary>
        public override bool Add(OzC item)
        {
            if (!(item is OzC_SMSClient_Android))
                return true;
            return SimCardIsFree(item);
        }
        public override bool Update(OzC item)
        {
            return CanUpdate(item as OzC_SMSClient_Android);
        }

        public override string ToString()
        {
            return "You can only configure one SMS connection for a SIM card";
        }

        /// <summary>
        /// An update that keeps the same slot is allowed; moving to another slot needs that slot to
        /// be free.
        /// </summary>
        public bool CanUpdate(OzC item)
        {
            if (!(item is OzC_SMSClient_Android))
                return true;

            var appear = item as OzC_SMSClient_Android;
            OzC c = ItemManager[item.ID];
            if (c != null)
            {
                // A connection with no SIM configured has no slot index to compare.
                if (appear.ConfigOfConnection.AndroidSMSConfig.Sim?.SlotIndex == (c as OzC_SMSClient_Android).ConfigOfConnection.AndroidSMSConfig.Sim?.SlotIndex)
                    return true;
            }

            return SimCardIsFree(item);
        }

        /// <summary>
        /// Any exception, for example a connection with no SIM, counts as a free slot and permits
        /// the add.
        /// </summary>
        public bool SimCardIsFree(OzC item)
        {
            try
            {
                int slotId = (item as OzC_SMSClient_Android).ConfigOfConnection.AndroidSMSConfig.Sim.SlotIndex;
                // The item itself is not excluded, so an item already registered on the slot
                // counts as occupying it.
                foreach (OzManagedItem i in ItemManager.GetItems())
                {
                    if (i is OzC_SMSClient_Android &&
                        slotId == (i as OzC_SMSClient_Android).ConfigOfConnection.AndroidSMSConfig.Sim.SlotIndex)
                        return false;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
