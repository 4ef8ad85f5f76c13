/*
 * Example run that registers one shared XML serializer under the name "xmlFormatter" and builds
 * the same sample request twice. It sends one copy through the MSMQ producer and one through the
 * NMS producer, then reads each queue directly and prints the raw body as UTF-8 text.
 */
using System;
using System.Messaging;
using System.Text;
using Apache.NMS;
using Framework.Messaging;
using Spring.Caching;
using Spring.Context.Support;
using Spring.Messaging.Core;
using Spring.Messaging.Nms.Core;

namespace Backend.Example
{
    public static class Messaging
    {
        /// <summary>Sends a request through each producer (MSMQ over RabbitMQ, NMS) and reads it back.</summary>
        public static void Run(StaticApplicationContext context)
        {
            Utf8XmlSerializer xml = new Utf8XmlSerializer { Cache = new InMemoryCache() };
            // The second Param built below names this registration in its formatter field, so the
            // registration comes first.
            context.RegisterObject("xmlFormatter", xml);
            // Each call builds a new Request, so the two sends below do not share one object.
            Func<Request> newRequest = () =>
            {
                Request req = new Request { DestinationId = "example", Description = "example request" };
                MethodCall call = new MethodCall();
                call.Params.Add(new Param { value = "plain value" });
                call.Params.Add(new Param { formatter = "xmlFormatter", value = new Fault { type = "Info", value = "formatted value" } });
                req.AddMethodCall(call);
                return req;
            };

            new Framework.Messaging.MSMQ.Producer { Template = new MessageQueueTemplate(), ClientName = "example", Serializer = xml }.Send(newRequest());
            // Reads the local private queue "example", the same name as the producer's ClientName.
            // The formatter gives the body back as a byte array. MessageQueue.Receive throws if
            // nothing arrives within 10 seconds.
            MessageQueue msmq = new MessageQueue(@".\private$\example") { Formatter = new XmlMessageFormatter(new[] { typeof(byte[]) }) };
            Console.WriteLine("MSMQ: " + Encoding.UTF8.GetString((byte[])msmq.Receive(TimeSpan.FromSeconds(10)).Body));

            // The in-process factory keeps its queues, so the connection made from this same
            // factory below sees what NmsTemplate sent through it.
            Apache.NMS.InProcess.ConnectionFactory broker = new Apache.NMS.InProcess.ConnectionFactory();
            new Framework.Messaging.NMS.Producer { Template = new NmsTemplate(broker), ClientName = "example", Serializer = xml }.Send(newRequest());
            ISession session = broker.CreateConnection().CreateSession();
            IBytesMessage nms = (IBytesMessage)session.CreateConsumer(session.GetQueue("example")).Receive(TimeSpan.FromSeconds(1));
            Console.WriteLine("NMS: " + Encoding.UTF8.GetString(nms.Content));
        }
    }
}
