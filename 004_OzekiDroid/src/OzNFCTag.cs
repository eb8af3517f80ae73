/*
 * Models a scanned NFC tag for the management list and a read-only form, with one nullable section
 * object for each tag technology. Each section class carries form attributes that render its
 * values as labels in its own group box, and the form hides a section when it is empty. ToString
 * builds a plain-text report: the ID and technology list, then, for every section that is set, a
 * separator, a heading and the section's text, and finally a closing separator.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki.Droid
{
	[OzA_NiceTypeName("NFCTag", Plural = "NFCTag")]
	[DataContract(Name = "OzNFCTag", Namespace = "Ozeki.Android")]
	[OzA_ListHeader(AddButtonVisible = OzVisibility.OzNo)]
	[OzA_FormHeader(ButtonType = OzButtonSet.Cancel)]
	public class OzNFCTag : OzManagedItemWithName
	{
		/// <summary>
		/// Starts and ends with CRLF, so it also ends the previous section, whose own text has no
		/// trailing line break.
		/// </summary>
		private const string _separateline = "\r\n--------------------------------------------\r\n";

		/// <summary>
		/// A read-only mirror of the inherited ID, shown both as a list column and as a form label.
		/// </summary>
		[OzA_List("ID")]
		[OzA_Form("ID", Type = typeof(OzGPC_Label), GroupBox = "General", CSSStyle = "width: 250px;")]
		public string NFCID { get => ID; }

		/// <summary>
		/// Free text set by the caller and appended as-is in ToString, where a null value adds
		/// nothing.
		/// </summary>
		[OzA_List("TechList")]
		[OzA_Form("TechList", Type = typeof(OzGPC_Label), GroupBox = "General", HideIfEmpty = true)]
		public string TechList { get; set; }

		/// <summary>
		/// Each technology section is null when the tag lacks that technology; HideIfEmpty keeps
		/// its group off the form, and ToString skips it.
		/// </summary>
		[OzA_Form("Ndef", HideIfEmpty = true)]
		public OzNdef Ndef { get; set; }

		[OzA_Form("NfcA", HideIfEmpty = true)]
		public OzNfcA NfcA { get; set; }

		[OzA_Form("NfcB", HideIfEmpty = true)]
		public OzNfcB NfcB { get; set; }

		[OzA_Form("NfcF", HideIfEmpty = true)]
		public OzNfcF NfcF { get; set; }

		[OzA_Form("NfcV", HideIfEmpty = true)]
		public OzNfcV NfcV { get; set; }

		[OzA_Form("IsoDep", HideIfEmpty = true)]
		public OzIsoDep IsoDep { get; set; }

		[OzA_Form("MifareClassic", HideIfEmpty = true)]
		public OzMifareClassic MifareClassic { get; set; }

		[OzA_Form("MifareUltralight", HideIfEmpty = true)]
		public OzMifareUltralight MifareUltralight { get; set; }

		/// <summary>
		/// Sections always appear in the fixed order below. For example, with only NfcA set the
		/// result is "ID: x", CRLF, "TechList: y", a separator, an "NfcA" line, "SAK: …" CRLF
		/// "ATQA: …", and then the closing separator.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("ID: ").Append(ID).Append("\r\n");

			sb.Append("TechList: ").Append(TechList);

			if (Ndef != null)
			{
				sb.Append(_separateline).Append("Ndef\r\n");
				sb.Append(Ndef.ToString());
			}

			if (NfcA != null)
			{
				sb.Append(_separateline).Append("NfcA\r\n");
				sb.Append(NfcA.ToString());
			}

			if (NfcB != null)
			{
				sb.Append(_separateline).Append("NfcB\r\n");
				sb.Append(NfcB.ToString());
			}

			if (NfcF != null)
			{
				sb.Append(_separateline).Append("NfcF\r\n");
				sb.Append(NfcF.ToString());
			}

			if (NfcV != null)
			{
				sb.Append(_separateline).Append("NfcV\r\n");
				sb.Append(NfcV.ToString());
			}

			if (IsoDep != null)
			{
				sb.Append(_separateline).Append("IsoDep\r\n");
				sb.Append(IsoDep.ToString());
			}

			if (MifareClassic != null)
			{
				sb.Append(_separateline).Append("MifareClassic\r\n");
				sb.Append(MifareClassic.ToString());
			}

			if (MifareUltralight != null)
			{
				sb.Append(_separateline).Append("MifareUltralight\r\n");
				sb.Append(MifareUltralight.ToString());
			}

			// The closing separator is appended even when no section is set, leaving just the ID,
			// the TechList and one separator.
			sb.Append(_separateline);

			return sb.ToString();
		}
	}

	/// <summary>
	/// ISO-DEP details; unlike the other sections, its max transceive length is held as a string.
	/// </summary>
	public class OzIsoDep
	{
		[OzA_Form("HiLayer response", Type = typeof(OzGPC_Label), GroupBox = "IsoDep")]
		public string HiLayerResponse { get; set; }

		[OzA_Form("Historical bytes", Type = typeof(OzGPC_Label), GroupBox = "IsoDep")]
		public string HistoricalBytes { get; set; }

		[OzA_Form("Extended length APDU supported", Type = typeof(OzGPC_Label), GroupBox = "IsoDep")]
		public bool IsExtendedLengthApduSupported { get; set; }

		[OzA_Form("Max transceive length", Type = typeof(OzGPC_Label), GroupBox = "IsoDep", After = "bytes")]
		public string MaxTransceiveLength { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("HiLayer response: ").Append(HiLayerResponse).Append("\r\n");
			sb.Append("Historical bytes: ").Append(HistoricalBytes).Append("\r\n");
			// StringBuilder.Append(bool) writes True or False.
			sb.Append("Extended length APDU supported: ").Append(IsExtendedLengthApduSupported).Append("\r\n");
			// There is no trailing line break here; the separator in OzNFCTag.ToString supplies
			// it.
			sb.Append("Max transceive length: ").Append(MaxTransceiveLength).Append(" bytes");

			return sb.ToString();
		}
	}

	/// <summary>
	/// MIFARE Classic layout figures; the form shows Size and Max transceive length with a bytes
	/// suffix, matching the text that ToString produces.
	/// </summary>
	public class OzMifareClassic
	{
		[OzA_Form("Type", Type = typeof(OzGPC_Label), GroupBox = "MifareClassic")]
		public string Type { get; set; }

		[OzA_Form("Block count", Type = typeof(OzGPC_Label), GroupBox = "MifareClassic")]
		public int BlockCount { get; set; }

		[OzA_Form("Sector count", Type = typeof(OzGPC_Label), GroupBox = "MifareClassic")]
		public int SectorCount { get; set; }

		[OzA_Form("Size", Type = typeof(OzGPC_Label), GroupBox = "MifareClassic", After = "bytes")]
		public int Size { get; set; }

		[OzA_Form("Max transceive length", Type = typeof(OzGPC_Label), GroupBox = "MifareClassic", After = "bytes")]
		public int MaxTransceiveLength { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Produces five CRLF-separated lines; for example, a Size of 1024 gives "Size: 1024
			// bytes".
			sb.Append("Type: ").Append(Type).Append("\r\n");
			sb.Append("Block count: ").Append(BlockCount).Append("\r\n");
			sb.Append("Sector count: ").Append(SectorCount).Append("\r\n");
			sb.Append("Size: ").Append(Size).Append(" bytes").Append("\r\n");
			sb.Append("Max transceive length: ").Append(MaxTransceiveLength).Append(" bytes");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Only two fields, so ToString yields two lines, and the second ends in "bytes" with no line
	/// break.
	/// </summary>
	public class OzMifareUltralight
	{
		[OzA_Form("Type", Type = typeof(OzGPC_Label), GroupBox = "MifareUltralight")]
		public string Type { get; set; }

		[OzA_Form("Max transceive length", Type = typeof(OzGPC_Label), GroupBox = "MifareUltralight", After = "bytes")]
		public int MaxTransceiveLength { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Type: ").Append(Type).Append("\r\n");
			sb.Append("Max transceive length: ").Append(MaxTransceiveLength).Append(" bytes");

			return sb.ToString();
		}
	}

	/// <summary>
	/// NDEF summary; in the ToString text, IsWritable renders as True or False and MaxSize carries
	/// a bytes suffix.
	/// </summary>
	public class OzNdef
	{
		[OzA_Form("Type", Type = typeof(OzGPC_Label), GroupBox = "Ndef")]
		public string Type { get; set; }

		[OzA_Form("Is writable", Type = typeof(OzGPC_Label), GroupBox = "Ndef")]
		public bool IsWritable { get; set; }

		[OzA_Form("Max size", Type = typeof(OzGPC_Label), GroupBox = "Ndef", After = "bytes")]
		public int MaxSize { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Type: ").Append(Type).Append("\r\n");
			sb.Append("Is writable: ").Append(IsWritable).Append("\r\n");
			sb.Append("Max size: ").Append(MaxSize).Append(" bytes");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Holds SAK and ATQA as preformatted strings; ToString gives exactly two lines and, unlike the
	/// other sections, no bytes suffix.
	/// </summary>
	public class OzNfcA
	{
		[OzA_Form("SAK", GroupBox = "NFCA", Type = typeof(OzGPC_Label))]
		public string SAK { get; set; }

		[OzA_Form("ATQA", GroupBox = "NFCA", Type = typeof(OzGPC_Label))]
		public string ATQA { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("SAK: ").Append(SAK).Append("\r\n");
			sb.Append("ATQA: ").Append(ATQA);
			return sb.ToString();
		}
	}

	/// <summary>
	/// Two descriptive strings and an integer max transceive length, rendered as three lines with
	/// the last one in bytes.
	/// </summary>
	public class OzNfcB
	{
		[OzA_Form("Protocol info", Type = typeof(OzGPC_Label), GroupBox = "NfcB")]
		public string ProtocolInfo { get; set; }

		[OzA_Form("Application data", Type = typeof(OzGPC_Label), GroupBox = "NfcB")]
		public string ApplicationData { get; set; }

		[OzA_Form("Max transceive length", Type = typeof(OzGPC_Label), GroupBox = "NfcB", After = "bytes")]
		public int MaxTransceiveLength { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Protocol info: ").Append(ProtocolInfo).Append("\r\n");
			sb.Append("Application data: ").Append(ApplicationData).Append("\r\n");
			sb.Append("Max transceive length: ").Append(MaxTransceiveLength).Append(" bytes");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Follows the same three-line pattern as NfcB: two string fields, then the max transceive
	/// length in bytes.
	/// </summary>
	public class OzNfcF
	{
		[OzA_Form("System code", Type = typeof(OzGPC_Label), GroupBox = "NfcF")]
		public string SystemCode { get; set; }

		[OzA_Form("Manufacturer", Type = typeof(OzGPC_Label), GroupBox = "NfcF")]
		public string Manufacturer { get; set; }

		[OzA_Form("Max transceive length", Type = typeof(OzGPC_Label), GroupBox = "NfcF", After = "bytes")]
		public int MaxTransceiveLength { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("System code: ").Append(SystemCode).Append("\r\n");
			sb.Append("Manufacturer: ").Append(Manufacturer).Append("\r\n");
			sb.Append("Max transceive length: ").Append(MaxTransceiveLength).Append(" bytes");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Follows the same three-line pattern again, with the DSF ID and response flags held as
	/// strings.
	/// </summary>
	public class OzNfcV
	{
		[OzA_Form("Dsf ID", Type = typeof(OzGPC_Label), GroupBox = "NfcV")]
		public string DsfId { get; set; }

		[OzA_Form("Response flags", Type = typeof(OzGPC_Label), GroupBox = "NfcV")]
		public string ResponseFlags { get; set; }

		[OzA_Form("Max transceive length", Type = typeof(OzGPC_Label), GroupBox = "NfcV", After = "bytes")]
		public int MaxTransceiveLength { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Dsf ID: ").Append(DsfId).Append("\r\n");
			sb.Append("Response flags: ").Append(ResponseFlags).Append("\r\n");
			sb.Append("Max transceive length: ").Append(MaxTransceiveLength).Append(" bytes");

			return sb.ToString();
		}
	}
}
