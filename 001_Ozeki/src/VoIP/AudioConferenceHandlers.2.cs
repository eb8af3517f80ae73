using System;
using System.Collections.Concurrent;
using Ozeki.Common;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Stores readers and senders on audio data connected to common conference room.
	/// </summary>
	public class AudioConferenceHandlers : IDisposable
	{
		private readonly PhoneCallAudioSender _sender;
		private readonly PhoneCallAudioReceiver _receiver;

        /// <summary>
        /// PhoneCallAudioSender object handles sending audio to a phone call.
        /// </summary>
		public PhoneCallAudioSender PhoneCallAudioSender { get { return _sender; } }

        /// <summary>
        /// PhoneCallAudioReceiver object deals with the incoming audio of a phone call. It is typically used to record audio of a phone call.
        /// </summary>
        public PhoneCallAudioReceiver PhoneCallAudioReceiver { get { return _receiver; } }

        /// <summary>
        /// AudioConferenceHandlers constructor
        /// </summary>
		public AudioConferenceHandlers()
		{
			_sender = new PhoneCallAudioSender();
			_receiver = new PhoneCallAudioReceiver();
		}

		/// <summary>
		/// Disposes both objects together, so neither one can be reused after the pair is disposed.
		/// </summary>
		public void Dispose() {
			_sender.Dispose();
			_receiver.Dispose();
		}
	}
}
