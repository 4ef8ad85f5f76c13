using System.ServiceModel;
using System.ServiceModel.Description;

namespace Framework.ServiceModel
{
    /// <summary>
    /// Exposes all client operations that can be called from any type of client channel factory interface.
    /// </summary>
    public interface IChannelFactory
	{
		/// <summary>
		/// Mirrors the credentials a channel factory exposes, so callers can set them without
		/// knowing the channel type.
		/// </summary>
		ClientCredentials Credentials { get; }

		/// <summary>
		/// Lets callers check the factory's communication state, for example Faulted or Closed,
		/// before opening or creating channels.
		/// </summary>
		CommunicationState State { get; }
    }

    /// <summary>
    /// Exposes all client operations that can be called from any type of client channel factory interface.
    /// </summary>
    /// <typeparam name="TChannel">The type of WCF channel to which this client connects.</typeparam>
    public interface IChannelFactory<TChannel>
	{
		#region Properties

        /// <summary>
        /// Gets the channel factory.
        /// </summary>
        /// <value>The channel factory.</value>
        ChannelFactory<TChannel> Factory
		{
			// Exposes the typed factory for settings this interface does not surface.
			get;
		}

		#endregion

		#region Methods

        /// <summary>
        /// Creates the channel.
        /// </summary>
        TChannel CreateChannel();

		/// <summary>
		/// Creates the channel.
		/// </summary>
		/// <param name="address">The address.</param>
        TChannel CreateChannel( string address );

		#endregion
	}

    /// <summary>
    /// Exposes all client operations that can be called from any type of client proxy interface.
    /// </summary>
    public interface IClientBase
    {
        /// <summary>
        /// Opens the WCF communication object.
        /// </summary>
        void Open();
        /// <summary>
        /// Gets the client credentials.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">The proxy is not owned by the channel. This can happen if you attempt to use a channel that does not have a proxy reference (use the channel factory to get a proxy).</exception>
        ClientCredentials ClientCredentials { get; }
        /// <summary>
        /// Gets the state of the communication-oriented object.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">The proxy is not owned by the channel. This can happen if you attempt to use a channel that does not have a proxy reference (use the channel factory to get a proxy).</exception>
        CommunicationState State { get; }
    }

    /// <summary>
    /// Exposes all client operations that can be called from any type of client proxy interface.
    /// </summary>
    /// <typeparam name="TChannel">The type of WCF channel to which this client connects.</typeparam>
    public interface IClientBase<TChannel>
	{
		#region Properties

        /// <exception cref="T:System.InvalidOperationException">The proxy is not owned by the channel. This can happen if you attempt to use a channel that does not have a proxy reference (use the channel factory to get a proxy).</exception>
        ChannelFactory<TChannel> ChannelFactory
		{
			// Gives access to the factory behind the proxy so endpoint behaviors can be changed
			// before the channel is opened.
			get;
		}

		/// <summary>
		/// Gets the channel.
		/// </summary>
		TChannel Channel
		{
			// The typed channel through which the contract's operations are invoked.
			get;
		}

		#endregion

		#region Methods

        /// <summary>
        /// Creates the channel.
        /// </summary>
        TChannel CreateChannel();

		#endregion
	}
}
