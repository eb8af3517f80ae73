using System;
using Android.Content;
using Android.Media;

namespace Ozeki.Droid
{
    /// <summary>
    /// Plays the app's sounds (raw resources) through the Android media player.
    /// </summary>
    public class OzSoundPlayerAndroid
    {
        private readonly Context _context;

        public OzSoundPlayerAndroid()
        {
            _context = OzFrameworkAndroid.AndroidExecutionContext;
        }

        /// <summary>
        /// Starts playing the raw resource; its player is released when the sound has finished. Throws
        /// when the resource cannot be played.
        /// </summary>
        public void PlayAudioResource(int resourceId)
        {
            var player = MediaPlayer.Create(_context, resourceId);
            if (player == null)
                throw new InvalidOperationException("Cannot play audio resource 0x" + resourceId.ToString("x"));
            player.Completion += (sender, e) => player.Release();
            player.Start();
        }
    }
}
