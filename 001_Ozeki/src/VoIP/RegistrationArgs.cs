using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Contains information used when registering a phone line to a VoIP service provider or VoIP PBX.
	/// </summary>
	public class RegisterContext : EventArgs
    {
		/// <summary>
		/// Gets the constructed and preparsed own REGISTER request. Can be used to inspect the original client SIP
		/// request or resending the original request if needed due to undesirable behaviours on the user end.
		/// </summary>
		public Request RegisterRequest { get; internal set; }

		/// <summary>
		/// Gets or sets the registration state or the constructed REGISTER Response based on the remote SIP server's
		/// response to the request. 
		/// </summary>
		public Response Response { get; internal set; }

		/// <summary>
		/// Gets if the phoneline is unregistering. This property is true if this registration request was an unregister request.
		/// </summary>
		public bool IsUnregisterRequest { get; internal set; }

		/// <summary>
		/// Gets the current expiration time. This propetry is zero if expires does not apply
		/// </summary>
		public int Expires { get; internal set; }

		/// <summary>
		/// If there a minimum value for expiration controlled by the proxy server, this property contains the minimum expire time in seconds.
		/// </summary>
		public int MinExpires { get; internal set; }

		/// <summary>
		/// Gets or sets the result of the registration request. 
		/// </summary>
		public RegError Error { get; set; }

		/// <summary>
		/// Gets or sets the description of the exception which lead to a fatal error.
		/// </summary>
		public string ErrorReason { get; set; }

		/// <summary>
		/// Gets the registration information of the phone line.
		/// </summary>
		public RegInfo PublicInfo { get; internal set; }
	}


	/// <summary>
	/// Represents the latest registration result.
	/// </summary>
	public class RegisterResult : EventArgs
    {
		/// <summary>
		/// Gets or sets the registration state.
		/// </summary>
		public RegisterStatus Status { get; set; }

		/// <summary>
		/// Gets or sets a description for the reasons of registration failure.
		/// </summary>
		public string ReasonPhrase { get; set; }

		/// <summary>
		/// Gets or sets the current expiration time.
		/// </summary>
		public int Expires { get; set; }

		/// <summary>
		/// Gets or sets the minimum expiration time on registration implemented by the server.
		/// </summary>
		public int MinExpires { get; set; }

		/// <summary>
		/// With no arguments the result is OK with no reason phrase.
		/// </summary>
		public RegisterResult() : this(RegisterStatus.OK, null)
        {
        }

		public RegisterResult(RegisterStatus status) : this(status, null)
        {
        }

		public RegisterResult(RegisterStatus status, string reasonPhrase)
        {
            this.Status = status;
            this.ReasonPhrase = reasonPhrase;
        }
    }
}
