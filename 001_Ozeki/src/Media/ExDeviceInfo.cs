namespace Ozeki.Media
{
	/// <summary>
	/// Contains extension methods for the AudioDeviceInfo class.
	/// </summary>
	public static class ExDeviceInfo
	{
		/// <summary>
		/// Thin accessor; throws NullReferenceException when info is null, as the extension call
		/// gives no guard.
		/// </summary>
		public static AudioApi GetAudioApi(this AudioDeviceInfo info)
		{
			return info.AudioApi;
		}
	}
}
