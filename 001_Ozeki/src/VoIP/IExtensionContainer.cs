/*
 * Holds extensions and lets them be looked up by user name. Add and remove are try-style calls
 * that return success flags, and events announce each change. SIP extensions have their own
 * removal method and membership check.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface IExtensionContainer
    {
        event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionAdded;
        event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionRemoved;
        
        bool TryAddExtension(IExtensionBase extension);
        bool TryRemoveExtension(IExtensionBase extension);
        bool TryRemoveSIPExtension(ISIPExtension extension);

        IExtensionBase GetExtension(string userName);

        List<IExtensionBase> GetExtensions();
        bool Contains(ISIPExtension extension);
        void Clear();
    }    
}
