/*
 * Merges the PBX client, extension, user-agent, configuration and registration contracts into one
 * type, adding only Close.
 */
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISIPClientExtension : IPBXSIPClient, IExtensionBase, IUserAgentInstance, ISIPClientCommon, ISIPClient, ISIPClientConfigurable, ICanRegister
    {
        void Close();
    }
}
