namespace Ozeki.Common
{
	/// <summary>
	/// Contains the RSA key pair.
	/// </summary>
	public class RSAKeys
	{
		/// <summary>
		/// Private key for the generated RSA keys.
		/// </summary>
		internal string PrivateKey { get; set; }

		/// <summary>
		/// Public key for the generated RSA keys.
		/// </summary>
		internal string PublicKey { get; set; }

		/// <summary>
		/// The parameter order is private then public; callers in this code pass them in that
		/// order.
		/// </summary>
		internal RSAKeys(string privateKey = "", string publicKey = "")
		{
			this.PrivateKey = privateKey;
			this.PublicKey = publicKey;
		}
	}
}
