/*
 * Marks objects that expose a register manager.
 */
namespace Ozeki.VoIP
{
    public interface ICanRegister
    {
        IRegisterManager Register { get; }
    }
}
