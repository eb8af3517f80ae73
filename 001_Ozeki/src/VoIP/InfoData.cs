/*
 * Carries one INFO body as a main MIME type, a subtype and content, with value equality over all
 * three strings.
 */
using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Immutable info data.
	/// </summary>
	public class InfoData : EventArgs, IEquatable<InfoData>
	{
		public string MimeType { get; private set; }
		public string SubMimeType { get; private set; }
		public string Content { get; private set; }

		public InfoData(string mimeType, string subMimeType, string content)
		{
			MimeType = mimeType;
			SubMimeType = subMimeType;
			Content = content;
		}

		public override bool Equals(object obj)
		{
			var info = obj as InfoData;
			// Any object that is not an InfoData, including null, is unequal.
			if (info == null)
				return false;

			return Equals(info);
		}

		public override int GetHashCode()
		{
			// The three string hashes are added together, so two instances that Equals calls equal
			// also get equal hashes.
			return MimeType.GetHashCode() + SubMimeType.GetHashCode() + Content.GetHashCode();
		}

		public bool Equals(InfoData other)
		{
			if (!other.MimeType.Equals(MimeType))
				return false;

			if (!other.SubMimeType.Equals(this.SubMimeType))
				return false;

			if (!other.Content.Equals(this.Content))
				return false;

			return true;
		}
	}
}
