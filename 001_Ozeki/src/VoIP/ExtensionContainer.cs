/*
 * Keeps registered extensions in a dictionary keyed by ExtensionID and raises ExtensionAdded or
 * ExtensionRemoved when an add or remove succeeds. Every read and write holds one lock object, so
 * lookups, snapshots and changes are serialized. Event handlers run on the caller's thread while
 * that lock is still held. Clear swaps in an empty dictionary without raising any event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class ExtensionContainer : IExtensionContainer
    {
        /// <summary>
        /// Keyed by ExtensionID, so at most one extension exists per ID.
        /// </summary>
        Dictionary<string, IExtensionBase> _extensions;
        object _lockObj;

        #region Constructor

        public ExtensionContainer()
        {
            _lockObj = new object();
            _extensions = new Dictionary<string, IExtensionBase>();
        }

        #endregion

        #region Events

        public event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionAdded;

        public event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionRemoved;

        #endregion

        #region Public Methods

        /// <summary>
        /// A duplicate ID leaves the stored extension in place and returns false without raising
        /// ExtensionAdded.
        /// </summary>
        public bool TryAddExtension(IExtensionBase extension)
        {
            var id = extension.ExtensionID;
            lock (_lockObj)
            {

                if (_extensions.ContainsKey(id) == false)
                {
                    _extensions.Add(id, extension);
                    OnExtensionAdded(extension);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Removal goes by ID only, so any extension with the same ExtensionID removes the stored
        /// one, and the event reports the argument rather than the stored instance.
        /// </summary>
        public bool TryRemoveExtension(IExtensionBase extension)
        {
            var id = extension.ExtensionID;
            lock (_lockObj)
            {
                var removed = _extensions.Remove(id);
                if (removed)
                {
                    OnExtensionRemoved(extension);
                }
                return removed;
            }
        }

        /// <summary>
        /// C# locks are reentrant, so the nested GetExtension and TryRemoveExtension calls take the
        /// same lock again, and the check and the removal happen as one step.
        /// </summary>
        public bool TryRemoveSIPExtension(ISIPExtension extension)
        {
            lock (_lockObj)
            {
                IExtensionBase found = GetExtension(extension.ExtensionID);
                if (found == null)
                    return false;

                // Only removes the stored entry when the given extension equals it, so a different
                // extension that merely reuses the ID is left registered.
                if (extension.Equals(found) == false)
                    return false;

                return TryRemoveExtension(extension);
            }
        }

        public IExtensionBase GetExtension(string userName)
        {
            lock (_lockObj)
            {
                IExtensionBase extension;
                _extensions.TryGetValue(userName, out extension);
                return extension;
            }
        }

        public List<IExtensionBase> GetExtensions()
        {
            lock (_lockObj)
            {
                // Returns a new list, so callers can iterate it while the container changes.
                return _extensions.Values.ToList();
            }
        }

        /// <summary>
        /// Retrieve whether the specified extension with the given ExtensionID is contained in the extension manager.
        /// </summary>
        public bool Contains(ISIPExtension extension)
        {
            lock (_lockObj)
            {
                return _extensions.ContainsKey(extension.ExtensionID);
            }
        }

        private void OnExtensionAdded(IExtensionBase extension)
        {
            var handler = ExtensionAdded;
            if (handler != null) handler(this, new VoIPEventArgs<IExtensionBase>(extension));
        }

        private void OnExtensionRemoved(IExtensionBase extension)
        {
            var handler = ExtensionRemoved;
            if (handler != null) handler(this, new VoIPEventArgs<IExtensionBase>(extension));
        }

        /// <summary>
        /// Replaces the dictionary instead of removing entries one by one, so ExtensionRemoved is
        /// not raised for anything cleared.
        /// </summary>
        public void Clear()
        {
            lock (_lockObj)
            {
                _extensions = new Dictionary<string, IExtensionBase>();
            }
        }

        #endregion
    }
}
