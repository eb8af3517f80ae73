/*
 * Lists Remote-Party-ID party roles and maps them to "party" token text; Calling is written only
 * when a default is requested, and Other never is.
 */
namespace Ozeki.VoIP
{
	public enum RPIParty
	{
		Calling, Called, Other
	}

	public static class RPIPartyEx
	{
		public static string AsString( this RPIParty party, bool insertDefault )
		{
			if (party == RPIParty.Called)
				return "called";
			if (party == RPIParty.Calling && insertDefault)
				return "calling";
			return null;
		}
	}
}
