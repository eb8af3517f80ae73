/*
 * Renders SDP data as a string for printing.
 */
namespace Ozeki.Media
{
  public interface ISDPPacketDataPrinter
  {
    string PrintSDPData();
  }
}
