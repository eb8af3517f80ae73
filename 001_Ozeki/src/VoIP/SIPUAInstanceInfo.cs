using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Per-instance data shared by client and server sides; each instance gets a freshly generated
    /// UniqueID.
    /// </summary>
    public class SIPUAInstanceInfo : SIPUserAgentDetails
    {
        /// <summary>
        /// Gets or sets a unique instance id for this UAC/UAS instance.
        /// </summary>
        public string UniqueID { get; set; }

        /// <summary>
        /// Gets the identity.
        /// </summary>
        public SIPAddress Identity { get; private set; }

        /// <summary>
        /// Gets the transport information of current client instance.
        /// </summary>
        public TransportInfo Transport { get; protected set; }

        /// <summary>
        /// Gets the signature object of current client instance.
        /// </summary>
        public SIPClientID ClientID { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this UAC instance is active.
        /// </summary>
        public bool IsActive { get; protected set; }

        /// <summary>
        /// Created once in the constructor and never replaced, so managers may keep a reference to
        /// it and mutate its fields.
        /// </summary>
        public RegInfo RegInfo { get; private set; }

        public SIPUAInstanceInfo(SIPAddress identity, TransportInfo transport)
        {
            UniqueID = UniqueIdGenerator.GenerateId();
            Identity = identity;
            Transport = transport;
            RegInfo = new RegInfo();
        }

        /// <summary>
        /// Only changes the flag; no event is raised.
        /// </summary>
        public void UpdateActiveState(bool isActive)
        {
            IsActive = isActive;
        }

        /// <summary>
        /// The client subclass declares its own SetContact without overriding this one, so a call
        /// through a base reference skips the ClientID rebuild.
        /// </summary>
        public virtual void SetContact(SIPAddress contact)
        {
            Contact = contact;
        }
    }
}
