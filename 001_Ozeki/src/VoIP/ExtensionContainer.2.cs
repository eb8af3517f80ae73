using System;
using System.Collections.Generic;
using Ozeki.Media;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Inside class that is able to store all the ExtensionInstances added to the Framework.
    /// Since you can add SIP extensions to the framework in threads, a dictionay is used as storage.
    /// </summary>
    internal class ExtensionContainer : IExtensionContainer
    {
        /// <summary>
        /// Keyed by ExtensionID; one extension per ID, and a second add with the same ID is
        /// refused.
        /// </summary>
        private Dictionary<string, IExtensionBase> _extensions;
        private object _lockObj;
        public ExtensionContainer()
        {
            _lockObj = new Object();
            _extensions = new Dictionary<string, IExtensionBase>();
        }
        public event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionAdded;
        public event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionRemoved;

        /// <summary>
        /// Add an extension to the framework thats in the extensionlist container.
        /// </summary>
        /// <param name="extension">Predefined SIPExtension.</param>
        public bool TryAddExtension(IExtensionBase extension)
        {
            var key = extension.ExtensionID;

            lock (_lockObj)
            {
                if (!_extensions.ContainsKey(key))
                {
                    _extensions.Add(key, extension);
                    // Raised while the lock is held, so handlers that call back into this
                    // container on another thread will block.
                    OnExtensionAdded(extension);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Check and try to remove the SIPExtension from the extensionlist container.
        /// </summary>
        /// <param name="extension">Added SIPExtension object.</param>
        public bool TryRemoveExtension(IExtensionBase extension)
        {
            var key = extension.ExtensionID;

            lock (_lockObj)
            {
                var success = _extensions.Remove(key);

                if (success)
                {
                    OnExtensionRemoved(extension);
                }                

                return success;
            }            
        }

        /// <summary>
        /// Removes only when the stored instance equals the given one, so a different extension
        /// that reuses the ID stays registered.
        /// </summary>
        public bool TryRemoveSIPExtension(ISIPExtension extension)
        {
            lock(_lockObj)
            {
                // Re-entering the lock from GetExtension and TryRemoveExtension is allowed because
                // Monitor locks are reentrant on the same thread.
                var expectedExt = this.GetExtension(extension.ExtensionID);

                if(expectedExt == null)
                    return false;

                if (!extension.Equals(expectedExt)) return false;

                return TryRemoveExtension(extension);
            }
        }

        /// <summary>
        /// Returns an SIPExtension from the Container by its username.
        /// </summary>
        /// <param name="userName">Username stored in the sipextension object.</param>
        public IExtensionBase GetExtension(string userName)
        {
            lock (_lockObj)
            {
                IExtensionBase extension;
                _extensions.TryGetValue(userName, out extension);
                return extension;
            }
        }

        /// <summary>
        /// Return the list of all the registered SIPExtensions from the Container.
        /// </summary>
        public List<IExtensionBase> GetExtensions()
        {
            lock (_lockObj)
            {
                // Returns a snapshot copy, so callers may enumerate it without holding the lock.
                return _extensions.Values.ToList();
            }
        }

        public bool Contains(ISIPExtension extension)
        {
            lock (_lockObj)
            {
                return _extensions.ContainsKey(extension.ExtensionID);
            }
        }

        private void OnExtensionAdded(IExtensionBase extension)
        {
            var handler = this.ExtensionAdded;
            if (handler != null)
                handler(this, new VoIPEventArgs<IExtensionBase>(extension));
        }
        private void OnExtensionRemoved(IExtensionBase extension)
        {
            var handler = this.ExtensionRemoved;
            if (handler != null)
                handler(this, new VoIPEventArgs<IExtensionBase>(extension));
        }

        /// <summary>
        /// Swaps in a new dictionary without raising ExtensionRemoved for the extensions that are
        /// dropped.
        /// </summary>
        public void Clear()
        {
            lock (_lockObj)
            {
                _extensions = new Dictionary<string, IExtensionBase>();
            }
        }
    }
}
