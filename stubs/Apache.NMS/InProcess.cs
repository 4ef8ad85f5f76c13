// Stand-in for an NMS provider: an in-process broker whose named queues hold messages until a consumer takes them.
using System;
using System.Collections.Concurrent;

namespace Apache.NMS.InProcess
{
    /// <summary>The broker: every connection made by one factory shares its queues.</summary>
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly ConcurrentDictionary<string, BlockingCollection<IMessage>> queues = new ConcurrentDictionary<string, BlockingCollection<IMessage>>();

        /// <summary>
        /// Connections in this stub need no Start, and a consumer receives as soon as a message is
        /// queued. An NMS connection delivers to consumers only after Start is called.
        /// </summary>
        public IConnection CreateConnection()
        {
            return new Connection(this);
        }

        internal BlockingCollection<IMessage> Queue(string name)
        {
            return queues.GetOrAdd(name, n => new BlockingCollection<IMessage>());
        }
    }

    internal class Connection : IConnection
    {
        private readonly ConnectionFactory broker;

        public Connection(ConnectionFactory broker)
        {
            this.broker = broker;
        }

        public ISession CreateSession()
        {
            return new Session(broker);
        }
    }

    internal class Session : ISession
    {
        private readonly ConnectionFactory broker;

        public Session(ConnectionFactory broker)
        {
            this.broker = broker;
        }

        public IQueue GetQueue(string name)
        {
            return new Queue(name);
        }

        public IMessageProducer CreateProducer(IDestination destination)
        {
            return new MessageProducer(broker.Queue(((Queue)destination).QueueName));
        }

        public IMessageConsumer CreateConsumer(IDestination destination)
        {
            return new MessageConsumer(broker.Queue(((Queue)destination).QueueName));
        }

        public IBytesMessage CreateBytesMessage(byte[] body)
        {
            return new BytesMessage(body);
        }
    }

    internal class Queue : IQueue
    {
        public Queue(string name)
        {
            QueueName = name;
        }

        public string QueueName { get; private set; }
    }

    internal class MessageProducer : IMessageProducer
    {
        private readonly BlockingCollection<IMessage> queue;

        public MessageProducer(BlockingCollection<IMessage> queue)
        {
            this.queue = queue;
        }

        public void Send(IMessage message)
        {
            queue.Add(message);
        }
    }

    internal class MessageConsumer : IMessageConsumer
    {
        private readonly BlockingCollection<IMessage> queue;

        public MessageConsumer(BlockingCollection<IMessage> queue)
        {
            this.queue = queue;
        }

        public IMessage Receive(TimeSpan timeout)
        {
            IMessage message;
            return queue.TryTake(out message, timeout) ? message : null;
        }
    }

    internal class BytesMessage : IBytesMessage
    {
        public BytesMessage(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; private set; }
    }
}
