using System.Threading;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Class that generates the transmitted messages cseq.
    /// </summary>
    public class CSequencer
    {
        int _cSeq;
        /// <summary>
        /// CSequencer constructor
        /// </summary>
        /// <param name="initialCSeq"></param>
        public CSequencer(int initialCSeq = 0)
        {
            _cSeq = initialCSeq;
        }
        /// <summary>
        /// Increments and returns the new CSeq.
        /// </summary>
        /// <returns>new CSeq value</returns>
        public int GetNextCSeq()
        {
            // The counter is incremented atomically, so each thread gets a different value. A new
            // sequencer gives 1 first, or initialCSeq + 1 if a start value is given.
            return Interlocked.Increment(ref _cSeq);
        }

        /// <summary>
        /// Reset the cseq
        /// </summary>
        public void Reset()
        {
            // Reset always sets the counter to 0, even if the constructor used another start
            // value.
            Interlocked.Exchange(ref _cSeq, 0);
        }
    }
}
