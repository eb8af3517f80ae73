/*
 * Per-call data used to create a SIP call: ID, direction, owning user agent, NAT settings, dialog
 * and transport.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
	public class SIPCallBasicInfo : System.EventArgs
	{
		private TransportInfo _initialOutgoingTransportInfo;

		public string CallID { get; set; }
		public bool IsIncoming { get; set; }
		/// <summary>
		/// With an outbound proxy, or before a dialog exists, the initial outgoing transport wins,
		/// with the owner's transport as fallback. Once a dialog exists without a proxy, the dialog
		/// chooses, given the owner's transport as default.
		/// </summary>
		public TransportInfo TransportInfo
		{
			get
			{
				if(Owner.BaseConfig.UseOutboundProxyAddress)
				{
					if(_initialOutgoingTransportInfo != null)
						return _initialOutgoingTransportInfo;
					return Owner.InstanceInfo.Transport;
				}
				if(Dialog == null)
				{
					if (_initialOutgoingTransportInfo != null)
					    return _initialOutgoingTransportInfo;
					return Owner.InstanceInfo.Transport;
				}
				return Dialog.GetTransportInfo(Owner.InstanceInfo.Transport);
			}
		}
		public IUserAgentInstance Owner { get; set; }
		public Ozeki.Network.INatConfiguration SIPNatConfig { get; set; }
		public Ozeki.Network.INatConfiguration SDPNatConfig { get; set; }
		public DialogID Replaces { get; set; }
		public ISIPDialog Dialog { get; set; }

		public SIPCallBasicInfo(){ }
		public SIPCallBasicInfo(TransportInfo transportInfo)
		{
			_initialOutgoingTransportInfo = transportInfo;
		}

		/// <summary>
		/// Keeps the current local endpoint (the initial transport's, else the owner's) and the
		/// owner's protocol. It returns false and changes nothing when the remote address cannot be
		/// resolved.
		/// </summary>
		public bool UpdateInitialOutgoingTransportInfo(string remoteAddress, int remotePort)
		{
			var localEndPoint = Owner.InstanceInfo.Transport.LocalEndPoint;
			if (_initialOutgoingTransportInfo != null)
				localEndPoint = _initialOutgoingTransportInfo.LocalEndPoint;
			var remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteAddress, remotePort);
			if (remoteEndPoint == null)
				return false;
			_initialOutgoingTransportInfo = new TransportInfo(localEndPoint, Owner.InstanceInfo.Transport.Protocol, remoteEndPoint, 0);
			return true;
		}

		public string FromTag { get; set; }
	}
}
