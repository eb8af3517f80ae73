using System;

namespace Ozeki.VoIP
{
    // SIP call URIs:
    //  Dialed (To): sip:number@server:port, Requested URI to use in the SIP call.
    //  CallerID(From): display <sip:number@server:port>, From uri to use in a SIP call
    // SIP call URIs:
    //  SIPDialed (To): sip:number@server:port, Requested URI to use in the SIP call.
    //  SIPCallerID(From): display <sip:number@server:port>, From uri to use in a SIP call
    /// <summary>
    /// Necessary information about the dial for the SIPPhone. The class has two pairs of properties, 
    /// notice theyexchange certain information.
    /// Exchanges base the string values for SIP interfaces and vice versa. 
    /// Only needs one of the pair to determine the other one.
    /// </summary>
    public class DialInfo : IEquatable<DialInfo>
    {

        /// <summary>
        /// A given string to dial, can contain Number or SIP Address.
        /// </summary>
        public string DialedString { get; private set; }
        /// <summary>
        /// The display nickname. it is optional and is the part before the brackets of the sip address.
        /// </summary>
        public string CallerDisplay { get; set; }
        /// <summary>
        /// The number for caller id
        /// </summary>
        public string CallerID { get; internal set; }


        /// <summary>
        /// The number to dial
        /// </summary>
        public string Dialed { get; private set; }
        
        /// <summary>
        /// The object which contains caller's SIP address.
        /// </summary>
        public SIPAddress SIPCallerID { get; private set; }
        /// <summary>
        /// The object which contains where to dial's SIP address.
        /// </summary>
        public SIPAddress SIPDialed { get; private set; }


        private DialInfo() { }
        /// <summary>
        /// The constructor gets what to dial, can be number or SIPAddress,
        /// with the rest of the string valued parameters the other SIPAddress parameters are calculated,
        /// in many cases methods exchange values from the SIPAddress to the string parameters.
        /// </summary>
        /// <param name="dialed">The number or the SIP address to dial.</param>
        public DialInfo(string dialed)
        {
            DialedString = dialed;
            StringDialed(dialed);

        }

        /// <summary>
        /// DialedString holds the full address text, not just the user part.
        /// </summary>
        public DialInfo(SIPAddress dialed)
        {
            SIPDialed = dialed;
            Dialed = dialed.UserName;
            DialedString = dialed.ToString();

        }
        /// <summary>
        /// The constructor gets what to dial, can be number or SIPAddress, 
        /// also with the caller id in the same way,
        /// other values are calculated, 
        /// in many cases methods exchange values from the SIPAddress to the string valued parameters. 
        /// </summary>
        /// <param name="dialed">The number or the SIP address to dial.</param>
        /// <param name="callerID">The number or the SIP address of the caller.</param>
        public DialInfo(string dialed, string callerID)
        {
            // DialedString is set after parsing and keeps the raw input, even if "sip:" was added
            // during parsing.
            StringDialed(dialed);
            StringCallerID(callerID);
            DialedString = dialed;

        }

        public DialInfo(string dialed, SIPAddress callerID)
        {
            StringDialed(dialed);
            SIPCallerID = callerID;
            CallerDisplay = callerID.DisplayName;
            CallerID = callerID.UserName;
            DialedString = dialed;
        }

        public DialInfo(SIPAddress dialed, string callerID)
        {
            SIPDialed = dialed;
            Dialed = dialed.UserName;
            StringCallerID(callerID);
            DialedString = dialed.ToString();
        }

        /// <summary>
        /// A null callerID is allowed here; a null dialed throws. DialedString gets only the user
        /// part, unlike the single-address constructor.
        /// </summary>
        public DialInfo(SIPAddress dialed, SIPAddress callerID)
        {
            SIPDialed = dialed;
            SIPCallerID = callerID;
            if (callerID != null)
            {
                CallerID = callerID.UserName;
                CallerDisplay = callerID.DisplayName;

            }
            Dialed = dialed.UserName;
            DialedString = dialed.UserName;
        }

        internal DialInfo(string dialed, string callerDisplay, string callerID, SIPAddress sipDialed, SIPAddress sipCallerID)
        {
            SIPDialed = sipDialed;
            SIPCallerID = sipCallerID;
            CallerID = callerID;
            CallerDisplay = callerDisplay;
            Dialed = dialed;
            DialedString = dialed;
        }

        /// <summary>
        /// Fills in missing addresses using the identity's host. For example, CallerID "100" with
        /// identity host "pbx" gives 100 &lt;sip:100@pbx&gt;. Throws if sipIdentity is null and an
        /// address is missing.
        /// </summary>
        public void SetDefaults(SIPAddress sipIdentity)
        {
            if (SIPCallerID == null)
            {

                if (string.IsNullOrEmpty(CallerID))
                {
                    SIPCallerID = sipIdentity;
                    CallerID = sipIdentity.UserName;
                }
                else
                {
                    SIPCallerID = new SIPAddress(CallerID, CallerID, sipIdentity.Address);
                }
                
            }

            if (SIPDialed == null)
            {
                // Dialed may be null here, for example after new DialInfo((string)null).
                SIPDialed = new SIPAddress(Dialed, Dialed, sipIdentity.Address);
            }
        }

        /// <summary>
        /// A string with "@" is treated as an address, with "sip:" added when missing. If parsing
        /// fails, the raw string, including the added prefix, becomes Dialed. Strings without "@"
        /// are plain numbers.
        /// </summary>
        private void StringDialed(string dialed)
        {
            if (dialed == null) return;
            if (dialed.Contains("@"))
            {
                // The check is case-sensitive, so an input such as "SIP:a@b" gets a second prefix.
                if (!dialed.StartsWith("sip"))
                {
                    dialed = "sip:" + dialed;
                }

                SIPDialed = SIPAddress.Create(dialed);
                if (SIPDialed != null)
                {
                    Dialed = SIPDialed.UserName;
                    return;
                }
            }

            Dialed = dialed;
        }

        /// <summary>
        /// Same rules as StringDialed, applied to the caller ID.
        /// </summary>
        private void StringCallerID(string callerID)
        {

            if (callerID == null) return;

            if (callerID.Contains("@"))
            {
                if (!callerID.StartsWith("sip"))
                {
                    callerID = "sip:" + callerID;
                }

                SIPCallerID = SIPAddress.Create(callerID);
                if (SIPCallerID != null)
                {
                    CallerID = SIPCallerID.UserName;
                    return;
                }
            }

            CallerID = callerID;
        }



        /// <summary>
        /// The addresses are deep-cloned; the strings are shared, which is fine because strings are
        /// immutable.
        /// </summary>
        public DialInfo Clone()
        {
            return new DialInfo
            {
                CallerDisplay = CallerDisplay,
                CallerID = CallerID,
                Dialed = Dialed,
                DialedString = DialedString,
                SIPCallerID = SIPCallerID?.Clone(),
                SIPDialed = SIPDialed?.Clone()
            };
        }

        /// <summary>
        /// GetHashCode is not overridden, so hash-based collections will not use this equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DialInfo;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        public override string ToString()
        {
            if (SIPDialed != null)
            {
                return SIPDialed.ToString();
            }

            return Dialed;
        }

        /// <summary>
        /// The string fields are compared exactly. SIP addresses are compared only when both sides
        /// have one, so a null address on one side still counts as equal.
        /// </summary>
        public bool Equals(DialInfo other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (CallerDisplay != other.CallerDisplay)
            {
                return false;
            }


            if (CallerID != other.CallerID)
            {
                return false;
            }
            if (Dialed != other.Dialed)
            {
                return false;
            }

            if (SIPDialed != null && other.SIPDialed != null)
            {
                if (!SIPDialed.PartiallyEquals(other.SIPDialed))
                {
                    return false;
                }
            }

            if (SIPCallerID != null && other.SIPCallerID != null)
            {
                if (!SIPCallerID.PartiallyEquals(other.SIPCallerID))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
