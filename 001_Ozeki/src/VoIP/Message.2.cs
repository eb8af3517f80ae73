using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Event data for one instant message routed through the exchange; equality and hashing go by
    /// ID only, so clones with a changed sender, recipient or content still compare equal.
    /// </summary>
    public class Message : EventArgs
    {
        /// <summary>
        /// Short request ID
        /// </summary>
        public string ID { get; protected set; }

        /// <summary>
        /// sip:sender@domainName:signalingPort
        /// </summary>
        public string Sender { get; protected set; }

        /// <summary>
        /// sip to or quote Address given in Refer-To header of REFER request without the "<" and ">" symbols around it.
        /// </summary>
        public string Recipient { get; protected set; }

        /// <summary>
        /// Message type (default is Message).
        /// </summary>
        public string MessageType { get; set; }

        /// <summary>
        /// Message content
        /// </summary>
        public string Content { get; protected set; }

        /// <summary>
        /// Contenttype of the message. (eg. text, text/plain, application/x.vnd.ozeki-presencemessage-xml etc...).
        /// </summary>
        public string ContentType { get; protected set; }

        /// <summary>
        /// Starts at 10 unless a constructor is given another value; relays lower it with
        /// DecrementHopCount.
        /// </summary>
        private int _hopCount;
        /// <summary>
        /// Represents how many times you can relay the message.
        /// </summary>
        public int HopCount
        {
            get { return _hopCount; }
        }

        private List<IMessageHeader> _headers;
        public IEnumerable<IMessageHeader> Headers
        {
            // Wraps the list read-only, so callers can only change headers through AddHeader and
            // RemoveHeader.
            get { return _headers.AsReadOnly(); }
        }

        /// <summary>
        /// The source of the Message object.
        /// </summary>
        public IExtensionBase Source { get; protected set; }

        /// <summary>
        /// Creates a new message.
        /// </summary>
        /// <param name="source">The sip extension or client, which originates or relays the message.</param>
        /// <param name="recipient">The recipient of the message. In this case, it is an SIP URI's user name.</param>
        /// <param name="content">the message of the request</param>
        public Message(IExtensionBase source, string recipient, string content)
        {
            // The three-argument constructor runs first for every chained overload, so these
            // defaults are overwritten afterwards when the full constructor supplies its own
            // values.
            ID = UniqueIdGenerator.GenerateId();
            _hopCount = 10;
            _headers = new List<IMessageHeader>();

            Source = source;
            // Sender is the source's extension ID, so source must not be null here.
            Sender = source.ExtensionID;
            Recipient = recipient;
            Content = content;
            ContentType = "text/plain";
            this.MessageType = "Message";
        }

        /// <summary>
        /// Sender defaults to the source's extension ID and the hop count to 10.
        /// </summary>
        public Message(IExtensionBase source, string recipient, string content, string contentType)
            : this(source, source.ExtensionID, recipient, content, contentType, 10)
        {
        }

        public Message(IExtensionBase source, string sender, string recipient, string content, string contentType)
         : this(source, sender, recipient, content, contentType, 10)
        {
        }

        /// <summary>
        /// The MIME type is stored as its string form, so ContentType stays a plain string.
        /// </summary>
        public Message(IExtensionBase source, string sender, string recipient, string content, MimeType contentType)
            : this(source, sender, recipient, content, contentType.AsString(), 10)
        {
        }

        public Message(IExtensionBase source, string sender, string recipient, string content, string contentType, int hopCount)
             : this(source, sender, recipient, content, contentType, hopCount, null)
        {
        }

        /// <summary>
        /// Generates a fresh ID; use the overload taking an id to keep an existing one.
        /// </summary>
        public Message(IExtensionBase source, string sender, string recipient, string content, string contentType, int hopCount, List<IMessageHeader> headers)
             : this(UniqueIdGenerator.GenerateId(), source, sender, recipient, content, contentType, hopCount, headers)
        {
        }

        /// <summary>
        /// Creates a new message with the given identifier.
        /// </summary>
        /// <param name="id">A unique identifier for the request.</param>
        /// <param name="source">The sip extension or client, which originates or relays the message.</param>
        /// <param name="sender">Dialed Sender (To field value is Recipient).</param>
        /// <param name="recipient">The recipient of the message. In this case, it is an SIP URI's user name.</param>
        /// <param name="content">the message of the request</param>
        public Message(string id, IExtensionBase source, string sender, string recipient, string content, string contentType, int hopCount = 10, List<IMessageHeader> headers = null)
            : this(source, recipient, content)
        {
            ID = id;
            Sender = sender;
            Recipient = recipient;
            Content = content;
            ContentType = contentType;
            _hopCount = hopCount;
            // The given list is kept as is, not copied, so later header changes on either side are
            // visible through both.
            _headers = headers;
            // A null header list becomes an empty one, so AddHeader and Headers never meet null.
            if (headers == null)
            {
                _headers = new List<IMessageHeader>();
            }
        }

        public int DecrementHopCount()
        {
            // Interlocked keeps the count right when several threads relay the same message; the
            // returned value is the count after decrementing and may go to zero or below.
            return System.Threading.Interlocked.Decrement(ref _hopCount);
        }

        public void AddHeader(IMessageHeader header)
        {
            _headers.Add(header);
        }

        public void RemoveHeader(IMessageHeader header)
        {
            _headers.Remove(header);
        }

        /// <summary>
        /// Get userpart of sender sipuri.
        /// </summary>
        /// <returns></returns>
        public string GetSenderID()
        {
            return MessageHelper.GetUserID(Sender);
        }

        /// <summary>
        /// Get userpart of recipient sipuri.
        /// </summary>
        /// <returns></returns>
        public string GetRecipientID()
        {
            return MessageHelper.GetUserID(Recipient);
        }

        public virtual Message Clone()
        {
            // The clone keeps the same ID and is handed the same header list, so AddHeader on the
            // clone also changes this message's headers.
            var message = new Message(ID, Source, Sender, Recipient, Content, ContentType, HopCount, _headers) {MessageType = MessageType};
            return message;
        }

        public virtual Message CloneAndModify(string sender, string recipient, string content)
        {
            var m = Clone();
            m.MessageType = MessageType;
            // A null argument keeps the cloned value; pass a value only for the fields to change.
            if (sender != null) m.Sender = sender;
            if (recipient != null) m.Recipient = recipient;
            if (content != null) m.Content = content;
            return m;
        }



        public override bool Equals(object obj)
        {
            var other = obj as Message;
            if (other == null) return false;
            if (ID != other.ID) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Must match Equals, which compares only ID.
            return ID.GetHashCode();
        }
    }

    public static class MessageEx
    {
        public static Message ToMessage(this InstantMessage e, IExtensionBase extension)
        {
            // Adds the "sip:" prefix to sender and recipient, so the InstantMessage values are
            // expected without a scheme.
            var message = new Message(e.ID, extension, "sip:" + e.Sender, "sip:" + e.Recipient, e.Content, e.ContentType);
            return message;
        }
    }
}
