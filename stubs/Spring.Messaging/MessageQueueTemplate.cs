// Stand-in for Spring.NET's Spring.Messaging.Core.MessageQueueTemplate: sends through System.Messaging.
using System.Messaging;

namespace Spring.Messaging.Core
{
    public class MessageQueueTemplate
    {
        /// <summary>Sends to the local private queue of that name, .\private$\name.</summary>
        public void Send(string messageQueueName, Message message)
        {
            using (MessageQueue queue = new MessageQueue(@".\private$\" + messageQueueName))
            {
                queue.Send(message);
            }
        }
    }
}
