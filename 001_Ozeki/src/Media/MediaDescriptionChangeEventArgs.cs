using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// This class implements the MediaDescriptionChangeEventArgs class (System.EventArgs subclass).
    /// It can be used to inform others about codec negotiation results. 
    /// </summary>
    public class MediaDescriptionChangeEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Contains the local media description used in the described media channel.
        /// </summary>
        public MediaDescription LocalMediaDescription { get; private set; }
        /// <summary>
        /// Contains the remote media description used in the described media channel.
        /// </summary>
        public MediaDescription RemoteMediaDescription { get; private set; }
        /// <summary>
        /// Contains the codec descriptions  agreed upon SDP negotiation.
        /// </summary>
        public IEnumerable<CodecDescription> CodecDescriptions { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="local">Local media description object.</param>
        /// <param name="remote">Remote media description object.</param>
        /// <param name="codecDescriptions">Description of negotiated codecs.</param>
        public MediaDescriptionChangeEventArgs(MediaDescription local, MediaDescription remote, IEnumerable<CodecDescription> codecDescriptions)
        {
            this.LocalMediaDescription = local;
            this.RemoteMediaDescription = remote;
            // The collections are stored as passed, without copying.
            this.CodecDescriptions = codecDescriptions;
        }
        #endregion
    }
}
