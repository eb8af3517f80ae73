/*
 * Builds a digest scheme suited to a received authentication challenge.
 */
namespace Ozeki.VoIP
{
    public interface ICredentialFactory
    {
        IDigestScheme CreateDigestScheme(Challenge challenge);
    }
}
