/*
 * Tests the framework's WCF layer around the SMS Worker. One group covers DispatchMessageInspector
 * and the session scope it opens for a call. Another covers InterceptBehavior, which applies the
 * inspectors and error handler the test registers under "WcfInterceptor" in the shared context. A
 * third covers the client-side WcfCredential interceptor that adds Aspect headers. The worker is
 * hosted in ServiceHosts on free loopback ports and called through
 * Framework.ServiceModel.ClientBase in a fresh AppDomain, while Probe records what the service
 * side saw.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using AopAlliance.Intercept;
using Framework.Impl.Dao;
using Framework.Integration.SMIAS;
using Framework.Integration.WCF;
using Spring.Aop.Framework;
using Spring.Data.NHibernate.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SMS worker hosted over WCF with the interception behavior. ICommonService can't be called on
    /// Mono (the client side calls its ServiceKnownType provider with null), so IWorker carries the calls.
    /// </summary>
    public class WcfTests
    {
        /// <summary>Records, behind the framework's inspector, what the service side sees of each call.</summary>
        private class Probe : IDispatchMessageInspector
        {
            /// <summary>
            /// The same scope is handed to the registered DispatchMessageInspector, so IsOpen here
            /// follows that inspector's opening and closing.
            /// </summary>
            public readonly SessionScope Scope = new SessionScope(DataSetup.SessionFactory);
            public bool ScopeOpenInCall, ScopeOpenAfterCall;
            public string SessionId;

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                ScopeOpenInCall = Scope.IsOpen;
                int i = request.Headers.FindHeader("SessionId", "Aspect");
                // FindHeader gives a negative index when the header is absent, and SessionId is
                // then null.
                SessionId = i < 0 ? null : request.Headers.GetHeader<string>(i);
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                ScopeOpenAfterCall = Scope.IsOpen;
            }
        }

        /// <summary>A reply body that notes whether the session scope is open while it is written.</summary>
        private class ScopeProbeBody : BodyWriter
        {
            private readonly SessionScope scope;
            /// <summary>
            /// Null until the body is written, so "never written" can be told apart from false.
            /// </summary>
            public bool? OpenWhenWritten;

            /// <summary>
            /// base(false) marks the body as unbuffered, so OnWriteBodyContents runs only when the
            /// message itself is written.
            /// </summary>
            public ScopeProbeBody(SessionScope scope) : base(false) { this.scope = scope; }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                OpenWhenWritten = scope.IsOpen;
                writer.WriteElementString("done", "");
            }
        }

        [Fact]
        public void ReplyIsWrittenWhileTheSessionScopeIsOpen()
        {
            SessionScope scope = new SessionScope(DataSetup.SessionFactory);
            DispatchMessageInspector inspector = new DispatchMessageInspector(false, scope);
            Message message = Message.CreateMessage(MessageVersion.Soap11, "urn:IWorker/SendMessage");
            inspector.AfterReceiveRequest(ref message, null, null);
            ScopeProbeBody body = new ScopeProbeBody(scope);
            message = Message.CreateMessage(MessageVersion.Soap11, "urn:IWorker/SendMessageResponse", body);
            inspector.BeforeSendReply(ref message, null);
            // The scope is already closed when BeforeSendReply returns, yet the body is expected
            // to see it open when the reply is written afterwards.
            Assert.False(scope.IsOpen);
            message.WriteMessage(XmlDictionaryWriter.CreateTextWriter(Stream.Null));
            Assert.True(body.OpenWhenWritten);
        }

        /// <summary>Puts the credential interceptor, through the proxy factory, around a client inspector.</summary>
        private class CredentialBehavior : IEndpointBehavior
        {
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                // Only the client side is changed; the other members leave the endpoint as it is.
                clientRuntime.MessageInspectors.Add(Intercepted(typeof(InterceptBehavior)));
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }

        /// <summary>A ClientMessageInspector proxied with the WcfCredential of the assembly holding the type.</summary>
        private static IClientMessageInspector Intercepted(Type inAssembly)
        {
            ProxyFactory factory = new ProxyFactory(new ClientMessageInspector(true));
            // WcfCredential is looked up by name in the assembly that holds inAssembly, so each
            // assembly supplies its own version of the interceptor.
            factory.AddAdvice((IMethodInterceptor)Activator.CreateInstance(inAssembly.Assembly.GetType("Aspect.Client.WcfCredential")));
            return (IClientMessageInspector)factory.GetProxy();
        }

        private static ServiceHost Host(Worker worker, bool includeExceptionDetail, out string address)
        {
            // Each call makes a new address; in the test the second call overwrites the first, so
            // the client talks to the host without exception detail.
            address = "http://127.0.0.1:" + TestSupport.FreePort() + "/Worker";
            ServiceHost host = new ServiceHost(worker, new Uri(address));
            // ServiceHost built around an existing instance requires InstanceContextMode.Single.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.IncludeExceptionDetailInFaults = includeExceptionDetail;
            debug.HttpHelpPageEnabled = false; // on Mono the help page leaves a completed TransactionScope on this thread
            // The endpoint sits at the base address with BasicHttpBinding, and InterceptBehavior
            // is attached there.
            host.AddServiceEndpoint(typeof(IWorker), new BasicHttpBinding(), "").Behaviors.Add(new InterceptBehavior());
            host.Open();
            return host;
        }

        [Fact]
        public void InterceptedCallsReachTheHostedWorker()
        {
            Probe probe = new Probe();
            // Registered before the hosts open, because InterceptBehavior reads this list while
            // they open.
            TestSupport.Context.RegisterObject("WcfInterceptor", new ArrayList { new DispatchMessageInspector(true, probe.Scope), new FaultErrorHandler(), probe });
            using (Ismg.Gateway gateway = new Ismg.Gateway("901234", "secret", 0))
            using (Worker worker = new Worker("127.0.0.1", gateway.Port, "901234", "secret", "10658888", 2) { SendInterval = 0.05 })
            {
                string address;
                ServiceHost host = Host(worker, true, out address);
                ServiceHost plain = Host(worker, false, out address);
                try
                {
                    ChannelDispatcher dispatcher = (ChannelDispatcher)host.ChannelDispatchers[0];
                    Assert.Contains(dispatcher.ErrorHandlers, h => h is FaultErrorHandler);
                    // No channel can be faulted here, so the Abort itself is not run; a using block reaches the class's own Dispose.
                    Assert.Equal(typeof(Framework.ServiceModel.ClientBase<IWorker>), typeof(Framework.ServiceModel.ClientBase<IWorker>).GetInterfaceMap(typeof(IDisposable)).TargetMethods[0].DeclaringType);
                    Assert.Contains(dispatcher.Endpoints[0].DispatchRuntime.MessageInspectors, i => i is DispatchMessageInspector);
                    // Only the host with exception detail enabled gets FaultErrorHandler, even
                    // though both carry InterceptBehavior.
                    Assert.DoesNotContain(((ChannelDispatcher)plain.ChannelDispatchers[0]).ErrorHandlers, h => h is FaultErrorHandler);

                    // The fresh domain reads the "Worker" client configuration. "True|Closed"
                    // means InterceptBehavior came from that configuration and the using block
                    // left the client closed.
                    Assert.Equal("True|Closed", TestSupport.InFreshDomain(CallThroughClientBase, address));
                    Assert.True(probe.ScopeOpenInCall);
                    Assert.False(probe.ScopeOpenAfterCall);
                    Assert.Equal("session", probe.SessionId);
                    Assert.Contains(TestSupport.Log.LoggerEvents.ToArray(), e => e.Source.Name == typeof(DispatchMessageInspector).FullName && e.RenderedMessage.StartsWith("IDispatchMessageInspector.AfterReceiveRequest"));
                    // Submission happens on the worker's own loop, so the test waits for it;
                    // Single then requires exactly one.
                    TestSupport.WaitFor(() => gateway.Submissions.Length > 0, 10);
                    Assert.Equal("13800000001", gateway.Submissions.Single().Destinations[0]);
                }
                finally
                {
                    plain.Close();
                    host.Close();
                }
            }
        }

        private static void CallThroughClientBase()
        {
            Framework.ServiceModel.ClientBase<IWorker> client = new Framework.ServiceModel.ClientBase<IWorker>("Worker", (string)AppDomain.CurrentDomain.GetData("input"));
            bool intercepted = client.Endpoint.Behaviors.Find<InterceptBehavior>() != null;
            client.Endpoint.Behaviors.Add(new CredentialBehavior());
            using (client)
            {
                client.Channel.SendMessage("13800000001", "hello", "1");
            }
            // State is read after the using block, so it reports the client after Dispose.
            AppDomain.CurrentDomain.SetData("result", intercepted + "|" + client.State);
        }

        [Fact]
        public void CredentialsAddTheAddressOnlyForUserSessionsInARequest()
        {
            // Both are proxies of the same inspector, and only the advice differs: the
            // InterceptBehavior assembly's WcfCredential adds headers, while the ClassicDao
            // assembly's leaves the message with a single header.
            IClientMessageInspector credential = Intercepted(typeof(InterceptBehavior)), passThrough = Intercepted(typeof(ClassicDao));
            // A fake request for the interceptor to read; the test expects its client address to
            // be 127.0.0.1.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "page.aspx", "", TextWriter.Null));
            try
            {
                foreach (string action in new[] { "urn:IUser/GetUserSession", "GetUserSession" })
                {
                    Message message = Message.CreateMessage(MessageVersion.Soap11, action);
                    credential.BeforeSendRequest(ref message, null);
                    // Length > 14 picks out "urn:IUser/GetUserSession"; only that namespaced
                    // action gets IPAddress, not the bare 14-character "GetUserSession".
                    Assert.Equal(action.Length > 14 ? "127.0.0.1" : null, message.Headers.FindHeader("IPAddress", "Aspect") < 0 ? null : message.Headers.GetHeader<string>("IPAddress", "Aspect"));
                    Assert.Equal("session", message.Headers.GetHeader<string>("SessionId", "Aspect"));
                }
                Message passed = Message.CreateMessage(MessageVersion.Soap11, "urn:IUser/GetUserSession");
                passThrough.BeforeSendRequest(ref passed, null);
                Assert.Equal(1, passed.Headers.Count);
            }
            finally
            {
                // Cleared so later tests do not see the fake context.
                HttpContext.Current = null;
            }
        }
    }
}
