using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Data object class to transmit Remote-Party-ID information.
	/// </summary>
	public class RemotePartyIDInfo : EventArgs
	{
		#region Properties

		/// <summary>
		/// Gets the encapsulated sip address that contains phone number, IP address and port number.
		/// </summary>
		public SIPAddress Identity { get; private set; }

		/// <summary>
		/// Determines whether the party is calling or called party. Calling by default.
		/// </summary>
		public RPIParty Party { get; set; }

		/// <summary>
		/// True, if party token is initialized with a default value.
		/// </summary>
		public bool PartyDefaultValueSet { get; set; }

		/// <summary>
		/// True, if screen indicator value is yes. Means the SIP address has been previously
		/// verified by the provider. False, if screen indicator value was no. Default value is no.
		/// </summary>
		public bool Screen { get; set; }

		/// <summary>
		/// True, if screen is initialized with a default value.
		/// </summary>
		public bool ScreenDefaultValueSet { get; set; }

		/// <summary>
		/// Determines whether the user is the subscriber of the proxy-server or not. 
		/// Subscriber by default.
		/// </summary>
		public string IdType { get; set; }

		/// <summary>
		/// True, if id-type is initialized with a default value.
		/// </summary>
		public bool IdTypeDefaultValueSet { get; set; }

		/// <summary>
		/// If privacy has a not null value, additional privacy screening will be applied by the proxy-server.
		/// </summary>
		public string Privacy { get; set; }

		/// <summary>
		/// All tokens received from the SIP message.
		/// </summary>
		public List<IGenericParam> Tokens { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an instance object of RemotePartyIDInfo from the identity info.
		/// </summary>
		public RemotePartyIDInfo( SIPAddress identity ) : this( identity, null ) { }

		/// <summary>
		/// Construct a new object of RemotePartyIDInfo class from an identity object and a list of tokens.
		/// </summary>
		/// <param name="identity">the called or calling party identifier.</param>
		/// <param name="tokens">list of tokens in the RPI header. Additional parameters around 
		/// information about the screening and privacy indication.</param>
		public RemotePartyIDInfo( SIPAddress identity, List<SIPParam> tokens )
		{
			this.Identity = identity;
			// A null token list is replaced with an empty one, so Tokens is never null.
			if (tokens == null) tokens = new List<SIPParam>();
			this.Tokens = new List<IGenericParam>();
			this.Tokens.AddRange( tokens.Cast<IGenericParam>() );

			// The same out variable is reused for each token, so each flag must be copied before
			// the next helper call overwrites it.
			bool valueSet;
			this.Party = RemotePartyIDHelper.GetParty( Tokens, out valueSet );
			this.PartyDefaultValueSet = valueSet;

			this.Screen = RemotePartyIDHelper.GetScreenValue( Tokens, out valueSet );
			this.ScreenDefaultValueSet = valueSet;

			this.IdType = RemotePartyIDHelper.GetIdTypeValue( Tokens, out valueSet );
			this.IdTypeDefaultValueSet = valueSet;

			// Privacy is null when the token is absent, so ToSIPHeader then leaves it out.
			this.Privacy = this.GetToken( "privacy" );
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Returns the value of a token else null if token does not exist.
		/// </summary>
		public string GetToken( string name )
		{
			return RemotePartyIDHelper.GetToken( Tokens, name );
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Creates an object of RemotePartyIDInfo class from the SIP message header.
		/// </summary>
		/// <param name="header">the SIP Remote-Party-ID header.</param>
		/// <returns>RemotePartyIDInfo object.</returns>
		public static RemotePartyIDInfo FromSIPHeader( RemotePartyIDHeader header )
		{
			var paramList = new List<SIPParam>();
			foreach (var token in header.Tokens )
			{
				paramList.Add( new SIPParam( token.Name, token.Value ) );
			}
			// header.Value can be null when the parser found no name-addr, and then no info is made.
			if (header.Value == null)
				return null;
			return new RemotePartyIDInfo( header.Value.ToSIPAddress(), paramList );
		}

		/// <summary>
		/// Creates an object of RemotePartyIDHeader class from the RemotePartyIDInfo object.
		/// </summary>
		/// <returns>Remote-Party-ID header instance.</returns>
		public RemotePartyIDHeader ToSIPHeader()
		{
			var paramList = new List<GenericParam>();

			// These names are written from the typed properties above. The name check below is
			// case-sensitive, so a token named "Party" would be written twice.
			var existingTokens = new List<string>()
			{
				"party", "screen", "id-type", "privacy"
			};

			// party
			var party = this.Party.AsString( this.PartyDefaultValueSet );
			if (party != null)
				paramList.Add( new GenericParam( "party", party ) );
			
			// screen
			var screen = RemotePartyIDHelper.GetScreenValue( this.Screen, this.ScreenDefaultValueSet );
			if (screen != null)
				paramList.Add( new GenericParam( "screen", screen ) );

			// id-type
			var idType = RemotePartyIDHelper.GetIdTypeValue( this.IdType, this.IdTypeDefaultValueSet );
			if (!string.IsNullOrEmpty( idType ))
				paramList.Add( new GenericParam( "id-type", idType ) );

			// privacy
			if (!string.IsNullOrEmpty( Privacy ))
				paramList.Add( new GenericParam( "privacy", Privacy ) );

			// other tokens
			foreach (var token in this.Tokens )
			{
				// Unknown tokens are kept in their received order, after the standard ones.
				if (!existingTokens.Contains( token.Name ))
				{
					paramList.Add( new GenericParam( token.Name, token.Value ) );
				}
			}

			var nameAddress = this.Identity.ToNameAddress();
			// The display name is escaped on the NameAddress just built from Identity, before the
			// header is made.
			nameAddress.EscapeDisplayName();
			return new RemotePartyIDHeader( nameAddress, paramList );
		}

		#endregion

		#region Object methods

		/// <summary>
		/// Checks if the object is an instance of the RemotePartyIDInfo class.
		/// </summary>
		/// <param name="obj">tested object.</param>
		/// <returns>true if the object is an instance of the RemotePartyIDInfo class.</returns>
		public override bool Equals( object obj )
		{
			// Tokens and the three flag properties are not compared, so two infos that differ only
			// there are equal.
			var other = obj as RemotePartyIDInfo;
			if (other == null)
				return false;
			if (!this.Identity.Equals( other.Identity ))
				return false;
			if (this.IdType != other.IdType)
				return false;
			if (this.Party != other.Party)
				return false;
			if (this.Screen != other.Screen)
				return false;
			if (this.Privacy != other.Privacy)
				return false;	
			return true;
		}

		#endregion
	}
}
