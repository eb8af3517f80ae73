// Stand-in for the Android API: Java.Security.KeyPair.
namespace Java.Security
{
    public sealed class KeyPair : Java.Lang.Object
    {
        internal KeyPair(IPublicKey publicKey, IPrivateKey privateKey)
        {
            Public = publicKey;
            Private = privateKey;
        }

        public IPrivateKey Private { get; }

        public IPublicKey Public { get; }
    }
}
