/*
 * A thin wrapper over the WCF ClientBase that exposes its channel, channel factory, credentials
 * and state through the IClientBase interfaces and makes CreateChannel public. Dispose closes the
 * client and falls back to aborting, so the client can be used in a using block even after its
 * channel has faulted.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Net.Security;
using Common.Logging;

namespace Framework.ServiceModel
{
    #region ClientBase
    public class ClientBase<TChannel> : System.ServiceModel.ClientBase<TChannel>, IClientBase<TChannel>, IClientBase, IDisposable
        where TChannel : class
    {
        private System.ServiceModel.Description.ClientCredentials credentials;
        static readonly ILog LOG = LogManager.GetLogger( typeof( ChannelFactory<TChannel> ) ); 
        public ClientBase(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public ClientBase(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

       /// <summary>
       /// A public wrapper over the protected base CreateChannel; each call makes a new channel
       /// from the client's factory.
       /// </summary>
       public TChannel CreateChannel()
       {
            return base.CreateChannel();
       }

        /// <summary>
        /// Aborts the faulted communication object that raised the event, then creates a new
        /// channel through CreateChannel.
        /// </summary>
        private void Client_Faulted( object sender , EventArgs e)
        {
            ((ICommunicationObject)sender).Abort();
            sender = CreateChannel();
        }

        #region 实现 IClientBase
        public TChannel Channel
        {
            get { return base.Channel; }
        }

        public ChannelFactory<TChannel> ChannelFactory
        {
            get { return base.ChannelFactory; }
        }

        /// <summary>
        /// Reads the base credentials on first access and returns the same object afterwards.
        /// </summary>
        public System.ServiceModel.Description.ClientCredentials ClientCredentials
        {
            get
            {
                if (this.credentials == null)
                {
                    this.credentials = base.ClientCredentials;
                }

                return this.credentials;
            }
        }
        // Used so we can more explicitly control how these properties are exposed
        // and how exceptions are handled.

        public System.ServiceModel.CommunicationState State
        {
            get { return base.State; }
        }

        /// <summary>
        /// A faulted channel cannot be closed, since Close throws, so it is aborted; any other
        /// state is closed normally, and aborted when closing fails.
        /// </summary>
        public void Dispose()
        {
            if (State == CommunicationState.Faulted)
                Abort();
            else
            {
                try
                {
                    Close();
                }
                catch
                {
                    Abort();
                    // After aborting, the close error is rethrown so the caller still sees it.
                    throw;
                }
            }
        }
        #endregion
    }
    #endregion
}
