/*
 * Maps a file extension to a MIME type through a fixed table that ignores case. Any extension that
 * is not in the table gets the generic binary type.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The MIME types of files by their extension.
    /// </summary>
    public static class OzHTTPContentType
    {
        const string Default = "application/octet-stream";

        /// <summary>
        /// The case-insensitive comparer makes ".PNG" and ".png" find the same entry. Keys include
        /// the leading dot.
        /// </summary>
        static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".css", "text/css" },
            { ".csv", "text/csv" },
            { ".js", "application/javascript" },
            { ".json", "application/json" },
            { ".xml", "application/xml" },
            { ".pdf", "application/pdf" },
            { ".zip", "application/zip" },
            { ".apk", "application/vnd.android.package-archive" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".wav", "audio/wav" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
        };

        /// <summary>
        /// The MIME type of the file extension (with its dot, e.g. ".pdf");
        /// application/octet-stream for others.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            // The lookup is exact, so "pdf" without its dot, or ".tar.gz", finds no entry and gets
            // application/octet-stream.
            return MimeTypes.TryGetValue(extension, out var mimeType) ? mimeType : Default;
        }
    }
}
