namespace Ozeki.VoIP
{
    using System;
    using System.Threading;

    /// <summary>
    /// Implementation of the IIDFactory interface used to create unique IDs.
    /// </summary>
    public class SIPIDFactory : IIDFactory
    {
        #region IIDFactory members
        /// <summary>
        /// Creates From tag parameter.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>From tag parameter.</returns>
        public string CreateFromTag()
        {
            // From and To tags are 8 random characters; uniqueness rests on the randomness of
            // ozStrings.RandomString.
            return ozStrings.RandomString(8);
        }
        /// <summary>
        /// Creates To tag parameter.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>To tag parameter.</returns>
        public string CreateToTag()
        {
            return ozStrings.RandomString(8);
        }
        /// <summary>
        /// Creates Call-ID header value.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>Call-ID header value.</returns>
        public string CreateCallID()
        {
            // Call-IDs use 50 random characters because they must be unique across calls.
            return ozStrings.RandomString(50);
        }
        /// <summary>
        /// Creates Branch parameter.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>Branch parameter.</returns>
        public string CreateBranch()
        {
            // A GUID string makes each branch value unique per transaction.
            return Guid.NewGuid().ToString();
        }
        #endregion 
    }

    /// <summary>
    /// Implementation of the IIDFactory interface used to create minimal unique IDS.
    /// </summary>
    public class TestIDFactory : IIDFactory
    {
        int fromTag;
        int toTag;
        int callId;
        int branch;

        /// <summary>
        /// TestIDFactory constructor.
        /// </summary>
        public TestIDFactory()
        {
            fromTag = 0;
            toTag = 0;
            callId = 0;
            branch = 0;
        }
        #region IIDFactory members
        /// <summary>
        /// Creates From tag parameter.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>From tag parameter.</returns>
        public string CreateFromTag()
        {
            // Interlocked.Increment keeps the counters unique under concurrent calls; the first
            // value returned is 1.
            return "from-tag-" + Interlocked.Increment(ref fromTag).ToString();
        }
        /// <summary>
        /// Creates To tag parameter.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>To tag parameter.</returns>
        public string CreateToTag()
        {
            return "to-tag-" + Interlocked.Increment(ref toTag).ToString();
        }
        /// <summary>
        /// Creates Call-ID header value.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>Call-ID header value.</returns>
        public string CreateCallID()
        {
            return "call-id-" + Interlocked.Increment(ref callId).ToString();
        }
        /// <summary>
        /// Creates Branch parameter.
        /// </summary>
        /// <seealso cref="IIDFactory"/>
        /// <returns>Branch parameter.</returns>
        public string CreateBranch()
        {
            return "branch-" + Interlocked.Increment(ref branch).ToString();
        }
        #endregion 
    }
}
