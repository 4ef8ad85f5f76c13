// Stand-in for Spring.NET's Spring.Messaging.Nms.Core.NmsTemplate: sends through an NMS connection factory.
using Apache.NMS;

namespace Spring.Messaging.Nms.Core
{
    public delegate IMessage MessageCreatorDelegate(ISession session);

    public class NmsTemplate
    {
        private IConnectionFactory connectionFactory;

        public NmsTemplate(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>Sends the message the delegate makes from a new session to the queue named destination.</summary>
        public void SendWithDelegate(string destination, MessageCreatorDelegate messageCreatorDelegate)
        {
            ISession session = connectionFactory.CreateConnection().CreateSession();
            IMessageProducer producer = session.CreateProducer(session.GetQueue(destination));
            producer.Send(messageCreatorDelegate(session));
        }
    }
}
