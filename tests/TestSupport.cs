using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Logging;
using Common.Logging.Simple;
using Spring.Context.Support;

namespace Tests
{
    /// <summary>
    /// What a start does once per process: registers one plain context that the framework's
    /// ApplicationContext hands out; tests put their objects into it.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>Every log line written once the tests' context is registered.</summary>
        public static readonly CapturingLoggerFactoryAdapter Log = new CapturingLoggerFactoryAdapter();

        public static readonly StaticApplicationContext Context = Register();

        /// <summary>PostgreSQL test database, overridable through BACKEND_PG.</summary>
        public static readonly string PgConnection = Environment.GetEnvironmentVariable("BACKEND_PG")
            ?? "Host=127.0.0.1;Port=5432;Database=backend_test;Username=backend;Password=backend";

        /// <summary>A loopback port nobody listens on now.</summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Polls the condition every 50 ms for up to the given seconds; its last value.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        /// <summary>
        /// Runs the callback in a new domain, which reads the test configuration afresh (once System.Web
        /// has run, Mono reads none in this one); the callback finds the input and sets the result as
        /// domain data. The domain is not unloaded.
        /// </summary>
        public static object InFreshDomain(CrossAppDomainDelegate callback, object input)
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("input", input);
            domain.DoCallBack(callback);
            return domain.GetData("result");
        }

        private static StaticApplicationContext Register()
        {
            StaticApplicationContext ctx = new StaticApplicationContext();
            ctx.Name = "tests";
            ContextRegistry.RegisterContext(ctx);
            LogManager.Adapter = Log;
            return ctx;
        }
    }
}
