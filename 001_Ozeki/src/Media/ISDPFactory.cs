/*
 * Converts between SDP messages and media descriptions in both directions, works out a
 * communication mode, and generates session IDs as strings and session versions as ulong.
 */
namespace Ozeki.Media
{
  public interface ISDPFactory
  {
    SDPMessage CreateSDPMessage(MediaDescription description);

    CommunicationMode GetCommunicationMode(MediaDescription sdp);

    void ProcessSDPMessage(SDPMessage message);

    MediaDescription CreateMediaDescription(SDPMessage message);

    string GenerateSessionID();

    ulong GenerateSessionVersion();
  }
}
