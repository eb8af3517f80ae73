/*
 * Parses raw SDP text into an SDPMessage.
 */
namespace Ozeki.Media
{
  public interface ISDPParser
  {
    SDPMessage Parse(string message);
  }
}
