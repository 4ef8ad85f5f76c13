/*
 * Sends a Request over MSMQ. Send checks the destination, fills a missing ClientId from
 * ClientName, pre-serializes every parameter that names a formatter, gives the request a new GUID
 * Id, serializes the whole request with the injected Serializer and hands the bytes to the
 * template as a message body. Template and Serializer must be set before Send is called.
 */
using System;
using System.Messaging;
using System.Text;
using Common.Logging;
using Framework.IService;
using Framework.Proxy.Context;
using Spring.Messaging.Core;

namespace Framework.Messaging.MSMQ {
    public class Producer : IProducer
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Producer));

        private MessageQueueTemplate template;
        public MessageQueueTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        private string clientName;
        public string ClientName
        {
            get { return clientName; }
            set { clientName = value; }
        }

        private ISerializer serializer;
        public ISerializer Serializer
        {
            get { return serializer; }
            set { serializer = value; }
        }

        public Producer() { }

        public void Send(Request req)
        {
            // The check runs before req is changed, so a rejected request is left as it was.
            if (string.IsNullOrEmpty(req.DestinationId)) throw new Exception("同步请求的发生目标节点[DestinationName]不能为空.");
            if (req.ClientId == null) req.ClientId = this.ClientName;
            foreach (MethodCall call in req.Transaction)
            {
                foreach (Param param in call.Params)
                {
                    if (!string.IsNullOrEmpty(param.formatter))
                    {
                        // The serializer is looked up by the parameter's formatter name on each
                        // pass through the loop, so parameters can use different serializers.
                        ISerializer serializer = ApplicationContext.GetContext().GetObject<ISerializer>(param.formatter);
                        // The type is recorded before value is replaced, because afterwards value
                        // holds the serialized output rather than the original object.
                        param.formatterType = param.value.GetType().AssemblyQualifiedName;
                        param.value = serializer.Serialize(param.value);
                    }
                }
            }
            // The Id is set after the parameters are converted and before the request is
            // serialized, so it is part of the sent bytes. Any Id the caller had set is
            // overwritten.
            req.Id = Guid.NewGuid().ToString("D");
            byte[] bytes = this.Serializer.Serialize(req);
            if (LOG.IsInfoEnabled)
            {
                LOG.Info(string.Format(
                    "[{0}]开始发送消息到[{1}]: Id=[{2}] {3}\r\n{4}",
                    new object[] { req.ClientId, req.DestinationId, req.Id, req.Description, Encoding.UTF8.GetString(bytes) }));
            }
            Message message = new Message();
            message.Body = bytes;
            // The formatter is given byte[] as its type, which matches the body set just above.
            message.Formatter = new XmlMessageFormatter(new Type[] { typeof(byte[]) });
            template.Send(req.DestinationId, message);
        }
    }
}
