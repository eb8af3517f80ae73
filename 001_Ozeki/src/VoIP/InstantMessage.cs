/*
 * Carries one instant message (id, sender, recipient, body and MIME type) as event data. Every
 * constructor funnels into the five-argument one, which fills in a generated id, an empty body and
 * a "text/plain" type when those are missing. IsValid is the check that InstantMessageUAC runs
 * before building a request. Clone and the Modify extension build fresh instances that keep the
 * same id. Equality compares only id, sender and recipient, so two messages with different bodies
 * can still be equal.
 */
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a text data type message.
    /// </summary>
    public sealed class InstantMessage : EventArgs
    {
        #region Public properties

        public string ID { get; private set; }

        public string Sender { get; protected set; }
        public string Recipient { get; private set; }

        public string Content { get; set; }
        public string ContentType { get; set; }

        #endregion

        #region Constructor

        public InstantMessage( string recipient,
            string content )
            :
            this( /*id*/ null, /*sender*/ null, recipient, content, null )
        {
        }

        public InstantMessage( string recipient,
            string content,
            string contentType)
            :
            this(/*Id*/ null,
                 /*Sender*/ null,
                 recipient,
                 content,
                 contentType)
        {
        }

        public InstantMessage(
            string sender,
            string recipient,
            string content,
            string contentType)
            :
            this(
            /*id*/ null,
            sender,
            recipient,
            content,
            contentType)
        {
        }

        public InstantMessage(
            string id,
            string sender,
            string recipient,
            string content,
            string contentType )
        {
            // A null id is replaced by a generated one, so every instance has an id; Clone and
            // Modify pass the existing id through, which keeps a copy equal to its source under
            // Equals as long as the sender is unchanged.
            this.ID = id ?? UniqueIdGenerator.GenerateId();
            this.Sender = sender;
            this.Recipient = recipient;
            this.Content = content;
            // Null content becomes an empty string, so Content is never null after construction,
            // but IsValid still rejects it as empty.
            if (content == null)
            {
                this.Content = "";
            }
            this.ContentType = contentType;
            // Both null and empty types fall back to "text/plain", so ContentType is never empty
            // right after construction; only the public setter can empty it later.
            if ( string.IsNullOrEmpty( this.ContentType ) )
            {
                this.ContentType = "text/plain";
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Returns false when any of the four text fields is null or empty. The constructors that
        /// take no sender leave Sender null, so such a message fails here until a sender is
        /// supplied, for example through Modify.
        /// </summary>
        internal bool IsValid()
        {
            if ( string.IsNullOrEmpty( this.Sender ) )
                return false;
            if ( string.IsNullOrEmpty( this.Recipient ) )
                return false;
            if ( string.IsNullOrEmpty( this.Content ) )
                return false;
            if ( string.IsNullOrEmpty( this.ContentType ) )
                return false;
            return true;
        }
        #endregion

        #region Public methods

        public InstantMessage Clone()
        {
            return new InstantMessage(
                this.ID,
                this.Sender,
                this.Recipient,
                this.Content,
                this.ContentType );
        }

        /// <summary>
        /// Content and ContentType are not compared, so messages that differ only in body or type
        /// count as equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            var other = obj as InstantMessage;
            if (other == null)
                return false;
            if (this.ID != other.ID)
                return false;
            if (this.Sender != other.Sender)
                return false;
            if (this.Recipient != other.Recipient)
                return false;
            return true;
        }

        /// <summary>
        /// Hashes only ID, which stays consistent with Equals because equal messages share an ID;
        /// ID is never null after construction, so this does not throw.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Extension methods for the InstantMessage structure.
    /// </summary>
    public static class ExInstantMessage
    {
        /// <summary>
        /// Create a new InstantMessage with the new sender address.
        /// </summary>
        /// <param name="message">The message to modify. The original message will not be changed.</param>
        /// <param name="sender">The new sender address.</param>
        public static InstantMessage Modify( InstantMessage message, string sender )
        {
            // Only the sender changes, and the id is kept, so the result still matches the
            // original in any lookup keyed by ID.
            return new InstantMessage(
                   message.ID,
                   sender,
                   message.Recipient,
                   message.Content,
                   message.ContentType );
        }
    }
}
