// Stand-in for the Android API: Android.Media.MediaPlayer, playing a raw resource: the phone prints the
// sound's file name and reports completion after the sound's length (read from a WAV header).
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string _file;

        MediaPlayer(string file)
        {
            _file = file;
        }

        public event EventHandler Completion;

        /// <summary>
        /// A player for the raw resource; null when the resource does not exist.
        /// </summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            var file = Resources.FindFile(resid);
            return file == null ? null : new MediaPlayer(file);
        }

        public void Start()
        {
            Console.WriteLine("Sound: " + Path.GetFileName(_file));
            Task.Delay(length()).ContinueWith(t => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Release()
        {
        }

        /// <summary>
        /// The length of a PCM WAV file (its data size over its byte rate); zero for other files.
        /// </summary>
        TimeSpan length()
        {
            var header = new byte[44];
            using (var stream = File.OpenRead(_file))
            {
                if (stream.Read(header, 0, 44) < 44 || header[0] != 'R' || header[8] != 'W')
                    return TimeSpan.Zero;
            }
            int byteRate = BitConverter.ToInt32(header, 28);
            int dataSize = BitConverter.ToInt32(header, 40);
            return byteRate > 0 ? TimeSpan.FromSeconds((double)dataSize / byteRate) : TimeSpan.Zero;
        }
    }
}
