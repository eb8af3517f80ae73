/*
 * Stores a phone number with an optional comment and prints them as one p= line.
 */
namespace Ozeki.Media
{
    /// <summary>
    /// p=&lt;phone number&gt; with an optional comment, printed as "p=number (comment)".
    /// </summary>
    public class SDPPhoneNumber : SDPField
    {
        public string PhoneNumber { get; private set; }

        public string Comment { get; private set; }

        public SDPPhoneNumber(string phoneNumber)
            : this(phoneNumber, null)
        {
        }

        public SDPPhoneNumber(string phoneNumber, string comment)
        {
            PhoneNumber = phoneNumber;
            Comment = comment;
        }

        public override string PrintSDPData()
        {
            // Only a null Comment leaves out the parentheses. An empty comment still prints as
            // "p=number ()".
            if (Comment == null)
                return "p=" + PhoneNumber + "\r\n";
            return "p=" + PhoneNumber + " (" + Comment + ")\r\n";
        }
    }
}
