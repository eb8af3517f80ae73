/*
 * Shares one IMedia among several owners and starts or stops it by counting start requests. Owners
 * are identified by type name plus hash code. Start records the owner's request and starts the
 * media only on the first request; Stop removes the request and stops the media once none remain.
 * Owners are held through WeakReference, and each Stop also releases the requests of registered
 * owners that have been garbage collected, which can stop the media.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Media {
    internal class MediaManagedEntity : IDisposable {
        private readonly IMedia _media;
        private readonly Dictionary<string, WeakReference> _ownersById = new Dictionary<string, WeakReference>();
        private readonly List<string> _startRequests = new List<string>();
        bool _isStarted;

        public int OwnerCount { get { return _ownersById.Count; } }

        #region public

        public MediaManagedEntity(IMedia media) {
            _media = media;
        }

        public void RegisterOwner(object owner) {
            var id = GetOwnerId(owner);
            if (_ownersById.ContainsKey(id)) {
                return;
            }
            _ownersById.Add(id, new WeakReference(owner));
        }
        public void RemoveOwner(object owner) {
            Stop(owner);
            var id = GetOwnerId(owner);
            _ownersById.Remove(id);
        }

        public void Start(object owner) {
            var id = GetOwnerId(owner);
            // A repeated Start from the same owner is ignored, so a single Stop from it releases
            // its request.
            if (_startRequests.Contains(id)) {
                return;
            }
            _startRequests.Add(id);
            if (_isStarted) {
                return;
            }
            _media.Start();
            _isStarted = true;
        }
        public void Stop(object owner) {
            var id = GetOwnerId(owner);
            stop(id);
            removeGarbageCollectedOwners();
        }
        #endregion public

        #region private
        void stop(string ownerId) {
            if (!_startRequests.Contains(ownerId)) {
                return;
            }
            _startRequests.Remove(ownerId);
            if (_startRequests.Count > 0) {
                return;
            }
            _media.Stop();
            _isStarted = false;
        }
        /// <summary>
        /// Only owners added through RegisterOwner are swept, so a start request from an owner that
        /// was never registered stays until that owner calls Stop.
        /// </summary>
        void removeGarbageCollectedOwners() {
            var removable = new List<String>();
            foreach (var pair in _ownersById) {
                if (!pair.Value.IsAlive) {
                    removable.Add(pair.Key);
                }
            }

            foreach (var id in removable) {
                stop(id);
                _ownersById.Remove(id);
            }
        }

        /// <summary>
        /// Clears state and disposes the media if it is IDisposable, without calling Stop on it.
        /// </summary>
        public void Dispose() {
            _startRequests.Clear();
            _ownersById.Clear();

            var media = _media as IDisposable;
            if (media != null) {
                media.Dispose();
            }
        }

        /// <summary>
        /// Two different owners of the same type with equal hash codes get the same id and count as
        /// one.
        /// </summary>
        static string GetOwnerId(object owner) {
            return owner.GetType().FullName + ";" + owner.GetHashCode().ToString();
        }
        #endregion private
    }
}
