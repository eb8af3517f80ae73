/*
 * Media orientation values, with Unknown as 0 and therefore the default.
 */
namespace Ozeki.Media
{
  public enum MediaOrientation
  {
    Unknown,
    Portrait,
    Landscape,
    Seascape,
  }
}
