using System;

namespace Ozeki.Network
{
    /// <summary>
    /// An exception used in the STUN/TURN calsses.
    /// </summary>
    [Serializable]
    class StunMessageException : Exception
    {
        /// <summary>
        /// The Parse method catches this exception itself, so it never reaches a caller of Parse.
        /// </summary>
        public StunMessageException(string text)
            : base(text)
        {
        }
    }
}
