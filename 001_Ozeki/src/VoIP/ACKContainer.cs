using System.Collections.Concurrent;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Stores INVITE requests and their ACKs keyed by CSeq number
    /// </summary>
    public class ACKContainer
    {
        private const int LogCode = 31502;

        private ConcurrentDictionary<int, ACKContainerValue> _messageContainer;
        private ILog _logger;

        /// <summary>
        /// Creates a new, empty container
        /// </summary>
        /// <param name="loggerName">Name of the parent logger</param>
        public ACKContainer(string loggerName)
        {
            this._messageContainer = new ConcurrentDictionary<int, ACKContainerValue>();
            this._logger = LogManager.GetLogger(loggerName + ".Container");
        }

        /// <summary>
        /// Adds an INVITE to the container, keyed by its CSeq number
        /// </summary>
        /// <returns>True if added, false if the key already exists</returns>
        public bool Add(string callID, int cSeq, Request invite)
        {
            LogManager.LogWithCode(this._logger, LogCode, string.Format("Adding item. CSeq:{0}, CallID:{1}, Invite:{2}", cSeq, callID, invite.CSeq.Value));
            var value = new ACKContainerValue(callID, cSeq, invite);
            // The key is the INVITE's own CSeq, not the cSeq argument; that argument is stored as
            // OtherCSeq and matched only by GetInvite.
            return this._messageContainer.TryAdd(invite.CSeq.Value, value);
        }

        /// <summary>
        /// Gets the item with the given CSeq number
        /// </summary>
        /// <returns>The item if found; otherwise null</returns>
        public ACKContainerValue Get(int cSeq)
        {
            ACKContainerValue value;
            this._messageContainer.TryGetValue(cSeq, out value);
            if (value == null)
            {
                LogManager.LogWithCode(this._logger, LogCode, string.Format("Cannot get item. CSeq:{0}", cSeq));
            }

            return value;
        }

        /// <summary>
        /// Gets the item stored for the other side's Call-ID and CSeq number
        /// </summary>
        /// <returns>The item if found; otherwise null</returns>
        public ACKContainerValue GetInvite(string callID, int cSeq)
        {
            // This is a linear search over all entries, because the other side's Call-ID and CSeq
            // are not keys.
            foreach (ACKContainerValue value in this._messageContainer.Values)
            {
                if (value.OtherCallID == callID && value.OtherCSeq == cSeq)
                {
                    return value;
                }
            }

            LogManager.LogWithCode(this._logger, LogCode, string.Format("Cannot get INVITE. CSeq:{0}, CallID:{1}", cSeq, callID));
            return null;
        }

        /// <summary>
        /// Sets the ACK of the item with the given CSeq number
        /// </summary>
        public void SetAck(int cSeq, Request ack)
        {
            ACKContainerValue value = this.Get(cSeq);
            if (value == null)
            {
                // If no INVITE is stored for this CSeq, the ACK is not kept.
                return;
            }

            value.ACK = ack;
            LogManager.LogWithCode(this._logger, LogCode, string.Format("Setting ACK. CSeq:{0}", cSeq));
        }

        /// <summary>
        /// Removes the item with the given CSeq number
        /// </summary>
        public bool Remove(int cSeq)
        {
            ACKContainerValue value;
            return this.Remove(cSeq, out value);
        }

        /// <summary>
        /// Removes and returns the item with the given CSeq number
        /// </summary>
        public bool Remove(int cSeq, out ACKContainerValue value)
        {
            LogManager.LogWithCode(this._logger, LogCode, string.Format("Removing item. CSeq:{0}", cSeq));
            return this._messageContainer.TryRemove(cSeq, out value);
        }

        /// <summary>
        /// Replaces the INVITE with its authenticated copy
        /// </summary>
        public void Replace(Request oldRequest, Request authedRequest)
        {
            LogManager.LogWithCode(this._logger, LogCode, string.Format("Replacing item. OldCSeq:{0}, NewCSeq:{1}", oldRequest.CSeq.Value, authedRequest.CSeq.Value));
            ACKContainerValue value;
            // The entry moves to the new CSeq key, because the authenticated INVITE carries a
            // higher CSeq. If nothing was stored under the old CSeq, nothing is added.
            this.Remove(oldRequest.CSeq.Value, out value);
            if (value != null)
            {
                value.Invite = authedRequest;
                this._messageContainer.TryAdd(authedRequest.CSeq.Value, value);
            }
        }
    }

    /// <summary>
    /// An INVITE and its ACK stored in the <see cref="ACKContainer"/>
    /// </summary>
    public class ACKContainerValue
    {
        /// <summary>
        /// The INVITE request
        /// </summary>
        public Request Invite { get; set; }

        /// <summary>
        /// The ACK request
        /// </summary>
        public Request ACK { get; set; }

        /// <summary>
        /// The Call-ID of the other side
        /// </summary>
        public string OtherCallID { get; private set; }

        /// <summary>
        /// The CSeq number of the other side
        /// </summary>
        public int OtherCSeq { get; private set; }

        /// <summary>
        /// Creates a new item
        /// </summary>
        public ACKContainerValue(string callID, int cSeq, Request invite)
        {
            this.OtherCallID = callID;
            this.OtherCSeq = cSeq;
            this.Invite = invite;
        }
    }
}
