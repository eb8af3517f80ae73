using System;

namespace Ozeki
{
    /// <summary>
    /// A message on its way to one recipient.
    /// </summary>
    public class OzMessageDeliveryTask
    {
        public string ID { get; } = Guid.NewGuid().ToString("N");
        public OzMessage Message { get; }
        public string To { get; }

        public OzMessageDeliveryTask(OzMessage message, string to)
        {
            Message = message;
            To = to;
        }
    }
}
