// Stand-in for Apache.NMS: the interfaces the producer, NmsTemplate and a consumer call.
using System;

namespace Apache.NMS
{
    public interface IConnectionFactory
    {
        IConnection CreateConnection();
    }

    public interface IConnection
    {
        ISession CreateSession();
    }

    public interface ISession
    {
        IQueue GetQueue(string name);

        IMessageProducer CreateProducer(IDestination destination);

        IMessageConsumer CreateConsumer(IDestination destination);

        IBytesMessage CreateBytesMessage(byte[] body);
    }

    public interface IDestination
    {
    }

    public interface IQueue : IDestination
    {
        string QueueName { get; }
    }

    public interface IMessageProducer
    {
        void Send(IMessage message);
    }

    public interface IMessageConsumer
    {
        /// <summary>The next message on the destination, or null when none came within the timeout.</summary>
        IMessage Receive(TimeSpan timeout);
    }

    public interface IMessage
    {
    }

    public interface IBytesMessage : IMessage
    {
        byte[] Content { get; }
    }
}
