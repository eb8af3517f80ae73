/*
 * Top-level contract an application drives. It creates phone lines from a SIPAccount, a
 * PhoneLineConfiguration or a direct-IP config, registers and unregisters them, builds call
 * objects on a line from a dial string or DialParameters, and raises IncomingCall for inbound
 * calls. It also holds settings that apply across lines: codec enabling by payload number or
 * CodecPayloadType, video encoder quality, SIP and SDP manipulators, server name validation, NAT
 * discovery with an optional STUN server, and a min–max media port range.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface ISoftPhone
    {
        event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;
        void Close();
        IPhoneCall CreateCallObject(IPhoneLine line, string dial);
        IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParams);
        IPhoneCall CreateDirectIPCallObject(IPhoneLine iline, DirectIPDialParameters dialParams, string remoteAddress);
        IPhoneLine CreatePhoneLine(SIPAccount sipAccount);
        IPhoneLine CreatePhoneLine(PhoneLineConfiguration config);
        IPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config);
        void RegisterPhoneLine(IPhoneLine phoneLine);
        void UnregisterPhoneLine(IPhoneLine phoneLine);
        void EnableServerNameValidation(bool validate = true);
        void BeginNatDiscovery(string localAddress, NatDiscoveryCallback callback);
        void BeginNatDiscovery(string localAddress, string stunServerAddress, NatDiscoveryCallback callback);
        VideoQuality VideoEncoderQuality { get; set; }
        IEnumerable<CodecInfo> Codecs { get; }
        void EnableCodec(int payloadType);
        void EnableCodec(CodecPayloadType payloadType);
        void DisableCodec(int payloadType);
        void DisableCodec(CodecPayloadType payloadType);
        void SetSIPMessageManipulator(ISIPMessageManipulator manipulator);
        void SetSDPMessageManipulator(ISDPMessageManipulator manipulator);
        void SetPortRange(int min, int max);
    }
}
