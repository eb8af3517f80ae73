/*
 * Holds a message id as a dot-atom before the @ and either a dot-atom or a host string after it.
 * It renders the id in quotes or in angle brackets and copies the dot-atoms when cloned.
 */
namespace Ozeki.VoIP {
    using System.Text;

    internal class SIPCleanMessageId : ISIPMessagePart, ISIPCloneable<SIPCleanMessageId> {
        public DotAtom FirstPart { get; private set; }
        public Either<DotAtom, string> SecondPart { get; private set; }

        public SIPCleanMessageId(DotAtom firstPart, DotAtom secondPart) {
            FirstPart = firstPart;
            SecondPart = Either<DotAtom,string>.Left(secondPart);
        }

        public SIPCleanMessageId(DotAtom firstPart, string secondPart) {
            FirstPart = firstPart;
            SecondPart = Either<DotAtom,string>.Right(secondPart);
        }

        public string SIPStringPart() {
            var result = new StringBuilder();
            result.Append('"');
            result.Append(FirstPart.SIPStringPart());
            // Either holds exactly one side, and IsLeft selects the dot-atom form.
            if (SecondPart.IsLeft) {
                result.Append(SecondPart.LeftValue.SIPStringPart());
            } else {
                result.Append(SecondPart.RightValue);
            }
            result.Append('"');
            return result.ToString();
        }

        public SIPCleanMessageId SIPClone() {
            var firstPart = FirstPart.SIPClone();
            if (SecondPart.IsLeft) {
                return new SIPCleanMessageId(firstPart, SecondPart.LeftValue.SIPClone());
            } else {
                // Strings are immutable, so the host string is shared with the clone rather than
                // copied.
                return new SIPCleanMessageId(firstPart, SecondPart.RightValue);
            }
        }

        /// <summary>
        /// Writes the same parts as SIPStringPart but wraps them in angle brackets instead of
        /// quotes.
        /// </summary>
        public string GetContentID() {
            var result = new StringBuilder();
            result.Append('<');
            result.Append(FirstPart.SIPStringPart());
            if (SecondPart.IsLeft) {
                result.Append(SecondPart.LeftValue.SIPStringPart());
            } else {
                result.Append(SecondPart.RightValue);
            }
            result.Append('>');
            return result.ToString();
        }
    }
}
