// Stand-in for the Android API: Java.Net.URLConnection, reading through System.Net.Http. The phone's
// network reaches this machine only: a URL of any other host fails as an unreachable one.
using System;
using System.IO;
using System.Net.Http;

namespace Java.Net
{
    public class URLConnection : Java.Lang.Object
    {
        internal Uri Uri { get; }

        HttpClient _client;
        HttpResponseMessage _response;
        Stream _stream;

        internal URLConnection(Uri uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// Sends the GET request on first use and hands back the body; an error status, or a host
        /// other than this machine (loopback), throws.
        /// </summary>
        public Stream InputStream
        {
            get
            {
                if (_stream != null)
                    return _stream;
                if (!Uri.IsLoopback)
                    throw new IOException("Network is unreachable: " + Uri.Host);

                _client = new HttpClient(CreateHandler());
                _response = _client.GetAsync(Uri, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
                _response.EnsureSuccessStatusCode();
                _stream = _response.Content.ReadAsStream();
                return _stream;
            }
        }

        internal virtual HttpClientHandler CreateHandler()
        {
            return new HttpClientHandler();
        }

        public override void Dispose()
        {
            _stream?.Dispose();
            _response?.Dispose();
            _client?.Dispose();
        }
    }
}
