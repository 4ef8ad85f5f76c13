/*
 * Builds everything in a fixed order: the context is registered first so the lookups below can
 * find it, the session factory is built before the DAOs that wrap it, and the save and query steps
 * run inside one session scope that is closed even on failure. The scheduling, messaging and SMS
 * runs then reuse the same context and session factory.
 */
using System;
using Framework;
using Framework.IService;
using Framework.Impl.Dao;
using Framework.Impl.Service;
using Framework.Proxy.Context;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using Npgsql;
using Spring.Caching;
using Spring.Context.Support;
using Spring.Data.Common;
using Spring.Data.NHibernate.Support;

namespace Backend.Example
{
    /// <summary>
    /// Starts the back end on PostgreSQL (BACKEND_PG): registers the context, builds the session
    /// factory from Product.hbm.xml, wires the DAOs into the services, then saves and queries;
    /// then schedules a job, sends through each messaging producer and sends an SMS.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Falls back to a local default connection string when the environment variable is
            // unset.
            string connection = System.Environment.GetEnvironmentVariable("BACKEND_PG")
                ?? "Host=127.0.0.1;Port=5432;Database=backend_test;Username=backend;Password=backend";

            StaticApplicationContext context = new StaticApplicationContext();
            context.Name = "example";
            // ContextRegistry.GetContext throws InvalidOperationException until a context is
            // registered here.
            ContextRegistry.RegisterContext(context);

            Configuration cfg = new Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<PostgreSQL83Dialect>();
                db.Driver<NpgsqlDriver>();
                db.ConnectionString = connection;
            });
            cfg.AddAssembly(typeof(Program).Assembly);
            // Execute(false, true) prints no script but applies the schema changes, so the Product
            // table exists before the delete below.
            new SchemaUpdate(cfg).Execute(false, true);
            ISessionFactory sessionFactory = cfg.BuildSessionFactory();

            // ':' names parameters as written in the queries; Npgsql reads them as they are.
            IDbProvider provider = new DbProvider(NpgsqlFactory.Instance, connection, ":");
            context.RegisterObject("commonService", new CommonService
            {
                Dao = new ClassicDao
                {
                    HibernateTemplate = new Spring.Data.NHibernate.HibernateTemplate(sessionFactory),
                    AdoTemplate = new Spring.Data.Core.AdoTemplate(provider)
                },
                Cache = new InMemoryCache(),
                Scheduler = new Quartz.Impl.InMemoryScheduler()
            });
            context.RegisterObject("genericService", new GenericService
            {
                Dao = new GenericDao
                {
                    HibernateTemplate = new Spring.Data.NHibernate.Generic.HibernateTemplate(sessionFactory),
                    AdoTemplate = new Spring.Data.Generic.AdoTemplate(provider)
                }
            });

            ICommonService common = ApplicationContext.GetContext().GetObject<ICommonService>("commonService");
            IGenericService generic = ApplicationContext.GetContext().GetObject<IGenericService>("genericService");

            // One session for this unit of work, as a request would have; it writes on Flush.
            SessionScope scope = new SessionScope(sessionFactory);
            scope.Open();
            try
            {
                // Clears earlier rows, so a rerun starts from the same three products.
                common.ExecuteUpdate(new QueryInfo { QueryObject = "delete from Product" });
                foreach (string name in new[] { "pencil", "notebook", "backpack" })
                {
                    // Gives pencil 6 × 2.5 = 15.00; notebook and backpack get 8 × 2.5 = 20.00.
                    Product product = new Product { Name = name, Price = name.Length * 2.5m };
                    // SaveOrUpdate reads this state.
                    product.State.MarkNew();
                    common.SaveOrUpdate(product);
                }
                // Writes the pending inserts so the query below finds them.
                common.Flush();

                // ToHQLString turns this into "from Product p where 1=1 and p.Price >= :Price",
                // because the text has no "from" and no "where". With Price 15, all three products
                // qualify, pencil only just. ToOrderBy adds " order by p.Name", so they print as
                // backpack, notebook, pencil.
                QueryInfo info = new QueryInfo { QueryObject = "Product p" };
                info.Where["price"] = " and p.Price >= :Price";
                info.Parameters["Price"] = 15m;
                info.OrderBy.Add("p.Name");
                foreach (Product product in common.FindList(info))
                    Console.WriteLine("{0,-10} {1,8:0.00}", product.Name, product.Price);
                Console.WriteLine("{0} products in all", generic.FindAll<Product>().Count);
            }
            finally
            {
                // Runs in finally, so the scope is closed even when a step above throws.
                scope.Close();
            }

            Scheduling.Run(context, (CommonService)common);
            Messaging.Run(context);
            Sms.Run(context, sessionFactory);
            // Mono's RabbitMQ provider keeps the process alive.
            System.Environment.Exit(0);
        }
    }
}
