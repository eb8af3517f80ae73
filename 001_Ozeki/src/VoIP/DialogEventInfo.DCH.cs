/*
 * Classes that map a dialog-info XML document onto objects for XmlSerializer. DialogEventInfo is
 * the root: it carries version, state and entity attributes and a list of dialog entries. Each
 * DialogInfo holds id, tag, direction and call-id attributes plus nested state, duration,
 * replaces, referred-by, local and remote elements. Properties marked XmlText take the element's
 * text content, and XmlAttribute properties take its attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ozeki.VoIP
{
	public class DialogDurationInfo
	{
		/// <summary>
		/// The duration is kept as raw element text and is not parsed into a number or TimeSpan.
		/// </summary>
		[XmlText]
		public string Duration { get; set; }
	}

	/// <summary>
	/// The namespace is set both as the type namespace and as the root element namespace, so the
	/// root must carry this namespace to deserialize.
	/// </summary>
	[XmlType(Namespace = "urn:ietf:params:xml:ns:dialog-info")]
	[XmlRoot("dialog-info", Namespace = "urn:ietf:params:xml:ns:dialog-info")]
	public class DialogEventInfo
	{
		/// <summary>
		/// Declared as int, so a non-numeric version attribute makes XmlSerializer throw
		/// InvalidOperationException.
		/// </summary>
		[XmlAttribute("version")]
		public int Version { get; set; }

		[XmlAttribute("state")]
		public string State { get; set; }

		[XmlAttribute("entity")]
		public string Entity { get; set; }

		/// <summary>
		/// XmlElement on a list means repeated dialog elements sit directly under the root, with no
		/// wrapping element.
		/// </summary>
		[XmlElement("dialog")]
		public List<DialogInfo> Dialog { get; set; }
	}

	public class DialogIdentityInfo
	{
		[XmlAttribute("display")]
		public string Display { get; set; }

		[XmlText]
		public string Identity { get; set; }
	}

	[XmlRoot("dialog")]
	public class DialogInfo
	{
		[XmlAttribute("id")]
		public string ID { get; set; }

		[XmlAttribute("local-tag")]
		public string LocalTag { get; set; }

		[XmlAttribute("remote-tag")]
		public string RemoteTag { get; set; }

		[XmlAttribute("direction")]
		public string Direction { get; set; }

		[XmlAttribute("call-id")]
		public string CallId { get; set; }

		[XmlElement("state")]
		public DialogStateInfo State { get; set; }

		[XmlElement("duration")]
		public DialogDurationInfo Duration { get; set; }

		[XmlElement("replaces")]
		public DialogReplacesInfo Replaces { get; set; }

		[XmlElement("referred-by")]
		public DialogReferredByInfo ReferredBy { get; set; }

		[XmlElement("local")]
		public DialogLocalInfo Local { get; set; }

		[XmlElement("remote")]
		public DialogRemoteInfo Remote { get; set; }
	}

	public class DialogLocalInfo
	{
		[XmlElement("identity")]
		public DialogIdentityInfo Identity { get; set; }

		[XmlElement("target")]
		public DialogTargetInfo Target { get; set; }
	}

	public class DialogReferredByInfo
	{
		[XmlAttribute("display-name")]
		public string DisplayName { get; set; }

		[XmlText]
		public string ReferredByUri { get; set; }
	}

	public class DialogRemoteInfo
	{
		[XmlElement("identity")]
		public DialogIdentityInfo Identity { get; set; }

		[XmlElement("target")]
		public DialogTargetInfo Target { get; set; }
	}

	public class DialogReplacesInfo
	{
		[XmlAttribute("call-id")]
		public string CallID { get; set; }

		[XmlAttribute("local-tag")]
		public string LocalTag { get; set; }

		[XmlAttribute("remote-tag")]
		public string RemoteTag { get; set; }
	}

	public class DialogStateInfo
	{
		[XmlAttribute("event")]
		public string Event { get; set; }

		[XmlAttribute("code")]
		public string Code { get; set; }

		/// <summary>
		/// The text content holds the state value, while event and code are optional qualifying
		/// attributes.
		/// </summary>
		[XmlText]
		public string State { get; set; }
	}

	public class DialogTargetInfo
	{
		[XmlAttribute("uri")]
		public string TargetUri { get; set; }

		/// <summary>
		/// Repeated param elements sit directly inside target, each given as a pname/pval attribute
		/// pair.
		/// </summary>
		[XmlElement("param")]
		public List<DialogTargetParamInfo> Params { get; set; }
	}

	public class DialogTargetParamInfo
	{
		[XmlAttribute("pname")]
		public string PName { get; set; }
		[XmlAttribute("pval")]
		public string PVal { get; set; }
	}
}
