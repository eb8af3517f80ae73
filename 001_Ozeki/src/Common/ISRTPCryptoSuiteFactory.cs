/*
 * Creates SRTP crypto suites by name and keeps a settable list of preferred names. AddCryptoSuite
 * registers a name with a factory delegate and reports success as a bool.
 */
using System.Collections.Generic;

namespace Ozeki.Common
{
  public interface ISRTPCryptoSuiteFactory
  {
    IEnumerable<string> PreferredCryptoSuites { get; set; }

    SRTPCryptoSuite CreateCryptoSuite(string cryptoSuite);

    bool AddCryptoSuite(string cryptoSuite, CreateCryptoSuiteDelegate factory);
  }
}
