/*
 * Groups settable call filter, extension status checker and transfer filter hooks.
 */
namespace Ozeki.VoIP
{
    public interface ICallManagerExtensions
    {
        ICallFilter CallFilter { get; set; }
        IExtensionStatusChecker ExtensionStatusChecker { get; set; }
        ITransferFilter TransferFilter { get; set; }
    }
}
