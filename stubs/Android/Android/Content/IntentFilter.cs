// Stand-in for the Android API: Android.Content.IntentFilter, matching on the action only.
using System.Collections.Generic;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        internal bool HasAction(string action)
        {
            return action != null && _actions.Contains(action);
        }
    }
}
