using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An abstract class which represents a SIP message (a request or a response), as part of a SIP dialog.
    /// </summary>
    public abstract class SIPMessage : EventArgs, ISIPMessagePart
    {
        /// <summary>
        /// Represents the cached version of the encoded message. It makes faster the creation of the encoded message that is the message sent to the SIP transport layer.
        /// </summary>
        private string EncodedMessage = null;

        /// <summary>
        /// Represents the lazy version of the previously computed hashcode.
        /// </summary>
        private int? LazyHashCode;

        /// <summary>
        /// Indicates if the header section is constructed.
        /// </summary>
        internal bool ConstructionOpened { get; private set; }

        /// <summary>
        ///  Represents a list of the SIP headers which form the header part of the specific SIP message.
        /// </summary>
        public List<Header> Headers { get; private set; }
        
        /// <summary>
        /// Represents the body part of the specific SIP message.
        /// </summary> 
        public string Body { get; protected set; }
        
        /// <summary>
        /// Represents the Call-ID header field.
        /// </summary>
        public CallID CallID { get; private set; }
        
        /// <summary>
        /// Represents the CSeq header field.
        /// </summary>
        public CSeq CSeq { get; private set; }
        
        /// <summary>
        /// Represents the From header field.
        /// </summary>
        public From From { get; private set; }

        /// <summary>
        /// Represents the To header field.
        /// </summary>
        public To To { get; private set; }

        /// <summary>
        /// Holds the parameters of the transport layer that was used to receive this message
        /// </summary>
        public TransportInfo TransportInfo { get; set; }

        /// <summary>
        /// This value is optionally set when the message contains an SDP
        /// </summary>
        public SDPMessage SDP { get; private set; }

        /// <summary>
        /// Initializes a new instance of the SIPMessage class with a list of headers and a body.
        /// </summary>
        /// <param name="headers">The list of Headers attribute.</param>
        /// <param name="body">The value of the Body attribute.</param>
        protected SIPMessage(List<Header> headers, string body = null)
        {
            // Construction stays open until CloseConstruction; until then headers and body may
            // change.
            this.EncodedMessage = null;
            this.ConstructionOpened = true;
            this.Body = body;
            this.LazyHashCode = null;

            // The added headers need to be checked at SIPMessage constructor...
            // ... so we clone the parameter instead of copying it.
            this.Headers = new List<Header>(headers.Count);
            foreach (Header h in headers)
                this.AddHeader(h);
        }

        /// <summary>
        /// Sets the Body field of the SIP message.
        /// </summary>
        /// <param name="body"> String value of the body.</param>
        public void SetBody(string body)
        {
            // Once construction is closed the body is left unchanged without error.
            if (!ConstructionOpened)
                return;
            
            Body = body;

            // A null body clears the body but keeps any existing Content-Length header.
            if (body == null)
                return;
                
            ContentLength length = GetHeader(HeaderType.ContentLength) as ContentLength;
            if (length != null) {
                this.RemoveHeader (length);
            }
            
            // Content-Length counts UTF-8 bytes, not characters; for example "é" counts as 2.
            int charCount = System.Text.Encoding.UTF8.GetByteCount(body);

            // The old Content-Length is removed first so that only one remains; the new one is
            // appended at the end of the header list.
            AddHeader(new ContentLength(charCount));
        }

        public void SetSDP(SDPMessage sdp)
        {
            // A null value never clears an SDP that was set earlier.
            if (sdp == null)
                return;
            SDP = sdp;
        }

      
        /// <summary>
        /// Closes the construction.
        /// </summary>
        public void CloseConstruction() {
            // After this, AddHeader, SetBody and RemoveRecordRoutes have no effect; RemoveHeader
            // still works.
            this.ConstructionOpened = false;
        }

        /// <summary>
        /// Checks if the given header is present at the current SIP message.
        /// </summary>
        /// <param name="ht"> The object that represents the type of the header (e.g. CallID)</param>
        /// <returns>Returns true if the current message contains the given header otherwise the method returns false.</returns>
        public bool ContainsHeader(HeaderType ht)
        {
            foreach (Header h in this.Headers)
                if (h.HeaderType == ht)
                    return true;
            return false;
        }

        /// <summary>
        /// Compares SIP messages for instance typed of <see cref="Ozeki.VoIP.SIPMessage"/>.
        /// </summary>
        /// <param name="obj"> SIPMessage object which is compared with the actual SIP message</param>
        /// <returns>Returns true if the SIP messages are equal otherwise  it returns false. The two SIP messages are equal if the include exactly the same headers (with the same order as well) and body part.</returns>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            if (!(obj is SIPMessage))
                return false;

            SIPMessage otherMsg = (SIPMessage)obj;

            // Bodies must both be null or both equal.
            if (otherMsg.Body != null && Body != null && !otherMsg.Body.Equals(Body))
                return false;
            if ((otherMsg.Body == null) ^ (Body == null))
                return false;

            // Both messages must hold the same headers the same number of times; header order is
            // not compared.
            List<Header> remaining = new List<Header>(otherMsg.Headers);
            foreach (Header h in Headers)
            {
                /*
                 * Let's find the header in the other msg
                 */
                if (!remaining.Remove(h))
                    return false;
            }
            
            return remaining.Count == 0;
        }

        /// <summary>
        /// Computes a hash value which is interchangeable with another SIP message (e.g. one that is sent by the peer or is sent by our own parser) 
        /// </summary>
        /// <returns>The computed hash code.</returns>
        public override int GetHashCode()
        {
            // The hash is computed once and kept, so changes to headers or body afterwards do not
            // change it.
            if (this.LazyHashCode.HasValue)
            {
                return this.LazyHashCode.Value;
            }

            // A plain sum does not depend on header order; integer overflow wraps around without
            // an error.
            int hashCode = 0;
            if (this.Body != null)
                hashCode += this.Body.GetHashCode();
            foreach (Header h in Headers)
                hashCode += h.GetHashCode();

            this.LazyHashCode = hashCode;
            return hashCode;
        }

        /// <summary>
        /// Gets the parsed message as a string. 
        /// </summary>
        /// <returns>The parsed message as a string in the proper format.</returns>
        public virtual string SIPStringPart()
        {
            // The encoded text is cached on first call and returned unchanged afterwards.
            if (this.EncodedMessage != null)
            {
                return this.EncodedMessage;
            }

            string ret_val = "";
            foreach (Header h in Headers)
            {
                ret_val += h.SIPStringPart();
                // Each header is followed by CRLF, and one more CRLF ends the header section
                // before the body.
                ret_val += "\r\n";
            }

            ret_val += "\r\n";

            if (Body != null)
                ret_val += Body;

            this.EncodedMessage = ret_val;
            
            return ret_val;
        }

        /// <summary>
        /// Returns the <see cref="Ozeki.VoIP.ExtensionHeader"/> with the specified name from the header list of a <see cref="Ozeki.VoIP.SIPMessage"/>.
        /// </summary>
        /// <param name="name">The name of the extension header to be returned.</param>
        /// <returns>The <see cref="Ozeki.VoIP.ExtensionHeader"/> with the specified name.</returns>
        public ExtensionHeader GetExtensionHeader(string name)
        {
            // Names are compared case-insensitively.
            string headerName = name.ToLower();
            foreach (Header h in Headers)
            {
                if(h is ExtensionHeader)
                {
                    ExtensionHeader eh = (ExtensionHeader)h;
                    if (eh.Name.ToLower().Equals(headerName))
                        return eh;
                }
            }
            return null;
        }

        public AbstractExtensionHeader GetAbstractExtensionHeader(string name)
        {
            string headerName = name.ToLower();
            foreach (Header h in Headers)
            {
                if (h is AbstractExtensionHeader)
                {
                    AbstractExtensionHeader eh = (AbstractExtensionHeader)h;
                    if (eh.Name.ToLower().Equals(headerName))
                        return eh;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the single-header lookup, this name comparison is case-sensitive.
        /// </summary>
        public List<AbstractExtensionHeader> GetAbstractExtensionHeaders(string name)
        {
            var headers = new List<AbstractExtensionHeader>();
            foreach (Header h in Headers)
            {
                if (h is AbstractExtensionHeader)
                {
                    AbstractExtensionHeader eh = (AbstractExtensionHeader)h;
                    if (eh.Name.Equals(name))
                        headers.Add(eh);
                }
            }
            return headers;
        }

        /// <summary>
        /// Returns the specified header from the header list of a <see cref="Ozeki.VoIP.SIPMessage"/> based on its <see cref="Ozeki.VoIP.HeaderType"/>.
        /// </summary>
        /// <param name="type">The type of the specific header.</param>
        /// <returns>The header specified by the given <see cref="Ozeki.VoIP.HeaderType"/>.</returns>
        public Header GetHeader(HeaderType type)
        {
            foreach (Header h in Headers)
            {
                if (h.HeaderType == type)
                    return h;
            }
            return null;
        }

        /// <summary>
        /// Returns the first header assignable to T, including derived types, or null.
        /// </summary>
        public T GetHeader<T>() where T : Header
        {
            foreach (Header h in Headers)
            {
                if (h is T)
                {
                    return (T)h;
                }
            }
            return null;
        }

        public List<T> GetHeaders<T>() where T : Header
        {
            var headers = new List<T>();
            foreach (Header h in Headers)
            {
                if (h is T)
                {
                    headers.Add((T)h);
                }
            }
            return headers;
        }

        /// <summary>
        /// The cast throws if a header of that type is not a T.
        /// </summary>
        public T GetHeader<T>(HeaderType type) where T : Header
        {
            foreach (Header h in Headers)
            {
                if (h.HeaderType == type)
                    return (T)h;
            }
            return null;
        }

        /// <summary>
        /// Adds a header to the already existing header list.
        /// </summary>
        /// <param name="header"> The object that represents the header to be added. </param>
        /// <returns> Returns instance the <see cref="Ozeki.VoIP.SIPMessage"/> which has the newly added header.</returns>
        public virtual SIPMessage AddHeader(Header header)
        {
            // Once construction is closed, the header is dropped silently.
            if (!this.ConstructionOpened)
                return this;

            // Call-ID, CSeq, From and To may occur only once; a second one throws before it is
            // added to the list.
            switch (header.HeaderType)
            {
                case HeaderType.CallID:
                    if (this.CallID == null)
                    {
                        // A header reporting one of these types but of a different class is added
                        // to the list without setting the property.
                        if (header is CallID)
                            this.CallID = (CallID)header;
                    }
                    else
                        throw new SIPMessageException("CallID header is already definied.");
                    break;
                case HeaderType.CSeq:
                    if (this.CSeq == null)
                    {
                        if (header is CSeq)
                            this.CSeq = (CSeq)header;
                    }
                    else
                        throw new SIPMessageException("CSeq header is already definied.");
                    break;
                case HeaderType.From:
                    if (this.From == null)
                    {
                        if (header is From)
                            this.From = (From)header;
                    }
                    else
                        throw new SIPMessageException("From header is already definied.");
                    break;
                case HeaderType.To:
                    if (this.To == null)
                    {
                        if (header is To)
                            this.To = (To)header;
                    }
                    else
                        throw new SIPMessageException("To header is already definied.");
                    break;
            }

            this.Headers.Add(header);
            return this;
        }
        
        /// <summary>
        /// Gets the first header on the Via header list
        /// </summary>
        /// <returns>Returns the first (top most) Via header</returns>
        public Via GetFirstVia()
        {
            // Returns the top Via in list order, or null when there is none.
            foreach (Header h in this.Headers)
            {
                if (h.HeaderType == HeaderType.Via)
                    return h as Via;
            }
            return null;
        }

        internal List<Header> GetViaHeaders()
        {
            var list = new List<Header>();
            foreach (Header h in this.Headers)
            {
                if (h.HeaderType == HeaderType.Via)
                {
                    list.Add(h);
                }
            }
            return list;
        }

        internal void RemoveRecordRoutes()
        {
            // Record-Route headers are only removed while construction is open.
            if (!ConstructionOpened) return;
            Headers.RemoveAll(h => h is RecordRoute);
        }

        /// <summary>
        /// Works even after construction is closed and does not reset any cached encoding or hash.
        /// </summary>
        internal void RemoveHeader(Header header) {
            Headers.Remove (header);
        }
        
    }


}
