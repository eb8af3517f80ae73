/*
 * Core SIP stack contracts. Each protocol layer links to an upper and a lower neighbour and moves
 * messages through HandleMessage and TransmitMessage. Small interfaces cover cloning, turning raw
 * packets into messages, serializing message parts, validation and parsing.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public interface ISIPProtocolLayer
    {
        ISIPProtocolLayer ItsUpperLayer { get; set; }
        ISIPProtocolLayer ItsLowerLayer { get; set; }

        void HandleMessage(SIPMessage msg);
        void TransmitMessage(SIPMessage msg);
    }

    public interface ISIPCloneable<T>
    {
        T SIPClone();
    }

    public interface ISIPDepacketizer
    {
        /// <summary>
        /// One packet string may yield several SIPMessage objects, as the return type is a
        /// sequence.
        /// </summary>
        IEnumerable<SIPMessage> ReceivePacket(string packet);
    }

    public interface ISIPMessagePart
    {
        string SIPStringPart();
    }

    public interface ISIPMessageValidator
    {
        bool IsValid(SIPMessage msg);
    }

    public interface ISIPParser
    {
        SIPMessage Parse(string message);
        IEnumerable<SIPMessage> ParseMany(string messages);
        SIPParserExtension RegisterParserExtension(AbstractExtensionFactory factory);
    }

    internal interface IValidation
    {
        bool IsValid { get; }
    }
}
