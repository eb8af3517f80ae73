// Stand-in for the Android API: Android.Content.ContentUris, ids at the end of content URIs.
using System;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public static class ContentUris
    {
        public static Uri WithAppendedId(Uri contentUri, long id)
        {
            return new Android.Net.StringUri(contentUri.ToString().TrimEnd('/') + "/" + id);
        }

        /// <summary>
        /// The number after the last '/'; -1 when there is none, and throws for a null URI.
        /// </summary>
        public static long ParseId(Uri contentUri)
        {
            if (contentUri == null)
                throw new ArgumentNullException(nameof(contentUri));
            var text = contentUri.ToString();
            return long.TryParse(text.Substring(text.LastIndexOf('/') + 1), out var id) ? id : -1;
        }
    }
}
