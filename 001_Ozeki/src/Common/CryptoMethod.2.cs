namespace Ozeki.Common
{
	using System;
	using System.IO;
	using System.Security.Cryptography;

	/// <summary>
	/// Hybrid file encryption: a fresh 16-byte AES key encrypts the file and is itself stored
	/// RSA-encrypted in this instance only.
	/// </summary>
	class CryptoMethod : ICryptoMethod
	{
		private int _keySize;
		/// <summary>
		/// Holds only the key from the most recent Encryption call, so Decryption works only on the
		/// file produced last by this same instance.
		/// </summary>
		private byte[] _encryptedSymmetricKey;
		public RSAKeys Keys { get; private set; }

		internal CryptoMethod(int keySize, string publicKey, string privateKey)
		{
			this._keySize = keySize;

			this.Keys = new RSAKeys(privateKey, publicKey);
		}

		#region Use cryptographic

		/// <summary>
		/// An effective method thats combines RSA and AES encryption.
		/// </summary>
		public bool Encryption(string inputFile, string outputFile)
		{
			if (string.IsNullOrEmpty(inputFile) || string.IsNullOrEmpty(outputFile))
			{
				return false;
			}

			// A new key is drawn on every call; the previous encrypted key is overwritten only
			// after the file step succeeds.
			byte[] randomSymmetricKey = GenerateRandomByteArray();
			if (randomSymmetricKey == null)
			{
				return false;
			}

			if (!AESEncryptFile(inputFile, outputFile, randomSymmetricKey))
			{
				return false;
			}

			// If RSA fails after the file was written, false is returned, and the output file may
			// already exist.
			this._encryptedSymmetricKey = RSAEncryption(randomSymmetricKey, this._keySize, this.Keys.PublicKey);
			if (this._encryptedSymmetricKey == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// An effective method thats combines RSA and AES decryption.
		/// </summary>
		public bool Decryption(string inputFile, string outputFile)
		{
			if (string.IsNullOrEmpty(inputFile) || string.IsNullOrEmpty(outputFile))
			{
				return false;
			}

			// Fails until Encryption has succeeded at least once on this instance.
			if (this._encryptedSymmetricKey == null)
			{
				return false;
			}

			byte[] decryptedSymmetricKey = RSADecryption(this._encryptedSymmetricKey, this._keySize, this.Keys.PrivateKey);
			if (decryptedSymmetricKey == null)
			{
				return false;
			}

			if (!AESDecryptFile(inputFile, outputFile, decryptedSymmetricKey))
			{
				return false;
			}

			return true;
		}

		private byte[] RSAEncryption(byte[] data, int keySize, string publicKey)
		{
			byte[] encryptedData = new byte[0];

			// The key size given here is replaced by the imported XML key.
			using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(keySize))
			{
				try
				{
					provider.FromXmlString(publicKey);
					// true selects OAEP padding; the same setting must be used in RSADecryption.
					encryptedData = provider.Encrypt(data, true);
				}
				catch (Exception)
				{
					// Any failure, such as malformed XML or the wrong key, is reported as null.
					return null;
				}
			}

			return encryptedData;
		}

		private byte[] RSADecryption(byte[] encryptedData, int keySize, string privateKey)
		{
			byte[] decryptedData = new byte[0];

			using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(keySize))
			{
				try
				{
					provider.FromXmlString(privateKey);
					decryptedData = provider.Decrypt(encryptedData, true);
				}
				catch (Exception)
				{
					return null;
				}
			}

			return decryptedData;
		}

		/// <param name="inputFile">Path of the file that contains the plain data</param>
		/// <param name="outputFile">Path of the file took the processed data</param>
		/// <param name="key">Symmetric encryption key</param>
		private bool AESEncryptFile(string inputFile, string outputFile, byte[] key)
		{
			RawProgress progressInfo = new RawProgress(); // No needed for this operation

			return OzAES.AESEncryptFile(inputFile, outputFile, key, ref progressInfo);
		}

		/// <param name="inputFile">Path of the file that contains the plain data</param>
		/// <param name="outputFile">Path of the file took the processed data</param>
		/// <param name="key">Symmetric encryption key</param>
		private bool AESDecryptFile(string inputFile, string outputFile, byte[] key)
		{
			RawProgress progressInfo = new RawProgress(); // No needed for this operation

			return OzAES.AESDecryptFile(inputFile, outputFile, key, ref progressInfo);
		}

		private byte[] GenerateRandomByteArray()
		{
			RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();

			// 16 bytes give a 128-bit AES key.
			byte[] bytes = new byte[16];
			provider.GetBytes(bytes);

			return bytes;
		}

		#endregion
	}
}
