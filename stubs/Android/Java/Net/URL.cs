// Stand-in for the Android API: Java.Net.URL.
using System;

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        readonly Uri _uri;

        public URL(string spec)
        {
            _uri = new Uri(spec);
        }

        /// <summary>
        /// An HttpsURLConnection for https URLs, a plain URLConnection otherwise.
        /// </summary>
        public URLConnection OpenConnection()
        {
            return _uri.Scheme == Uri.UriSchemeHttps ? new Javax.Net.Ssl.HttpsURLConnection(_uri) : new URLConnection(_uri);
        }
    }
}
