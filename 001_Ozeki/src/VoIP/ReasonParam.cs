using Ozeki.Common;

namespace Ozeki.VoIP
{
	/// <summary>
	/// A token in reason value that contains a protocol cause.
	/// </summary>
	public class ProtocolCause : GenericParam
	{
        public int CauseCode { get; private set; }

		/// <summary>
		/// The cause is stored both as the number and as its decimal text, for example 200 becomes
		/// "200".
		/// </summary>
		public ProtocolCause( int cause ) : base( "cause", cause.ToString() )
		{
            this.CauseCode = cause;
		}
	}

	/// <summary>
	/// A token in reason value that contains a reason text.
	/// </summary>
	public class ReasonText : GenericParam
	{
		public ReasonText( string text )
            : base( "text", text )
		{
        }

		public override string SIPStringPart()
		{
			// The text is wrapped in quotes without escaping, so any quote inside Value is written
			// out as is.
			return string.Format( "text=\"{0}\"", Value );
		}
	}
}
