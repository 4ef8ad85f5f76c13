/*
 * Sends a Request over Apache NMS in the same steps as the MSMQ producer. Send validates, fills in
 * and stamps the request, converts the parameters, and serializes the request into one byte array.
 * It then sends that array as an NMS bytes message through the injected NmsTemplate. Template and
 * Serializer must be set before Send.
 */
using System;
using System.Text;
using Apache.NMS;
using Common.Logging;
using Framework.IService;
using Framework.Proxy.Context;
using Spring.Messaging.Nms.Core;

namespace Framework.Messaging.NMS
{
    public class Producer : IProducer
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Producer));

        private NmsTemplate template;
        public NmsTemplate Template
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
            // A null or empty DestinationId throws before req is changed.
            if (string.IsNullOrEmpty(req.DestinationId)) throw new Exception("请求的目标节点[DestinationId]不能为空.");
            if (req.ClientId == null) req.ClientId = this.ClientName;
            foreach (MethodCall call in req.Transaction)
            {
                foreach (Param param in call.Params)
                {
                    if (!string.IsNullOrEmpty(param.formatter))
                    {
                        // Each parameter's serializer is resolved from the application context
                        // using the name given in its formatter field.
                        ISerializer serializer = ApplicationContext.GetContext().GetObject<ISerializer>(param.formatter);
                        // The original type name must be captured before value is overwritten with
                        // serialized data.
                        param.formatterType = param.value.GetType().AssemblyQualifiedName;
                        param.value = serializer.Serialize(param.value);
                    }
                }
            }
            // A fresh Id replaces any existing one and is set before serialization, so it travels
            // inside the bytes.
            req.Id = Guid.NewGuid().ToString("D");
            byte[] bytes = this.Serializer.Serialize(req);
            if (LOG.IsInfoEnabled)
            {
                LOG.Info(string.Format(
                    "[{0}]开始发送消息到[{1}]: Id=[{2}] {3}\r\n{4}",
                    new object[] { req.ClientId, req.DestinationId, req.Id, req.Description, Encoding.UTF8.GetString(bytes) }));
            }
            // The template supplies the session, and the bytes message is created inside that
            // session.
            this.Template.SendWithDelegate(req.DestinationId, session => session.CreateBytesMessage(bytes));
        }
    }
}
