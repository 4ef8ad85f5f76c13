/*
 * Example that starts an Ismg.Gateway on a free local port, connects a Worker to it and hosts that
 * same Worker instance as a WCF service. It then calls SendMessage through a WCF client, waits up
 * to five seconds for the worker's OnMessageReceived event, and prints the first submission the
 * gateway recorded.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.Threading;
using Framework.Integration.SMIAS;
using Framework.Integration.SMIAS.Protocol;
using Framework.Integration.WCF;
using NHibernate;
using Spring.Context.Support;
using Spring.Data.NHibernate.Support;

namespace Backend.Example
{
    public static class Sms
    {
        /// <summary>
        /// Hosts the SMS worker over WCF (endpoints and interception in App.config) and sends one
        /// message through it to the CMPP gateway stand-in.
        /// </summary>
        public static void Run(StaticApplicationContext context, ISessionFactory sessionFactory)
        {
            context.RegisterObject("WcfInterceptor", new ArrayList { new DispatchMessageInspector(true, new SessionScope(sessionFactory)), new FaultErrorHandler() });
            // Port 0 lets the gateway pick a free port, which the Worker reads back through
            // gateway.Port. Both sides are given the same SP id and password, which the gateway
            // checks at login.
            using (Ismg.Gateway gateway = new Ismg.Gateway("901234", "secret", 0))
            using (Worker worker = new Worker("127.0.0.1", gateway.Port, "901234", "secret", "10658888", (uint)CMPP_BindType.SENDRECV) { SendInterval = 0.1 })
            {
                ManualResetEvent submitted = new ManualResetEvent(false);
                worker.OnMessageReceived += (kind, status, id) => { Console.WriteLine(kind + " " + status + " " + id); submitted.Set(); };
                ServiceHost host = new ServiceHost(worker);
                // WCF requires InstanceContextMode.Single when a ServiceHost is given a service
                // instance. Setting it on the host's ServiceBehaviorAttribute before Open makes
                // the host accept and use this worker.
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
                host.Open();
                using (Framework.ServiceModel.ClientBase<IWorker> client = new Framework.ServiceModel.ClientBase<IWorker>("Worker"))
                    client.Channel.SendMessage("13800000001", "Hello from the SMS worker", "");
                submitted.WaitOne(5000);
                host.Close();
                // Submissions returns a copy taken under the gateway's lock, so reading it here
                // does not race with the gateway's serving threads.
                Console.WriteLine("Gateway got: " + gateway.Submissions[0].Content + " -> " + gateway.Submissions[0].Destinations[0]);
            }
        }
    }
}
