using Ozeki.Common;

namespace Ozeki
{
    /// <summary>
    /// Process-wide singleton. Its only other member is a compile-time constant.
    /// </summary>
    [OzA_NiceTypeName("DalveNex")]
    public class OzFeatureDalveNex
    {
        //Summary: Set log SIP packets to true else false
        public const bool LogSIPPackets = true;

        //Summary: Stores singleton instance
        private static OzFeatureDalveNex _instance;
        /// <summary>
        /// Double-checked locking. The first null test skips the lock once the instance exists, and
        /// the second stops two threads that both passed the first test from each creating an
        /// instance.
        /// </summary>
        public static OzFeatureDalveNex Instance {
            get {
                if (_instance == null) {
                    lock(_sync) {
                        if (_instance == null) {
                            _instance = new OzFeatureDalveNex();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Private so Instance is the only way to get an object.
        /// </summary>
        private OzFeatureDalveNex() { }
        //Summary: Object is used to synchronize creation of the singleton instance on multiple threads
        private static readonly object _sync = new object();
    }
}
