namespace Ozeki.Media
{
	/// <summary>
	/// Represents a description of a codec. This class is used when codecs should be filtered out from an offer to create an answer.
	/// </summary>
	public class FilterCodecInfo
	{
		/// <summary>
		/// Gets or sets the local payload type of the codec.
		/// </summary>
		public int LocalPayloadType { get; set; }

		/// <summary>
		/// Gets or sets the remote payload type of the codec.
		/// </summary>
		public int RemotePayloadType { get; set; }

		/// <summary>
		/// Gets or sets the codec description.
		/// </summary>
		public CodecDescription CodecDescription { get; set; }
		
		/// <summary>
		/// Gets or sets the remote codec payload type.
		/// </summary>
		public CodecPayloadType RemoteCodecPayloadType { get; set; }

		/// <summary>
		/// Initializes a new instance of the FilterCodecInfo class.
		/// </summary>
		public FilterCodecInfo() {
			
		}

		public override string ToString()
		{
			// This throws if CodecDescription has not been set.
			return string.Format("{0} {1}", CodecDescription.CodecPayloadType, CodecDescription.Name);
		}

	}
}
