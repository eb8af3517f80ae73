using System.Collections.Generic;

namespace Ozeki.Media {
	/// <summary>
	/// Represents an media channel's description to create an answer. This class is used when creating an media channel's answer.
	/// </summary>
	public class FilterCodecChannelInfo {
		/// <summary>
		/// Gets or sets the app's media type.
		/// </summary>
		public MediaType MediaType {get;set;}

		/// <summary>
		/// Gets the filtering codec info list.
		/// </summary>
		public List<FilterCodecInfo> Codecs { get; private set; }

		/// <summary>
		/// Initializes a new instance of the FilterCodecChannelInfo class.
		/// </summary>
		/// <param name="mediaType">The media type of the channel.</param>
		public FilterCodecChannelInfo(MediaType mediaType) {
			MediaType = mediaType;
			// The list starts empty and is never replaced, so callers fill it in place.
			Codecs = new List<FilterCodecInfo>();
		}
	}
}
