/*
 * Checks that both message producers, one over MSMQ and one over NMS, serialize a Request to UTF-8
 * XML and put it on the queue named by its DestinationId. It also checks that a request without a
 * destination is rejected and left untouched. A shared Utf8XmlSerializer is registered as
 * "msg.xml", so a Param naming that formatter is sent as bytes with its type recorded in
 * formatterType. AssertSent reverses this and also checks the new Guid Id and the ClientId taken
 * from ClientName.
 */
using System;
using System.Messaging;
using System.Text;
using Apache.NMS;
using Framework.Messaging;
using Spring.Caching;
using Spring.Messaging.Core;
using Spring.Messaging.Nms.Core;
using Xunit;
using MsmqProducer = Framework.Messaging.MSMQ.Producer;
using NmsProducer = Framework.Messaging.NMS.Producer;

namespace Tests
{
    public class MessagingTests
    {
        private static readonly Utf8XmlSerializer Xml = new Utf8XmlSerializer { Cache = new InMemoryCache() };

        /// <summary>
        /// The static constructor runs before any test of this class uses it, so "msg.xml" is
        /// registered before the first request is sent.
        /// </summary>
        static MessagingTests()
        {
            TestSupport.Context.RegisterObject("msg.xml", Xml);
        }

        private static Request NewRequest(string destination)
        {
            Request req = new Request { Id = "old", DestinationId = destination, Description = "test" };
            MethodCall call = new MethodCall();
            call.Params.Add(new Param { value = "plain" });
            // This param names the registered serializer, so it is expected to arrive as bytes.
            // The plain param has no formatter and travels as it is.
            call.Params.Add(new Param { formatter = "msg.xml", value = new Fault { type = "T", value = "v" } });
            req.AddMethodCall(call);
            return req;
        }

        private static void AssertSent(byte[] body)
        {
            Assert.StartsWith("<?xml", Encoding.UTF8.GetString(body));
            Request got = Xml.Deserialize<Request>(body);
            Guid id;
            Assert.True(Guid.TryParse(got.Id, out id));
            Assert.Equal("client", got.ClientId);
            Param[] ps = got.Transaction[0].Params.ToArray();
            Assert.Equal("plain", ps[0].value);
            Assert.Null(ps[0].formatterType);
            Assert.Equal(typeof(Fault).AssemblyQualifiedName, ps[1].formatterType);
            // formatterType holds the assembly-qualified name, which Type.GetType needs in order
            // to rebuild the Fault from its bytes.
            Fault fault = (Fault)Xml.Deserialize((byte[])ps[1].value, Type.GetType(ps[1].formatterType));
            Assert.Equal("T", fault.type);
            Assert.Equal("v", fault.value);
        }

        [Fact]
        public void MsmqProducerSendsTheRequestAsXml()
        {
            // A unique queue name keeps runs apart, and the queue is deleted at the end of the
            // test.
            string name = "backend_tests_" + Guid.NewGuid().ToString("N");
            new MsmqProducer { Template = new MessageQueueTemplate(), ClientName = "client", Serializer = Xml }.Send(NewRequest(name));
            MessageQueue queue = new MessageQueue(@".\private$\" + name);
            // Listing byte[] lets Body come back as the byte array that AssertSent expects.
            queue.Formatter = new XmlMessageFormatter(new Type[] { typeof(byte[]) });
            AssertSent((byte[])queue.Receive(TimeSpan.FromSeconds(10)).Body);
            MessageQueue.Delete(queue.Path);
        }

        [Fact]
        public void NmsProducerSendsTheRequestAsXml()
        {
            Apache.NMS.InProcess.ConnectionFactory broker = new Apache.NMS.InProcess.ConnectionFactory();
            new NmsProducer { Template = new NmsTemplate(broker), ClientName = "client", Serializer = Xml }.Send(NewRequest("backend_tests"));
            ISession session = broker.CreateConnection().CreateSession();
            // Receive with a zero timeout does not wait, so the message must already be on the
            // queue when Send returns.
            AssertSent(((IBytesMessage)session.CreateConsumer(session.GetQueue("backend_tests")).Receive(TimeSpan.Zero)).Content);
        }

        [Fact]
        public void RequestWithoutDestinationIsNotSent()
        {
            Apache.NMS.InProcess.ConnectionFactory broker = new Apache.NMS.InProcess.ConnectionFactory();
            IProducer[] producers =
            {
                new MsmqProducer { Template = new MessageQueueTemplate(), Serializer = Xml },
                new NmsProducer { Template = new NmsTemplate(broker), Serializer = Xml }
            };
            foreach (IProducer producer in producers)
            {
                Request req = NewRequest("");
                Assert.Throws<Exception>(() => producer.Send(req));
                // A failed send must leave the request as it was: the Id is not replaced, and the
                // Fault below is not turned into bytes.
                Assert.Equal("old", req.Id);
                Assert.IsType<Fault>(req.Transaction[0].Params[1].value);
            }
            ISession session = broker.CreateConnection().CreateSession();
            // Nothing may reach the empty-named queue either.
            Assert.Null(session.CreateConsumer(session.GetQueue("")).Receive(TimeSpan.Zero));
        }
    }
}
