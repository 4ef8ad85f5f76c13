using System;
using Spring.Context.Support;

namespace Tests
{
    /// <summary>
    /// What a start does once per process: registers one plain context that the framework's
    /// ApplicationContext hands out; tests put their objects into it.
    /// </summary>
    public static class TestSupport
    {
        public static readonly StaticApplicationContext Context = Register();

        /// <summary>PostgreSQL test database, overridable through BACKEND_PG.</summary>
        public static readonly string PgConnection = Environment.GetEnvironmentVariable("BACKEND_PG")
            ?? "Host=127.0.0.1;Port=5432;Database=backend_test;Username=backend;Password=backend";

        private static StaticApplicationContext Register()
        {
            StaticApplicationContext ctx = new StaticApplicationContext();
            ctx.Name = "tests";
            ContextRegistry.RegisterContext(ctx);
            return ctx;
        }
    }
}
