/*
 * Logs outgoing WCF requests and incoming replies on the client side through Common.Logging. Both
 * hooks write only when the constructor enabled logging and the logger has debug output on, so
 * either switch being off makes them do nothing.
 */
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using Common.Logging;

namespace Framework.Integration.WCF
{
    public class ClientMessageInspector : IClientMessageInspector
    {
        static readonly ILog LOG = LogManager.GetLogger(typeof(ClientMessageInspector));

        private bool logEnabled;

        public ClientMessageInspector(bool enableLog)
        {
            logEnabled = enableLog;
        }

        #region IClientMessageInspector Members

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            if (logEnabled && LOG.IsDebugEnabled)
            {
                LOG.Debug("IClientMessageInspector.BeforeSendRequest :");
                LOG.Debug(request);
            }
            // Returns null because no state needs to be correlated, so AfterReceiveReply always
            // gets null as its correlationState.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (logEnabled && LOG.IsDebugEnabled)
            {
                LOG.Debug("IClientMessageInspector.AfterReceiveReply :");
                LOG.Debug(reply);
            }
        }

        #endregion
    }
}
