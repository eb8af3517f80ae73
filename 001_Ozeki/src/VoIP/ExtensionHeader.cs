using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The "Extension-Header" field value can be extended.
    /// </summary>
    public sealed class ExtensionHeader : Header, ISIPCloneable<ExtensionHeader>
    {
        /// <summary>
        /// The header field name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Textual information.
        /// </summary>
        public string Value { get; private set; }

        #region Constructor

        /// <summary>
        /// Extended Header Constructor.
        /// </summary>
        /// <param name="name">Name of the extended header. In a SIP message the extended header's name will be written as a plain text.</param>
        /// <param name="headerValue">Value of the extended header. In a SIP message the extended header's value will be written as a plain text after the header's name.</param>
        public ExtensionHeader(string name, string headerValue)
        {
            // Name and value are stored as given, with no check for colons or line breaks.
            Name = name;
            Value = headerValue;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.Extension; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // Printed as "Name: Value", with no escaping or folding.
            return Name + ": " + Value;
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public ExtensionHeader SIPClone()
        {
            return new ExtensionHeader(Name, Value);
        }

        /// <summary>
        /// Ezt referencia típusként overrideoljuk.
        /// </summary>
        /// <returns></returns>
        public override Header Clone()
        {
            // Lets code holding a Header get a copy without knowing the concrete type.
            return SIPClone();
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ExtensionHeader e2 = obj as ExtensionHeader;
            if (e2 == null)
            {
                return false;
            }

            // Header names are compared case-sensitively here, so "X-Foo" and "x-foo" are
            // different.
            if (!Name.Equals(e2.Name))
            {
                return false;
            }

            if (!Value.Equals(e2.Value))
            {
                return false;
            }
            return true;
        }
    }
}
