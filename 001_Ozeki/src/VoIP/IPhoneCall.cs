/*
 * Ties a call to its phone line, and lets other objects attach to and detach from a call.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;

    public interface IPhoneCall : ICall
    {
        IPhoneLine PhoneLine { get; }
    }

    public interface IPhoneCallAttachable
    {
        void AttachToCall(IOzPhoneCall call);
        void Detach();
    }
}
