using System;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.Media
{
    /// <summary>
	/// Helper class for supported codecs list.
	/// </summary>
	public class MediaTypeHelper
    {
		/// <summary>
		/// Retrieves a list of supported video type from a codec descriptions.
		/// </summary>
		public static List<VideoType> GetSupportedVideoTypes(IEnumerable<CodecDescription> codecs)
		{
			List<VideoType> ret = new List<VideoType>();
			// Duplicates are removed with a list Contains, so the result keeps first-seen order.
			foreach (var codec in codecs)
			{
				if (codec.MediaType == MediaType.Video)
				{
					var videoType = codec.CodecType.ToVideoType();
					if (ret.Contains(videoType) == false)
						ret.Add(videoType);
				}
			}
			return ret;
		}

		/// <summary>
		/// Retrieves a list of supported audio type from a codec descriptions.
		/// </summary>
		public static List<AudioType> GetSupportedAudioTypes(IEnumerable<CodecDescription> codecs)
		{
			List<AudioType> ret = new List<AudioType>();
			// Duplicates are removed with a list Contains, so the result keeps first-seen order.
			foreach (var codec in codecs)
			{
				if (codec.MediaType == MediaType.Audio)
				{
					var audioType = codec.CodecType.ToAudioType();
					if (ret.Contains(audioType) == false)
						ret.Add(audioType);
				}
			}
			return ret;
		}
	}
}
