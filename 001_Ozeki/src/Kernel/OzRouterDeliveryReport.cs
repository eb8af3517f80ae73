using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The router's record of submitted messages: each entry ties a submitted part to the
    /// connection and the task it was sent for, so that its delivery report can be matched.
    /// </summary>
    public class OzRouterDeliveryReport
    {
        public static OzRouterDeliveryReport Instance { get; } = new OzRouterDeliveryReport();

        readonly Dictionary<string, (OzC Connection, OzMessageDeliveryTask Task, string Reference)> _entries =
            new Dictionary<string, (OzC, OzMessageDeliveryTask, string)>();

        public void CreateEntry(OzC connection, OzMessageDeliveryTask task, string partId, string reference)
        {
            lock (_entries)
                _entries[partId] = (connection, task, reference);
        }
    }
}
