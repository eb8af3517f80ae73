/*
 * Describes one SRTP crypto suite: its cipher, authentication, key, salt and tag lengths, and
 * lifetimes, plus whether both of its algorithms are supported.
 */
namespace Ozeki.Common
{

	public class SRTPCryptoSuite
	{
		public string Type { get; set; }
		public SRTPEncryptAlogirthm EncryptionAlgorithm { get; set; }
		public SRTPAuthentication HashAlgoritm { get; set; }
		public int EncKeyLength { get; set; } = 0;
		public int SaltKeyLength { get; set; } = 0;
		public int SrtpAuthTagLength { get; set; }
		public int SrtcpAuthTagLength { get; set; } = 0;
		public int SrtpAuthKeyLength { get; set; } = 0;
		public int SrtcpAuthKeyLength { get; set; } = 0;
		public long SrtpLifetime { get; set; } = 0;
		public long SrtcpLifetime { get; set; }

		public bool IsSupported
		{
			get
			{
				// Only Aes_CM encryption combined with HMAC_SHA1 authentication counts as
				// supported, so the factory's Unknown suite fails this check.
				if (this.EncryptionAlgorithm != SRTPEncryptAlogirthm.Aes_CM)
					return false;

				if (this.HashAlgoritm != SRTPAuthentication.HMAC_SHA1_Authentication)
					return false;

				return true;
			}
		}

		public SRTPCryptoSuite()
		{
		}
	}
}
