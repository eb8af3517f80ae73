/*
 * An ICodec that also exposes a read-only Conf string.
 */
namespace Ozeki.Media
{
  internal interface ICodecWithConf : ICodec
  {
    string Conf { get; }
  }
}
