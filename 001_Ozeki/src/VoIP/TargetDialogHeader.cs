/*
 * Models and parses the Target-Dialog header. For target-dialog in any letter case,
 * RFC4538ParserExtension reads a Call-ID, optionally followed by @host, and then
 * semicolon-separated generic parameters. It turns local-tag and remote-tag into their typed
 * subclasses and keeps any other parameter as a plain GenericParam. TargetDialogHeader stores the
 * Call-ID and the parameters, renders them back as a Target-Dialog line, and converts them into a
 * DialogID through GetFromSIPMessage, which ReferUAS uses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
	public class TargetDialogHeader : AbstractExtensionHeader
	{
		public const string HeaderName = "Target-Dialog";

		public string CallID { get; private set; }

		public IEnumerable<GenericParam> TdParams { get; private set; }

		public TargetDialogHeader(string callID, IEnumerable<GenericParam> replacesParam)
			: base(HeaderName)
		{
			CallID = callID;
			TdParams = replacesParam;
		}

		public TargetDialogHeader(string callID, string fromTag, string toTag)
			: base(HeaderName)
		{
			CallID = callID;
			// The local-tag parameter takes toTag and the remote-tag parameter takes fromTag.
			TdParams = new GenericParam[] { new TdLocalTagParam(toTag), new TdRemoteTagParam(fromTag) };
		}

		public TdLocalTagParam GetLocalTag()
		{
			// The cast yields null when the named parameter is missing or was stored as a plain
			// GenericParam rather than the typed subclass.
			return Util.GetNamedParam(TdParams, "local-tag") as TdLocalTagParam;
		}

		public TdRemoteTagParam GetRemoteTag()
		{
			return Util.GetNamedParam(TdParams, "remote-tag") as TdRemoteTagParam;
		}

		public override string SIPStringPart()
		{
			StringBuilder b = new StringBuilder();

			b.Append(HeaderName);
			b.Append(": ");
			b.Append(CallID);

			// Parameters are written in stored order, each one prefixed by a semicolon.
			foreach (var tdParam in TdParams)
				b.Append(';').Append(tdParam.SIPStringPart());

			return b.ToString();
		}

		public override Header Clone()
		{
			return new TargetDialogHeader(CallID, TdParams.SIPCloneEnum());
		}

		internal static DialogID GetFromSIPMessage(Request req)
		{
			// Only the first Target-Dialog header is used; a missing header, or one lacking either
			// tag, yields null.
			var extHdrs = req.GetAbstractExtensionHeaders(HeaderName);
			if (extHdrs.Count == 0)
				return null;
			var hdr = extHdrs[0] as TargetDialogHeader;
			if (hdr == null)
				return null;
			var localTag = hdr.GetLocalTag();
			if (localTag == null)
				return null;
			var remoteTag = hdr.GetRemoteTag();
			if (remoteTag == null)
				return null;

			// The remote-tag value is passed as the second argument and the local-tag value as the
			// third.
			return new DialogID(hdr.CallID, remoteTag.Value, localTag.Value);
		}
	}

	public class TdLocalTagParam : GenericParam, ISIPCloneable<TdLocalTagParam>
	{
		public const string ParamName = "local-tag";

		public TdLocalTagParam(string toTagValue)
			: base(ParamName, toTagValue)
		{
		}

		public TdLocalTagParam SIPClone()
		{
			return new TdLocalTagParam(Value);
		}
	}

	public class TdRemoteTagParam : GenericParam, ISIPCloneable<TdRemoteTagParam>
	{
		public const string ParamName = "remote-tag";

		public TdRemoteTagParam(string toTagValue)
			: base(ParamName, toTagValue)
		{
		}

		public TdRemoteTagParam SIPClone()
		{
			return new TdRemoteTagParam(Value);
		}
	}

	public class RFC4538ParserExtension: SIPParserExtension
	{
		public RFC4538ParserExtension(SIP3261Parser parser)
			: base(parser)
		{
		}

		public override int RFCNumber
		{
			get { return 4538; }
		}

		public override IEnumerable<int> GetRFCDependencies
		{
			get { return new int[] { 3261 } ; }
		}

		public override AbstractExtensionHeader ParseExtensionHeader(string headerName)
		{
			// Header names are compared case-insensitively, and any other name returns null.
			if (headerName.ToLower() == "target-dialog")
				return ParseTargetDialog();

			return null;
		}

		public TargetDialogHeader ParseTargetDialog()
		{
			SIPParser.SkipSpaces();
			string callID = PCallIDValue();
			if (callID == null)
				return null;

			var tdParams = new List<GenericParam>();
			// Each semicolon must be followed by a valid generic parameter; a single bad parameter
			// rejects the whole header with null.
			while (SIPParser.PSemi())
			{
				GenericParam gparam = SIPParser.PGenericParam();

				if (gparam == null)
					return null;

				// Parameter names are compared case-sensitively, so Local-Tag stays a plain
				// GenericParam and GetLocalTag will not find it.
				if (gparam.Name.Equals(TdLocalTagParam.ParamName))
					tdParams.Add(new TdLocalTagParam(gparam.Value));
				else if (gparam.Name.Equals(TdRemoteTagParam.ParamName))
					tdParams.Add(new TdRemoteTagParam(gparam.Value));
				else
					tdParams.Add(gparam);
			}

			return new TargetDialogHeader(callID, tdParams);
		}

		public string PCallIDValue()
		{
			string callID = SIPParser.PWord();
			if (callID == null)
				return null;
			// Without an @, the word alone is the Call-ID; with one, the host word is appended, so
			// abc, @ and host give abc@host.
			if (!SIPParser.PChar('@'))
				return callID;

			string hostname = SIPParser.PWord();

			return  string.Format("{0}@{1}", callID, hostname);
		}
	}
}
