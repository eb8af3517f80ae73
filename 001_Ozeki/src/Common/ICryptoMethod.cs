/*
 * File-to-file encryption and decryption, each reporting success as a bool, plus the RSAKeys in
 * use.
 */
namespace Ozeki.Common
{
  public interface ICryptoMethod
  {
    bool Encryption(string inputFile, string outputFile);

    bool Decryption(string inputFile, string outputFile);

    RSAKeys Keys { get; }
  }
}
