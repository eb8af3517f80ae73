/*
 * Media direction modes, with Unknown as 0 ahead of SendReceive through Inactive.
 */
namespace Ozeki.Media
{
  public enum CommunicationMode
  {
    Unknown,
    SendReceive,
    SendOnly,
    ReceiveOnly,
    Inactive,
  }
}
