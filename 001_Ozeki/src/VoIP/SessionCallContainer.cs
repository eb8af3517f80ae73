/*
 * Holds the set of session calls and raises CallAdded or CallRemoved only when the set actually
 * changes. Adding a call already present, or removing an absent one, does nothing. Any exception,
 * including one thrown by an event handler, is swallowed.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class SessionCallContainer : ICallContainer
    {
        private HashSet<ISessionCall> _calls;
        /// <summary>
        /// Returns the set itself, so enumerating it while a call is added or removed throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<ISessionCall> Calls { get { return _calls; } }

        public event EventHandler<VoIPEventArgs<ISessionCall>> CallAdded;
        public event EventHandler<VoIPEventArgs<ISessionCall>> CallRemoved;

        public SessionCallContainer()
        {
            _calls = new HashSet<ISessionCall>();
        }

        public void AddSIPCall(ISessionCall call)
        {
            try
            {
                if (_calls.Add(call))
                {
                    OnCallAdded(call);
                }
            }
            catch (Exception)
            {
            }
        }

        public void RemoveSIPCall(ISessionCall call)
        {
            try
            {
                if (_calls.Remove(call))
                {
                    OnCallRemoved(call);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnCallAdded(ISessionCall call)
        {
            // The handler is read into a local first, so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            EventHandler<VoIPEventArgs<ISessionCall>> handler = CallAdded;
            if (handler != null)
                handler(this, new VoIPEventArgs<ISessionCall>(call));
        }

        private void OnCallRemoved(ISessionCall call)
        {
            EventHandler<VoIPEventArgs<ISessionCall>> handler = CallRemoved;
            if (handler != null)
                handler(this, new VoIPEventArgs<ISessionCall>(call));
        }
    }
}
