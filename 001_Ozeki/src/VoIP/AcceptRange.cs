/*
 * Represents one media range of an Accept-style list, a type/subtype pair with optional
 * parameters, and renders it as SIP text, clones it and compares it by value. The two-argument
 * constructor starts with an empty parameter list, so SIPStringPart takes its short path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class AcceptRange : ISIPMessagePart, ISIPCloneable<AcceptRange>
    {
        public string MediaRangeOne { get; private set; }

        public string MediaRangeTwo { get; private set; }

        public IEnumerable<GenericParam> AcceptParam { get; private set; }

        public AcceptRange(string mimeType, string submimeType)
            : this(mimeType, submimeType, new List<GenericParam>())
        { }

        public AcceptRange(string mimeType, string submimeType, IEnumerable<GenericParam> ap)
        {
            MediaRangeOne = mimeType;
            MediaRangeTwo = submimeType;
            AcceptParam = ap;
        }

        public string SIPStringPart()
        {
            // With no parameters the text is just type/subtype, e.g. "application/sdp".
            if (AcceptParam.Count() == 0)
                return MediaRangeOne + "/" + MediaRangeTwo;

            var sb = new System.Text.StringBuilder();
            sb.Append(MediaRangeOne + "/" + MediaRangeTwo);

            foreach (var p in AcceptParam)
            {
                // Each parameter adds ';' plus its own text, e.g. "text/plain" with a q parameter
                // of "0.5" gives "text/plain;q=0.5".
                sb.Append(';').Append(p.SIPStringPart());
            }

            return sb.ToString();
        }

        public AcceptRange SIPClone() => new AcceptRange(MediaRangeOne, MediaRangeTwo, SIPClonableUtils.SIPCloneEnum(AcceptParam));

        public override bool Equals(object obj)
        {
            var that = obj as AcceptRange;

            if (that == null) return false;

            if (!MediaRangeOne.Equals(that.MediaRangeOne)) return false;
            if (!MediaRangeTwo.Equals(that.MediaRangeTwo)) return false;
            // Parameters are matched by containment with order ignored: each one here must be
            // found in the other range's list.
            foreach (var g in AcceptParam)
            {
                if (!that.AcceptParam.Contains(g)) return false;
            }

            return true;
        }
    }
}
