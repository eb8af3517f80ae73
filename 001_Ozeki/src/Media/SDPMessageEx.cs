/*
 * Reads and writes "control" attributes on the media sections of an SDP message. Control
 * attributes are stored as Extension-typed attributes. The getters look them up by name, scanning
 * the media sections in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    public static class SDPMessageEx
    {
        /// <summary>
        /// Inserting at index 0 means GetControl finds the newest control first, even when an older
        /// control attribute is still present. Every media section of the given type receives the
        /// attribute.
        /// </summary>
        public static void SetControl(this SDPMessage message, SDPMediaType mediaType, string setValue)
        {
            foreach (var item in message.MediaDescriptions)
            {
                if (item.Media.MediaType == mediaType)
                {
                    item.Attributes.Insert(0, new SDPAttribute(SDPAttributeType.Extension, "control", setValue));
                }
            }
        }

        /// <summary>
        /// Collects the control values of all media sections, in section order.
        /// </summary>
        public static List<string> GetControls(this SDPMessage message)
        {
            var listret = new List<string>();
            foreach (var item in message.MediaDescriptions)
            {
                foreach (var item2 in item.Attributes.ToList())
                {
                    // Control values are Extension-typed, as SetControl and the parser make them.
                    if (item2.Name.Equals("control") && item2.Type == SDPAttributeType.Extension)
                    {
                        listret.Add(item2.Value);
                    }
                }
            }
            return listret;
        }

        /// <summary>
        /// Returns the first control found in the first matching media section. An empty string
        /// means there is none.
        /// </summary>
        public static string GetControl(this SDPMessage message, SDPMediaType mediaType)
        {
            foreach (var item in message.MediaDescriptions)
            {
                if (item.Media.MediaType == mediaType)
                {
                    foreach (var item2 in item.Attributes.ToList())
                    {
                        if (item2.Name.Equals("control") && item2.Type == SDPAttributeType.Extension)
                        {
                            return item2.Value;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Matches any attribute value, not only controls, by a case-insensitive substring test.
        /// The first section containing a hit wins, and Application is returned when nothing
        /// matches.
        /// </summary>
        public static SDPMediaType GetControlType(this SDPMessage message, string controlValue)
        {
            foreach (var item in message.MediaDescriptions)
            {
                foreach (var item2 in item.Attributes.ToList())
                {
                    if (item2.Value != null)
                    {
                        if (item2.Value.ToUpper().Contains(controlValue.ToUpper()))
                        {
                            return item.Media.MediaType;
                        }
                    }
                }
            }
            return SDPMediaType.Application;
        }
    }
}
