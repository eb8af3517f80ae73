// Stand-in for the Android API: Java.Security.KeyPairGenerator, RSA only, handing on to .NET.
using System;
using System.Security.Cryptography;

namespace Java.Security
{
    public class KeyPairGenerator : Java.Lang.Object
    {
        int _keySize = 2048;

        KeyPairGenerator()
        {
        }

        public static KeyPairGenerator GetInstance(string algorithm)
        {
            // Java throws NoSuchAlgorithmException instead.
            if (algorithm != "RSA")
                throw new NotSupportedException("KeyPairGenerator " + algorithm);
            return new KeyPairGenerator();
        }

        public void Initialize(int keysize)
        {
            // The size is not checked here, so a bad one fails only when generating, unlike Java.
            _keySize = keysize;
        }

        public KeyPair GenerateKeyPair()
        {
            using (var rsa = RSA.Create(_keySize))
            {
                return new KeyPair(new EncodedKey(rsa.ExportSubjectPublicKeyInfo()), new EncodedKey(rsa.ExportPkcs8PrivateKey()));
            }
        }

        sealed class EncodedKey : Java.Lang.Object, IPrivateKey, IPublicKey
        {
            readonly byte[] _encoded;

            public EncodedKey(byte[] encoded)
            {
                _encoded = encoded;
            }

            public byte[] GetEncoded()
            {
                return (byte[])_encoded.Clone();
            }
        }
    }
}
