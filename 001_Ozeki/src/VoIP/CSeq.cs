/*
 * Models the CSeq header, a sequence number paired with a method, with rendering, cloning and
 * value equality.
 */
namespace Ozeki.VoIP
{
    public sealed class CSeq : Header, ISIPCloneable<CSeq>
    {
        public int Value { get; private set; }

        public Method Method { get; private set; }

        public CSeq(int value, Method method)
        {
            Value = value;
            Method = method;
        }

        public override HeaderType HeaderType => HeaderType.CSeq;

        /// <summary>
        /// Value 5 renders as "CSeq: 5 " followed by the method's own text.
        /// </summary>
        public override string SIPStringPart() => "CSeq: " + Value + " " + Method.SIPStringPart();

        /// <summary>
        /// The clone gets its Method through Method.SIPClone.
        /// </summary>
        public CSeq SIPClone() => new CSeq(Value, Method.SIPClone());

        public override Header Clone() => SIPClone();

        public override bool Equals(object obj)
        {
            var that = obj as CSeq;
            if (that == null) return false;
            if (!Value.Equals(that.Value)) return false;
            if (!Method.Equals(that.Method)) return false;

            return true;
        }
    }
}
