using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Helper class to calculate default values and to read them from the tokens in the RPI header. 
	/// </summary>
	public static class RemotePartyIDHelper
	{
		/// <summary>
		/// Searches the token by the name and returns its value or null if the token was not added.
		/// </summary>
		/// <param name="genericParams">the actual list of generci params in the RPI header.</param>
		/// <param name="name">the name of the required token.</param>
		/// <returns>the value of the token if the token was found.</returns>
		public static string GetToken(IEnumerable<IGenericParam> genericParams, string name)
		{
			// Names are compared after lower-casing both sides, so "Party" and "party" match. The
			// first matching token wins when a name repeats.
			var tokenName = name.ToLower();
			foreach (var token in genericParams)
			{
				if (token.Name.ToLower() == tokenName)
					return token.Value;
			}
			// A null result means the token is absent. A token that is present with an empty value
			// returns that empty string.
			return null;
		}

		/// <summary>
		/// Returns true if the tokens represent a calling party.
		/// </summary>
		/// <param name="gParams">tokens in the RPI header.</param>
		/// <returns>true if no party token exits or party token value contains 'calling' keyword.</returns>
		public static bool IsCalling(IEnumerable<IGenericParam> gParams)
		{
			// A missing or empty party token counts as calling, so a header without one is treated
			// as the caller's identity.
			string party = GetToken(gParams, "party");
			if (string.IsNullOrEmpty(party))
				return true;
			// The comparison ignores case but needs an exact match, so a value such as "calling-x"
			// gives false here.
			if (party.ToLower() == "calling")
				return true;
			return false;
		}

		/// <summary>
		/// Returns true if the tokens represent a called party.
		/// </summary>
		/// <param name="gParams">tokens in the RPI header.</param>
		/// <returns>true if the party token value contains 'called' keyword.</returns>
		public static bool IsCalled(IEnumerable<IGenericParam> gParams)
		{
			// Unlike IsCalling, a missing or empty party token gives false here.
			string party = GetToken(gParams, "party");
			if (string.IsNullOrEmpty(party))
				return false;
			if (party.ToLower() == "called")
				return true;
			return false;
		}

		#region Screen

		/// <summary>
		/// Parses the value of the 'screen' token.
		/// </summary>
		/// <param name="tokens">tokens in the RPI header.</param>
		/// <param name="valueSet">true if token exists.</param>
		/// <returns>true if the token value contains 'yes' keyword.</returns>
		public static bool GetScreenValue(IEnumerable<IGenericParam> tokens, out bool valueSet)
		{
			// valueSet reports only whether the token is present. An empty value still counts as
			// set.
			valueSet = false;
			string value = GetToken(tokens, "screen");
			if (value == null)
				return false;
			valueSet = true;
			// Any value other than "yes" in any case, "no" included, gives false while valueSet
			// stays true.
			if (value.ToLower() == "yes")
				return true;
			return false;
		}

		/// <summary>
		/// Converts a boolean value of a property to the actual token value. If the value 
		/// is false, it returns null. <paramref name="insertDefault"/> has precedence over
		/// the given value.
		/// </summary>
		/// <param name="value">actual screen value: true or false.</param>
		/// <param name="insertDefault">if true, default token value will be returned ('yes').</param>
		/// <returns>the actual Remote-Party-ID header SIP message component value.</returns>
		public static string GetScreenValue(bool value, bool insertDefault)
		{
			if (value)
				return "yes";
			// When value is false and insertDefault is true, "yes" is still returned, so a false
			// screen can never be written while insertDefault is set.
			if (insertDefault)
				return "yes";
			return null;
		}

		#endregion

		#region Party

		/// <summary>
		/// Returns the party information based on the party token.
		/// </summary>
		/// <param name="tokens">tokens in the RPI header.</param>
		/// <param name="valueSet">true if token exists.</param>
		public static RPIParty GetParty(IEnumerable<IGenericParam> tokens, out bool valueSet)
		{
			valueSet = false;
			string value = GetToken(tokens, "party");
			// An empty party value is treated the same as a missing one: it gives Calling with
			// valueSet left false.
			if (string.IsNullOrEmpty(value))
				return RPIParty.Calling;
			valueSet = true;
			if (value.ToLower() == "called")
				return RPIParty.Called;
			if (value.ToLower() == "calling")
				return RPIParty.Calling;
			// An unknown party value gives Other. RPIPartyEx.AsString writes nothing for Other, so
			// the value is lost when the header is rebuilt.
			return RPIParty.Other;
		}

		#endregion

		#region Id-type

		/// <summary>
		/// Returns the token value for 'id-type'. If token does not exist 'subscriber' will be returned.
		/// This method not returns null.
		/// </summary>
		/// <param name="tokens">tokens in the RPI header.</param>
		/// <param name="valueSet">true if token exists.</param>
		/// <returns>If token does not exist 'subscriber' will be returned. Or the value if exists.</returns>
		public static string GetIdTypeValue(List<IGenericParam> Tokens, out bool valueSet)
		{
			valueSet = false;
			string value = GetToken(Tokens, "id-type");
			// The "subscriber" default is returned with valueSet false. The string overload below
			// relies on that pair to leave the token out again when writing.
			if (value == null)
				return "subscriber";
			valueSet = true;
			return value;
		}

		/// <summary>
		/// Returns value of a token from the Actual Remote-Party-ID instance.
		/// </summary>
		/// <param name="value">value of the property.</param>
		/// <param name="valueSet">true if token is initialized with a value.</param>
		/// <returns>actual Remote-Party-ID token value, if the value is not null.</returns>
		public static string GetIdTypeValue(string value, bool valueSet)
		{
			// Only an implied default is dropped. An explicit "subscriber" token, with valueSet
			// true, is written back.
			if (value == "subscriber" && valueSet == false)
				return null;
			return value;
		}

		#endregion
	}
}
