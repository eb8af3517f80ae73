/*
 * Turns a dialog-info XML string into a DialogEventInfo by writing its UTF-8 bytes to a memory
 * stream, rewinding it and deserializing it with XmlSerializer. Any exception along the way is
 * swallowed, and the caller gets null instead.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace Ozeki.VoIP
{
	public class DialogEventParser : IContentParser<DialogEventInfo>
	{
		public string ContentType
		{
			get { return "application/dialog-info+xml"; }
		}

		public DialogEventInfo Parse(string content)
		{
			DialogEventInfo obj = null;
			try
			{
				using (MemoryStream ms = new MemoryStream())
				{
					byte[] buf = System.Text.Encoding.UTF8.GetBytes(content);
					ms.Write(buf, 0, buf.Length);
					ms.Position = 0;

					XmlSerializer ser = new XmlSerializer(typeof(DialogEventInfo));
					obj = ser.Deserialize(ms) as DialogEventInfo;
				}
			}
			catch (Exception) { }

			return obj;
		}

		/// <summary>
		/// Creates a throwaway parser, so the result is the same as Parse, including null on
		/// failure.
		/// </summary>
		public static DialogEventInfo TryParse(string str)
		{
			DialogEventParser parser = new DialogEventParser();

			return parser.Parse(str);
		}
	}
}
