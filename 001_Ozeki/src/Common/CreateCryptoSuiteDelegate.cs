/*
 * A factory that takes no arguments and returns an SRTPCryptoSuite.
 */
namespace Ozeki.Common
{
    public delegate SRTPCryptoSuite CreateCryptoSuiteDelegate();
}
