/*
 * SRTP cipher choices: null encryption, AES counter mode, or an Unsupported marker.
 */
namespace Ozeki.Common
{
  public enum SRTPEncryptAlogirthm
  {
    NullEncryption,
    Aes_CM,
    Unsupported,
  }
}
