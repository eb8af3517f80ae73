/*
 * Base class that holds the SIP call a manager works on.
 */
namespace Ozeki.VoIP
{
    public class BaseCallManager
    {
        protected IInternalSIPCall Call { get; private set; }

        public BaseCallManager(IInternalSIPCall args)
        {
            Call = args;
        }
    }
}
