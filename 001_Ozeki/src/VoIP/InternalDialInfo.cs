/*
 * Holds the dial data of an internal call: caller id, caller display name and dialed number as
 * strings, next to optional SIP addresses that mirror them. Setting a string pushes it into the
 * matching SIP address if one is set. Setting an address copies its values back into the strings.
 * SetDefaults fills missing addresses from an identity, Clone copies the addresses, and equality
 * compares ids and, where both sides have them, addresses.
 */
namespace Ozeki.VoIP
{
    using System;

    public class InternalDialInfo : IEquatable<InternalDialInfo>
    {
        private string callerDisplay;
        private string callerID;
        private string dialed;
        private SIPAddress sipCallerID;
        private SIPAddress sipDialed;

        public string CallerDisplay
        {
            get
            {
                return callerDisplay;
            }
            set
            {
                callerDisplay = value;
                // With no caller address set, only the string is stored.
                if (sipCallerID != null)
                    sipCallerID.DisplayName = value;
            }
        }

        public string CallerID
        {
            get
            {
                return callerID;
            }
            set
            {
                callerID = value;
                if (sipCallerID != null)
                    sipCallerID.UserName = value;
            }
        }

        public string Dialed
        {
            get
            {
                return dialed;
            }
            set
            {
                dialed = value;
                if (sipDialed != null)
                    sipDialed.UserName = value;
            }
        }

        public SIPAddress SIPCallerID
        {
            get
            {
                return sipCallerID;
            }
            set
            {
                sipCallerID = value;
                // Assigning null drops the address but leaves the strings at their last values.
                if (value != null)
                {
                    callerID = value.UserName;
                    callerDisplay = value.DisplayName;
                }
            }
        }

        public SIPAddress SIPDialed
        {
            get
            {
                return sipDialed;
            }
            set
            {
                sipDialed = value;
                if (value != null)
                    dialed = value.UserName;
            }
        }

        public InternalDialInfo()
        {
        }

        public InternalDialInfo(string dialed, string callerDisplay, string callerID, SIPAddress sipDialed, SIPAddress sipCallerID)
        {
            // The strings are set first, while both address fields are still null, so nothing is
            // mirrored yet. The address setters that follow then overwrite the strings whenever an
            // address is given: dialed "100" with a sipDialed user of "200" ends with Dialed set
            // to "200".
            CallerDisplay = callerDisplay;
            CallerID = callerID;
            Dialed = dialed;

            SIPDialed = sipDialed;
            SIPCallerID = sipCallerID;
        }

        public void SetDefaults(SIPAddress sipIdentity)
        {
            if (SIPCallerID == null)
            {
                if (string.IsNullOrEmpty(CallerID))
                {
                    // The identity object itself is stored, not a copy, so later CallerID or
                    // CallerDisplay writes change the caller's passed-in address.
                    SIPCallerID = sipIdentity;
                    CallerID = sipIdentity.UserName;
                }
                else
                {
                    // The display name is saved because the new address has CallerID as its
                    // display name, and assigning it replaces callerDisplay. The saved name is
                    // restored only if it is non-empty.
                    string display = CallerDisplay;
                    SIPCallerID = new SIPAddress(CallerID, CallerID, sipIdentity.Address);
                    if (!string.IsNullOrEmpty(display))
                        CallerDisplay = display;
                }
            }

            if (SIPDialed == null)
            {
                SIPDialed = new SIPAddress(Dialed, Dialed, sipIdentity.Address);
            }
        }

        public InternalDialInfo Clone()
        {
            // Initializer setters run in order, so the cloned addresses overwrite the copied
            // strings with their own values.
            return new InternalDialInfo()
            {
                CallerDisplay = CallerDisplay,
                CallerID = CallerID,
                Dialed = Dialed,
                SIPCallerID = SIPCallerID != null ? SIPCallerID.Clone() : null,
                SIPDialed = SIPDialed != null ? SIPDialed.Clone() : null
            };
        }

        #region IEquatable implementation

        public override bool Equals(object obj)
        {
            InternalDialInfo info = obj as InternalDialInfo;
            if (info == null)
                return false;

            return Equals(info);
        }

        /// <summary>
        /// Partial check: only caller and callee ids are compared.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(InternalDialInfo other)
        {
            if (CallerID != other.CallerID)
                return false;

            if (Dialed != other.Dialed)
                return false;

            // Addresses count only when both sides have one, so a missing address on either side
            // never makes two objects unequal.
            if (SIPDialed != null && other.SIPDialed != null &&
                !SIPDialed.PartiallyEquals(other.SIPDialed))
            {
                return false;
            }

            if (SIPCallerID != null && other.SIPCallerID != null &&
                !SIPCallerID.PartiallyEquals(other.SIPCallerID))
            {
                return false;
            }

            return true;
        }

        #endregion
    }

}
