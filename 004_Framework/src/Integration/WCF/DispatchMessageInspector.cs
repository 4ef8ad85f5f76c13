/*
 * A WCF dispatch inspector that can keep a session scope open for the length of each service call
 * and log requests and replies at debug level. When it is built with a scope, AfterReceiveRequest
 * opens the scope, and BeforeSendReply buffers the reply and then closes it. The scope therefore
 * spans the operation and the reading of its result.
 */
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using Common.Logging;
using Spring.Data.NHibernate.Support;


namespace Framework.Integration.WCF
{
    public class DispatchMessageInspector : IDispatchMessageInspector
    {
        static readonly ILog LOG = LogManager.GetLogger( typeof( DispatchMessageInspector ) );

        private bool logEnabled;

        /// <summary>
        /// Optional; without it the inspector only logs.
        /// </summary>
        private SessionScope Osiv;

        public DispatchMessageInspector() : this(false)
        {
        }
        public DispatchMessageInspector( bool enableLog)
        {
            logEnabled = enableLog;
        }
        public DispatchMessageInspector(bool enableLog ,SessionScope osiv)
        {
            logEnabled = enableLog;
            Osiv = osiv;
        }
        
        #region IDispatchMessageInspector Members

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (Osiv != null && !Osiv.IsOpen) Osiv.Open();

            if (logEnabled && LOG.IsDebugEnabled)
            {
                LOG.Debug("IDispatchMessageInspector.AfterReceiveRequest :");
                LogMessage( request );
            }
            // No correlation state is needed, since BeforeSendReply ignores it.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // The reply is written into a buffer while the scope is still open, so what it loads
            // lazily is read before the scope is closed and the reply is logged and sent.
            if( Osiv != null )
            {
                // int.MaxValue puts no practical cap on the buffered size.
                reply = reply.CreateBufferedCopy(int.MaxValue).CreateMessage();
                Osiv.Close();
            }

            // Logging needs both the constructor flag and debug level enabled on this logger.
            if (logEnabled && LOG.IsDebugEnabled)
            {
                LOG.Debug("IDispatchMessageInspector.BeforeSendReply :");
                LogMessage( reply );
            }
        }

        private void LogMessage( Message msg)
        {
            LOG.Debug( msg );
        }
        #endregion
    }

  
}
