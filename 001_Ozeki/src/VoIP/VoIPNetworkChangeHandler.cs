/*
 * Reacts to local IP addresses being removed. For each removed address it fails the active calls
 * bound to that address and tells the transports of SIP client user agents. The constructor
 * resolves the network change handler and the call, user agent and dialog containers from the
 * dependency container, then subscribes to address changes. SoftPhoneConfig holds serializable
 * phone settings, with the machine's default IP address and an RTP port range of 10000–15000 as
 * defaults.
 */
using System.Net.Sockets;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class VoIPNetworkChangeHandler
    {
        NetworkChangeHandler _networkChangeHandler;
        SIPCallContainer _callContainer;
        UAInstanceContainer _uaInstanceContainer;
        IDialogContainer _dialogContainer;

        public VoIPNetworkChangeHandler(DependencyContainer container)
        {
            _networkChangeHandler = container.Resolve<NetworkChangeHandler>();
            _callContainer = container.Resolve<SIPCallContainer>();
            _uaInstanceContainer = container.Resolve<UAInstanceContainer>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _networkChangeHandler.NetworkAddressChanged += new System.EventHandler<NetworkAddressChangedEventArgs>(NetworkChangeHandler_NetworkAddressChanged);
        }

        void NetworkChangeHandler_NetworkAddressChanged(object sender, NetworkAddressChangedEventArgs e)
        {
            foreach (string ip in e.RemovedAddresses)
            {
                foreach(IBaseSIPCall call in _callContainer.ActiveCalls.Values)
                {
                    // Calls are matched by the text form of their local endpoint address, so the
                    // removed address must use the same notation.
                    if (call.BasicInfo.TransportInfo.LocalEndPoint.Address.ToString() != ip)
                        continue;

                    // The dialog is terminated before the call gets the error, and a call with no
                    // dialog still gets the error.
                    ISIPDialog dialog = _dialogContainer.TryGetDialog(call.DialogID);
                    if (dialog != null)
                        dialog.Terminate(DialogTerminationReason.ConnectionError);

                    call.OnErrorOccurred(CallError.ConnectionError, "Connection lost");
                }

                // Every client that is an ISIPUAC has its transport told about the removed
                // address, whether or not it had calls on that address.
                foreach (IUserAgentInstance uaInstance in _uaInstanceContainer.Clients)
                {
                    if (uaInstance as ISIPUAC != null)
                    {
                        ((ISIPUAC)uaInstance).Transport.OnNetworkAddressRemoved(ip);
                    }
                }
            }
        }
    }

    [DataContract(Name = "SoftPhoneConfig", Namespace = "Ozeki.VoIP")]
    public class SoftPhoneConfig : OzManagedItemWithName
    {
        /// <summary>
        /// The default address comes from the network info factory, and IPAddress stays null if
        /// that factory returns null.
        /// </summary>
        public SoftPhoneConfig()
        {
            var netInfo = OzNetworkInfoFactory.CreateNetworkInfo();
            if (netInfo != null)
            {
                IPAddress = new OzIpAddress(netInfo.GetDefaultIPAddress());
            }
            RTPPortMin = 10000;
            RTPPortMax = 15000;
            IsFixIP = false;
        }

        private OzIpAddress _ipAddress;
        [DataMember]
        public virtual OzIpAddress IPAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;

                // Raises a change notification for IPAddress on every set, even when the value is
                // the same.
                CallOnPropertyChanged("IPAddress");
            }
        }

        [DataMember]
        public virtual bool IsFixIP { get; set; }

        [DataMember]
        public virtual int RTPPortMin { get; set; }

        [DataMember]
        public virtual int RTPPortMax { get; set; }

        /// <summary>
        /// Yields, for example, "(10000-15000)Dynamic IP". With a fixed IP it yields
        /// "(10000-15000)Fix IP" followed directly by the address text, with no space.
        /// </summary>
        public override string ToString()
        {
            return "(" + RTPPortMin.ToString() + "-"+ RTPPortMax.ToString() + ")" + 
                (IsFixIP ? "Fix IP" + (IPAddress?.ToString()) : "Dynamic IP");
        }
    }
}
