using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Provides data for the Messaging.MessageReceived event
    /// </summary>

    public class Message : EventArgs
    {
        /// <summary>
        /// Same default as the hop count the shorter constructors pass.
        /// </summary>
        int _hopCount = 10;

        List<IMessageHeader> _headers = new List<IMessageHeader>();

        public IExtensionBase Source { get; protected set; }


        /// <summary>
        /// Returns the unique identifier of the message. You can use this string to identify individual messages.
        /// </summary>
        public string ID { get; protected set; }

        /// <summary>
        /// Gets the name of the user who sent the message. It can be used when responding to the message. To get the List of received messages call the GetMessages() function.
        /// </summary>
        public string Sender { get; protected set; }

        /// <summary>
        /// Returns the name or extension (username) of the message's recipient.
        /// </summary>
        public string Recipient { get; protected set; }

        /// <summary>
        /// Returns the type of the message as specified in the MessageType property. This value can be used when sending messages and is not directly interpreted by C# SDK.
        /// </summary>
        public string MessageType { get; set; }


        /// <summary>
        /// Gives back the contents of the message.
        /// </summary>
        public string Content { get; protected set; }

        /// <summary>
        /// Gives back the content type of the mesage. You can change the content type when building a message---it takes a string parameter in the constructor.
        /// </summary>
        public string ContentType { get; protected set; }

        /// <summary>
        /// Hop count of the message.
        /// </summary>
        public int HopCount
        {
            get { return _hopCount; }
        }

        /// <summary>
        /// Returns the message headers.
        /// </summary>
        public IEnumerable<IMessageHeader> Headers
        {
            // The read-only wrapper stops callers from adding through this property. Changes made
            // with AddHeader and RemoveHeader still show through it.
            get { return _headers.AsReadOnly(); }
        }

        /// <summary>
        /// Builds up the message object from the sender, recipient, message type and content values.
        /// </summary>
        /// <param name="source">The source extension sending the message.</param>
        /// <param name="recipient">Name of the recipient of the message presented as a string</param>
        /// <param name="content">The body of the message as a string</param>
        public Message(IExtensionBase source, string recipient, string content)
        {
            // source must not be null, because its ExtensionID becomes the sender. Every other
            // constructor also ends up running this one.
            ID = UniqueIdGenerator.GenerateId();
            Source = source;
            Sender = source.ExtensionID;
            Recipient = recipient;
            Content = content;
            ContentType = "text/plain";
            MessageType = "Message";
        }

        /// <summary>
        /// Builds up the message object from the sender, recipient, message type and content values.
        /// </summary>
        /// <param name="source">The source extension sending the message.</param>
        /// <param name="recipient">Name of the recipient of the message presented as a string</param>
        /// <param name="content">The body of the message as a string</param>
        ///<param name="contentType">Content type of the message</param>
        public Message(IExtensionBase source, string recipient, string content, string contentType)
            :
            this(source, source.ExtensionID, recipient, content, contentType, 10)
        {
        }

        /// <summary>
        /// Builds up the message object from the sender, recipient, message type and content values.
        /// </summary>
        /// <param name="source">The source extension sending the message.</param>
        /// <param name="sender">Sender of the message</param>
        /// <param name="recipient">Name of the recipient of the message presented as a string</param>
        /// <param name="content">The body of the message as a string</param>
        ///<param name="contentType">Content type of the message</param>
        public Message(IExtensionBase source, string sender, string recipient, string content, string contentType)
            :
            this(source, sender, recipient, content, contentType, 10)
        {
        }


        /// <summary>
        /// Creates a message with parameters for: sender, recipient, content and MIMEType
        /// </summary>
        /// <param name="source">The source extension sending the message.</param>
        /// <param name="sender">Sender of the message (The extension that sends the message)</param>
        /// <param name="recipient">Recipient of the message</param>
        /// <param name="content">Content of the message as string</param>
        /// <param name="contentType">Content type of the message</param>
        public Message(IExtensionBase source, string sender, string recipient, string content, MimeType contentType)
            :
            this(source, sender, recipient, content, MimeTypeEx.AsString(contentType), 10)
        {
        }


        /// <summary>
        /// Builds up the message object from the sender, recipient, message type, content and the hop count values.
        /// </summary>
        /// <param name="source">The source extension sending the message.</param>
        /// <param name="sender">Sender of the message</param>
        /// <param name="recipient">Name of the recipient of the message presented as a string</param>
        /// <param name="content">The body of the message as a string</param>
        ///<param name="contentType">Content type of the message</param>
        ///<param name="hopCount">Value of the message's hop count</param>
        public Message(IExtensionBase source, string sender, string recipient, string content, string contentType, int hopCount)
            : this(source, sender, recipient, content, contentType, hopCount, null)
        {
        }


        /// <summary>
        /// Same as the constructor below, but with a freshly generated ID.
        /// </summary>
        public Message(IExtensionBase source, string sender, string recipient, string content, string contentType, int hopCount, List<IMessageHeader> headers)
            : this(UniqueIdGenerator.GenerateId(), source, sender, recipient, content, contentType, hopCount, headers)
        {
        }
        /// <summary>
        /// Builds up the message object from the sender, recipient, message type and content values.
        /// </summary>
        /// <param name="id">The id of the message object</param>        
        /// <param name="source">The source extension sending the message.</param>
        /// <param name="sender">Sender of the message</param>
        /// <param name="recipient">Name of the recipient of the message presented as a string</param>
        /// <param name="content">The body of the message as a string</param>
        ///<param name="contentType">Content type of the message</param>
        /// <param name="hopCount">Value of the message's hop count</param>
        /// <param name="headers">Headers of the message</param>
        public Message(string id, IExtensionBase source, string sender, string recipient, string content, string contentType, int hopCount = 10, List<IMessageHeader> headers = null)
            : this(source, recipient, content)
        {
            // The chained constructor has already generated an ID and read source.ExtensionID, and
            // those values are overwritten here. source must therefore be non-null even when
            // sender is given. MessageType keeps the "Message" default set there.
            ID = id;
            Sender = sender;
            Recipient = recipient;
            Content = content;
            ContentType = contentType;
            _hopCount = hopCount;
            // The list is kept by reference, not copied, so later changes to the caller's list
            // show in this message.
            _headers = headers;
            if (headers == null)
            {
                _headers = new List<IMessageHeader>();
            }
        }

        /// <summary>
        /// Decrements the hop count by one and returns this value.
        /// </summary>
        public int DecrementHopCount()
        {
            // Atomic, so concurrent decrements each take effect. Returns the new value, so 10
            // becomes 9, and nothing stops it going below zero.
            return System.Threading.Interlocked.Decrement(ref _hopCount);
        }

        /// <summary>
        /// Adds a new header to the message headers
        /// </summary>
        public void AddHeader(IMessageHeader header)
        {
            _headers.Add(header);
        }

        /// <summary>
        /// Removes a message header from the list of the message headers.
        /// </summary>
        public void RemoveHeader(IMessageHeader header)
        {
            _headers.Remove(header);
        }

        /// <summary>
        /// Returns the ID of the sender
        /// </summary>
        public string GetSenderID()
        {
            return MessageHelper.GetUserID(Sender);
        }

        /// <summary>
        /// Returns the ID of the recipient
        /// </summary>
        public string GetRecipientID()
        {
            return MessageHelper.GetUserID(Recipient);
        }

        /// <summary>
        /// Creates a clone of the message.
        /// </summary>
        public virtual Message Clone()
        {
            // Passing _headers makes the clone share the same header list. A header added to or
            // removed from either message shows in both.
            return new Message(ID, Source, Sender, Recipient, Content, ContentType, HopCount, _headers)
            {
                MessageType = this.MessageType
            };
        }

        /// <summary>
        /// Creates a clone of the actual message and modifies(if they are not null) its sender (if wanted), recipient (if wanted) and message content (if wanted.)
        /// </summary>
        public virtual Message CloneAndModify(string sender, string recipient, string content)
        {
            Message message = Clone();
            message.MessageType = this.MessageType;
            // A null argument keeps the original value, while an empty string replaces it.
            if (sender != null)
                message.Sender = sender;
            if (recipient != null)
                message.Recipient = recipient;
            if (content != null)
                message.Content = content;
            return message;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            // Equality rests on ID alone, so a clone or a CloneAndModify result equals its
            // original even with a different sender, recipient or content.
            Message otherMessage = obj as Message;
            if (otherMessage == null)
            {
                return false;
            }

            if (ID != otherMessage.ID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Ozeki.VoIP.Message"/>.</returns>
        public override int GetHashCode()
        {
            // Matches Equals by hashing only the ID. A null ID given to the id constructor makes
            // this throw.
            return ID.GetHashCode();
        }
    }

    public static class MessageEx
    {
        public static Message ToMessage(this InstantMessage e, IExtensionBase extension)
        {
            // Adds a "sip:" prefix to both addresses, so a sender of "1001" becomes "sip:1001".
            // Hop count takes the default 10, and the header list starts empty.
            return new Message(e.ID, extension, "sip:" + e.Sender, "sip:" + e.Recipient, e.Content, e.ContentType);
        }
    }
}
