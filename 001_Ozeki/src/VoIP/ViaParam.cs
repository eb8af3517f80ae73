using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Via SIP header
    /// </summary>
    public class ViaParam : ISIPMessagePart, ISIPCloneable<ViaParam>
    {
        /// <summary>
        /// 
        /// </summary>
        public SendProtocol SendProtocol { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public OzTuple<string, int?> SentBy { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public List<ViaParams> ViaParams { get; private set; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sendProtocol"></param>
        /// <param name="sentBy"></param>
        /// <param name="viaParams"></param>
        public ViaParam(SendProtocol sendProtocol, OzTuple<string, int?> sentBy, IEnumerable<ViaParams> viaParams)
        {
            SendProtocol = sendProtocol;
            SentBy = sentBy;
            // Copies into a new list so later changes to the caller's sequence do not affect this
            // header.
            ViaParams = viaParams.ToList();
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string SIPStringPart()
        {
            // Prints protocol, a space, then host and an optional ":port"; for example port 5060
            // gives "host:5060", a null port gives "host".
            return SendProtocol.SIPStringPart() + " " +
                    SentBy.Item1 + (SentBy.Item2 == null ? "" : (":" + SentBy.Item2.Value)) +
                    Util.FirstSepPrintList(ViaParams.Cast<ISIPMessagePart>(), ';');
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public ViaParam SIPClone()
        {
            // Each parameter is cloned into a fresh array, and the sent-by pair is rebuilt rather
            // than shared.
            var viaPs = new ViaParams[ViaParams.Count()];
            var i = 0;
            foreach (var vp in ViaParams)
            {
                viaPs[i++] = vp.SIPClone();
            }

            return new ViaParam(SendProtocol.SIPClone(), new OzTuple<string, int?>(SentBy.Item1, SentBy.Item2), viaPs);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        public void NewSentBy(string address, int port)
        {
            // The port given here is always stored, so the printed sent-by always carries a port
            // afterwards.
            SentBy = new OzTuple<string, int?>(address, port);
        }

        /// <summary>
        /// Egy via-extension param visszaadása
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public ViaParams GetExtensionParam(string extension)
        {
            foreach (ViaParams vp in ViaParams)
            {
                // Only extension entries are matched, by exact case-sensitive token.
                if (vp.ViaType == ViaParamsType.ViaExtension && vp.ViaToken.Equals(extension))
                {
                    return vp;
                }
            }
            return null;
        }

        /// <summary>
        /// Get A specific ViaParam. Example(ViaParamsType = ViaParamsType.Branch).
        /// SIPParser write every unknown ViaParam as a Extension viaParam.
        /// Use this method if you want to access an unknown via param.
        /// </summary>
        /// <param name="type">Type of this param</param>
        /// <returns></returns>
        public ViaParams GetParam(ViaParamsType type)
        {
            // Returns the first entry of the given type, or null if none exists.
            foreach (ViaParams vp in ViaParams)
            {
                if (vp.ViaType == type)
                {
                    return vp;
                }
            }
            return null;
        }

        #region Internal Methods

        internal void NewSendProtocol(TransportType transportType)
        {
            var transport = Transport.CreateTransport(transportType);
            // Keeps name and version and replaces only the transport; an unmappable transport type
            // throws before anything changes.
            SendProtocol = new SendProtocol(SendProtocol.ProtocolName, SendProtocol.ProtocolVersion, transport);
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ViaParam v2 = obj as ViaParam;
            if (v2 == null)
            {
                return false;
            }

            if (!SendProtocol.Equals(v2.SendProtocol))
            {
                return false;
            }

            if (!SentBy.Equals(v2.SentBy))
            {
                return false;
            }

            // Parameter check is one-way containment, so the other header may carry extra
            // parameters and still compare equal.
            foreach (ViaParams vp in ViaParams)
            {
                if (!v2.ViaParams.Contains(vp))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
