/*
 * Adds interception to WCF endpoints. On the client side it adds one ClientMessageInspector to the
 * client runtime. On the service side it reads a list named "WcfInterceptor" from the application
 * context. It then attaches each item to the endpoint according to the interface it implements.
 * The endpoint-level AddBindingParameters, ApplyClientBehavior and Validate pass the endpoint's
 * contract on to their contract-level overloads. The contract-level binding, dispatch and
 * validation hooks do nothing.
 */
namespace Framework.Integration.WCF {
	using Common.Logging;
	using System;
    using System.Runtime.Serialization;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;
	using System.ServiceModel.Dispatcher;
	using System.Collections;
	using Framework.Proxy;
	using Framework.Proxy.Context;

	public class InterceptBehavior : IEndpointBehavior, IContractBehavior {
		private static readonly ILog LOG = LogManager.GetLogger(typeof(InterceptBehavior));

        private string DispatchBehaviors;
        /// <summary>
        /// When false, neither ApplyClientBehavior nor the endpoint ApplyDispatchBehavior registers
        /// anything.
        /// </summary>
        private bool Enabled;

        /// <summary>
        /// Defaults to enabled, with an empty behaviors string.
        /// </summary>
        public InterceptBehavior() : this(true, string.Empty) {        
        }

        public InterceptBehavior(bool enabled) : this(enabled, string.Empty) {
        }

        public InterceptBehavior(string behaviors) : this(true, behaviors) {        
        }

        public InterceptBehavior(bool enabled, string behaviors) {
            Enabled = enabled;
            DispatchBehaviors = behaviors;
        }

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
			AddBindingParameters(endpoint.Contract, endpoint, bindingParameters);
		}

		public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
			
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
			ApplyClientBehavior(endpoint.Contract, endpoint, clientRuntime);
		}

		/// <summary>
		/// The list here is built locally, so the client side gets exactly one inspector instance
		/// each time this runs.
		/// </summary>
		public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
            if (Enabled) {
                ArrayList behaviors = new ArrayList();
                behaviors.Add(new ClientMessageInspector(false));

                foreach (Object behavior in behaviors) {
                    string bName = behavior.GetType().Name;
                    if (behavior is IClientMessageInspector) {
                        clientRuntime.MessageInspectors.Add((IClientMessageInspector) behavior);
                    }

                    if (LOG.IsDebugEnabled) LOG.Debug(string.Format("{0}#{1} is registered.", bName, behavior.GetHashCode()));
                }
            }
		}

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {
            if (Enabled) {
                // The list is looked up again on every call, so each dispatcher gets the objects
                // the context returns at that moment.
                IList behaviors = ctx.GetObject<IList>("WcfInterceptor");

                foreach (Object behavior in behaviors) {
                    string bName = behavior.GetType().Name;
                    // The checks form an else-if chain. An object implementing several of these
                    // interfaces is registered only under the first match, and the surrogate check
                    // wins.
                    if (behavior is IDataContractSurrogate) {
                        foreach (OperationDescription operation in endpoint.Contract.Operations) {
                            DataContractSerializerOperationBehavior dataContractBehavior =
                                        operation.Behaviors.Find<DataContractSerializerOperationBehavior>();

                            // Operations without a DataContractSerializerOperationBehavior are
                            // skipped, so the surrogate applies only to operations serialized that
                            // way.
                            if (dataContractBehavior != null) dataContractBehavior.DataContractSurrogate = (IDataContractSurrogate) behavior;
                        }
                    } else if (behavior is IDispatchMessageInspector) {
                        endpointDispatcher.DispatchRuntime.MessageInspectors.Add((IDispatchMessageInspector) behavior);
                    } else if (behavior is IErrorHandler && endpointDispatcher.ChannelDispatcher.IncludeExceptionDetailInFaults) {
                        endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add((IErrorHandler) behavior);
                    } else if (behavior is ICallContextInitializer) {
                        // The same instance is added to every operation of this dispatcher.
                        foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                            operation.CallContextInitializers.Add((ICallContextInitializer) behavior);
                    }

                    // The hash code tells apart several instances of the same type in the log.
                    if (LOG.IsDebugEnabled) LOG.Debug(string.Format("{0}#{1} is registered.", bName, behavior.GetHashCode()));
                }
            }
		}

		public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime) {
			
		}

		public void Validate(ServiceEndpoint endpoint) {
			Validate(endpoint.Contract, endpoint);
		}

		public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint) {
			
		}

        /// <summary>
        /// Each access calls GetContext with an empty array of names.
        /// </summary>
        public IApplicationContext ctx {
            get { return ApplicationContext.GetContext(new string[0]);  }
        }
	}
}
