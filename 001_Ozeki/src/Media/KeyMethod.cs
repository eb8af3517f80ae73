/*
 * Key methods Clear, Base64, Uri and Prompt, valued 0 to 3.
 */
namespace Ozeki.Media
{
  public enum KeyMethod
  {
    Clear,
    Base64,
    Uri,
    Prompt,
  }
}
