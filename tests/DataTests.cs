/*
 * Runs the data services against a PostgreSQL database: DataSetup's static constructor builds the
 * schema from an inline NHibernate mapping, creates a session factory, and wires CommonService and
 * GenericService to DAOs that pair a HibernateTemplate with an AdoTemplate. Nearly every test
 * first calls DataSetup.Reset to empty the tables and save a known numbered set of items, then
 * drives HQL, named queries, filters, paging, raw SQL and a stored function, checking rows, counts
 * and the SQL left in QueryInfo. DataSetup.InScope wraps calls whose entities are read lazily in a
 * SessionScope so the session stays open while they load. The services are static and shared, so
 * each test's expectations rest on the rows its own Reset saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using Common.Logging.Simple;
using Framework;
using Framework.Domain;
using Framework.Impl;
using Framework.Impl.Dao;
using Framework.Impl.Service;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Engine;
using NHibernate.Tool.hbm2ddl;
using Npgsql;
using Spring.Caching;
using Spring.Data.Common;
using Spring.Data.NHibernate.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Items has no mapping, so it is reached only through the property paths given to
    /// SaveOrUpdateRecursively.
    /// </summary>
    public class DataGroup : Entity
    {
        public virtual string Name { get; set; }
        public virtual IList Items { get; set; }
    }

    /// <summary>
    /// Note is mapped through NoteText and DataGroup as a many-to-one on group_id.
    /// </summary>
    public class DataItem : Entity
    {
        public virtual string Name { get; set; }
        public virtual int Qty { get; set; }
        public virtual string Code { get; set; }
        public virtual string Note { get; set; }
        // Named after its type: SaveOrUpdateRecursively links a child to its parent that way.
        public virtual DataGroup DataGroup { get; set; }
    }

    /// <summary>
    /// A plain class, not an Entity: the target of transformers and row mappers, and what
    /// SaveOrUpdate rejects with ArgumentException.
    /// </summary>
    public class ItemRow
    {
        public string Name { get; set; }
        public int Qty { get; set; }
    }

    /// <summary>A string column mapped through the LOB user type.</summary>
    public class NoteText : PatchForOracleLobField
    {
        /// <summary>
        /// Writing goes through NHibernate's String type instead of the base class, so the text
        /// column receives an ordinary string parameter; reading is left to PatchForOracleLobField.
        /// </summary>
        public override void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            NHibernateUtil.String.NullSafeSet(cmd, value, index, session);
        }
    }

    /// <summary>What a start does: session factory, templates, DAOs and services on the test database.</summary>
    internal static class DataSetup
    {
        /// <summary>
        /// Ids are 32-character uuid.hex strings; the minQty filter and the two named queries are
        /// what NamedQueriesFiltersAndTransformers uses.
        /// </summary>
        private const string Mapping = @"<hibernate-mapping xmlns='urn:nhibernate-mapping-2.2' assembly='Tests' namespace='Tests'>
  <class name='DataGroup' table='data_group'>
    <id name='Id' column='id' length='32'><generator class='uuid.hex'/></id>
    <property name='Name' column='name'/>
  </class>
  <class name='DataItem' table='data_item'>
    <id name='Id' column='id' length='32'><generator class='uuid.hex'/></id>
    <property name='Name' column='name'/>
    <property name='Qty' column='qty'/>
    <property name='Code' column='code'/>
    <property name='Note' type='Tests.NoteText, Tests'><column name='note' sql-type='text'/></property>
    <many-to-one name='DataGroup' column='group_id' class='DataGroup'/>
    <filter name='minQty' condition='qty &gt;= :MinQty'/>
  </class>
  <query name='DataItemsByCode'>from DataItem i where i.Code = :Code order by i.Name</query>
  <query name='DataItemsNotCoded'>from DataItem i where i.Code &lt;&gt; :Code</query>
  <filter-def name='minQty'><filter-param name='MinQty' type='Int32'/></filter-def>
</hibernate-mapping>";

        /// <summary>
        /// Set once by the static constructor and shared by every test.
        /// </summary>
        public static readonly ISessionFactory SessionFactory;
        public static readonly CommonService Common;
        public static readonly GenericService Generic;

        /// <summary>
        /// Runs once, on the first use of DataSetup. SchemaExport.Create(false, true) recreates the
        /// tables on the database without printing the script, and data_total counts the items with
        /// qty at least p_min through its out parameter.
        /// </summary>
        static DataSetup()
        {
            Configuration cfg = new Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<PostgreSQL83Dialect>();
                db.Driver<NpgsqlDriver>();
                db.ConnectionString = TestSupport.PgConnection;
            });
            cfg.AddXmlString(Mapping);
            new SchemaExport(cfg).Create(false, true);
            SessionFactory = cfg.BuildSessionFactory();
            Common = NewCommon(new CommonService(), ":");
            // Uses the generic templates, unlike the classic ones that NewCommon gives.
            Generic = new GenericService { Dao = new GenericDao { HibernateTemplate = new Spring.Data.NHibernate.Generic.HibernateTemplate(SessionFactory), AdoTemplate = new Spring.Data.Generic.AdoTemplate(Provider(":")) } };
            Common.ExecuteNonQuery(new QueryInfo { CustomSQL = "create or replace function data_total(p_min int, out p_count bigint) as $$ select count(*) from data_item where qty >= p_min $$ language sql" });
            TestSupport.Context.RegisterObject("data.commonService", Common);
        }

        /// <summary>
        /// Gives a service its own DAO with the given parameter prefix, so the ':', '@' and '?'
        /// variants and InspectorService can run side by side.
        /// </summary>
        public static T NewCommon<T>(T service, string prefix) where T : CommonService
        {
            service.Dao = new ClassicDao { HibernateTemplate = new Spring.Data.NHibernate.HibernateTemplate(SessionFactory), AdoTemplate = new Spring.Data.Core.AdoTemplate(Provider(prefix)) };
            service.Cache = new InMemoryCache();
            return service;
        }

        /// <summary>Npgsql for ':' and '@', ODBC (psqlODBC) for '?'.</summary>
        public static IDbProvider Provider(string prefix)
        {
            // Any prefix other than '?' uses Npgsql with that prefix; '?' builds an ODBC string
            // from the same Npgsql settings, where the doubled braces in the format give literal
            // braces.
            if (prefix != "?")
                return new DbProvider(NpgsqlFactory.Instance, TestSupport.PgConnection, prefix);
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder(TestSupport.PgConnection);
            return new DbProvider(OdbcFactory.Instance, string.Format("Driver={{PostgreSQL Unicode}};Server={0};Port={1};Database={2};Uid={3};Pwd={4}",
                pg.Host, pg.Port, pg.Database, pg.Username, pg.Password), "?");
        }

        /// <summary>Empties the tables and saves items item00..item(n-1) with Qty i, Code "odd" for odd i.</summary>
        public static List<DataItem> Reset(int n)
        {
            // Items are deleted before groups because data_item.group_id refers to data_group.
            Common.ExecuteNonQuery(new QueryInfo { CustomSQL = "delete from data_item" });
            Common.ExecuteNonQuery(new QueryInfo { CustomSQL = "delete from data_group" });
            List<DataItem> items = new List<DataItem>();
            for (int i = 0; i < n; i++)
            {
                // For n = 3 this gives item00 with Qty 0 and Code null, item01 with Qty 1 and
                // "odd", and item02 with Qty 2 and null; MarkNew makes SaveOrUpdateAll insert
                // them.
                DataItem item = new DataItem { Name = "item" + i.ToString("00"), Qty = i, Code = i % 2 == 1 ? "odd" : null };
                item.State.MarkNew();
                items.Add(item);
            }
            Common.SaveOrUpdateAll(items);
            return items;
        }

        /// <summary>
        /// The Where fragment uses the alias i, so queryObject must name DataItem as i.
        /// </summary>
        public static QueryInfo Query(string queryObject, int minQty)
        {
            QueryInfo info = new QueryInfo { QueryObject = queryObject };
            info.Where["qty"] = " and i.Qty >= :Qty";
            info.Parameters["Qty"] = minQty;
            return info;
        }

        public static T InScope<T>(Func<T> action)
        {
            // Binds one session to the thread for the action; Close sits in finally, so the
            // session is removed and closed even when the action throws.
            SessionScope scope = new SessionScope(SessionFactory);
            scope.Open();
            try
            {
                return action();
            }
            finally
            {
                scope.Close();
            }
        }
    }

    public class DataTests
    {
        private static CommonService Common
        {
            get { return DataSetup.Common; }
        }

        /// <summary>
        /// Works through one list of 12 items, so each step's expected numbers follow from the
        /// earlier updates and deletes.
        /// </summary>
        [Fact]
        public void CommonServiceSavesFindsPagesUpdatesAndDeletes()
        {
            List<DataItem> items = DataSetup.Reset(12);
            Assert.Same(Common, Framework.Proxy.Context.ApplicationContext.GetContext().GetObject("data.commonService"));
            // FindAll takes the type's assembly-qualified name as a string.
            Assert.Equal(12, Common.FindAll(typeof(DataItem).AssemblyQualifiedName).Count);

            // Qty >= 2 leaves item02..item11, ten rows; StartRecord 8 with PageSize 5 leaves only
            // the last two, and TotalCount 1 asks for the count to be filled in.
            QueryInfo info = DataSetup.Query("from DataItem i", 2);
            info.OrderBy.Add("i.Name");
            info.TotalCount = 1;
            info.StartRecord = 8;
            info.PageSize = 5;
            Common.FindByQueryInfo(info);
            Assert.Equal(10, info.TotalCount);
            Assert.Equal(new[] { "item10", "item11" }, info.List.Cast<DataItem>().Select(i => i.Name));
            // The query object without "from" also gives the count, 10.
            Assert.Equal(10, Common.GetTotalCount(DataSetup.Query("DataItem i", 2)));

            QueryInfo one = new QueryInfo { QueryObject = "from DataItem i where i.Name = :Name" };
            one.Parameters["Name"] = "item03";
            Assert.Equal(3, ((DataItem)Common.FindOne(one)).Qty);

            // A dirty item is saved and returned, a deleted one gives null, and the loaded item05
            // is not written: later the query still sees Qty 5, and the delete of Qty > 30 removes
            // only item03 (33).
            items[3].Qty = 33;
            items[3].State.MarkDirty();
            items[4].State.MarkDeleted();
            Assert.Same(items[3], Common.SaveOrUpdate(items[3]));
            Assert.Null(Common.SaveOrUpdate(items[4]));
            items[5].Qty = 55;
            items[5].State.MarkLoaded();
            Assert.Same(items[5], Common.SaveOrUpdate(items[5]));

            QueryInfo del = new QueryInfo { QueryObject = "delete from DataItem i where i.Qty > :Qty" };
            del.Parameters["Qty"] = 30;
            Assert.Equal(1, Common.ExecuteUpdate(del));
            QueryInfo update = new QueryInfo { QueryObject = "update DataItem set Qty = :Qty where Name = :Name" };
            update.Parameters["Qty"] = 6;
            update.Parameters["Name"] = "item06";
            Assert.Equal(1, Common.ExecuteUpdate(update));
            QueryInfo rest = DataSetup.Query("DataItem i", 0);
            rest.OrderBy.Add("i.Qty");
            // After the deletes and the update, the lowest quantities are 0, 1, 2, 5 and 6.
            Assert.Equal(new[] { 0, 1, 2, 5, 6 }, Common.FindList(rest).Cast<DataItem>().Select(i => i.Qty).Take(5));

            // An id that does not exist throws ArgumentOutOfRangeException from FindById.
            Assert.Throws<ArgumentOutOfRangeException>(() => DataSetup.InScope(() => Common.FindById(typeof(DataItem), "missing", null, null)));
            Assert.Throws<ArgumentException>(() => Common.SaveOrUpdate(new ItemRow()));
        }

        /// <summary>
        /// Six items, so Code is "odd" for item01, item03 and item05 and null for the rest.
        /// </summary>
        [Fact]
        public void NamedQueriesFiltersAndTransformers()
        {
            DataSetup.Reset(6);
            QueryInfo named = new QueryInfo { NamedQuery = "DataItemsByCode" };
            // A null parameter still matches the three rows whose Code is null, while
            // DataItemsNotCoded with null matches none.
            named.Parameters["Code"] = null;
            Assert.Equal(new[] { "item00", "item02", "item04" }, DataSetup.InScope(() => Common.FindList(named)).Cast<DataItem>().Select(i => i.Name));
            named.Parameters["Code"] = "odd";
            Assert.Equal(3, Common.FindList(named).Count);
            QueryInfo other = new QueryInfo { NamedQuery = "DataItemsNotCoded" };
            other.Parameters["Code"] = null;
            Assert.Empty(Common.FindList(other));

            QueryInfo filtered = new QueryInfo { QueryObject = "from DataItem i" };
            // Filters maps the filter parameter name to the filter's name, and its value comes
            // from Parameters: Qty >= 4 among 0..5 leaves 2 rows.
            filtered.Filters["MinQty"] = "minQty";
            filtered.Parameters["MinQty"] = 4;
            Assert.Equal(2, Common.FindList(filtered).Count);

            QueryInfo noCount = DataSetup.Query("DataItem i", 1);
            // The NO_COUNT fragment narrows the list but not the count: Qty 1..3 gives 3 rows,
            // while Qty >= 1 alone counts 5.
            noCount.Where["NO_COUNT"] = " and i.Qty < 4";
            noCount.Parameters["NO_COUNT"] = true;
            noCount.TotalCount = 1;
            noCount.PageSize = 10;
            Assert.Equal(3, Common.FindList(noCount).Count);
            Assert.Equal(5, noCount.TotalCount);

            QueryInfo shaped = DataSetup.Query("select i.Name as Name, i.Qty as Qty from DataItem i", 5);
            // The aliases Name and Qty fill ItemRow's properties; an unknown type name throws
            // ArgumentException.
            shaped.Transformer = typeof(ItemRow).AssemblyQualifiedName;
            ItemRow row = (ItemRow)Common.FindList(shaped)[0];
            Assert.Equal("item05", row.Name);
            shaped.Transformer = "No.Such.Type";
            Assert.Throws<ArgumentException>(() => Common.FindList(shaped));
        }

        /// <summary>
        /// Covers recursive saves, eager and cut-off association loads, and flushing after eviction
        /// inside one session.
        /// </summary>
        [Fact]
        public void RecursiveSaveAndLazyPathsInASessionScope()
        {
            DataSetup.Reset(0);
            DataGroup group = new DataGroup { Name = "tools" };
            group.State.MarkNew();
            group.Items = new ArrayList();
            foreach (string name in new[] { "saw", "drill" })
            {
                DataItem item = new DataItem { Name = name, Qty = 1 };
                item.State.MarkNew();
                group.Items.Add(item);
            }
            // Saves the group and the items reached through "Items"; afterward the group's Items
            // is null.
            Common.SaveOrUpdateRecursively(group, new[] { "Items" });
            Assert.Null(group.Items);
            DataGroup box = new DataGroup { Name = "box", Items = new ArrayList { new DataItem { Name = "nail", DataGroup = new DataGroup() } } };
            DataItem nail = (DataItem)box.Items[0];
            box.State.MarkNew();
            nail.State.MarkNew();
            // The empty DataGroup that nail held is replaced by box itself.
            Common.SaveOrUpdateRecursively(box, new[] { "Items.DataGroup" });
            Assert.Same(box, nail.DataGroup);

            QueryInfo info = new QueryInfo { QueryObject = "from DataItem i where i.DataGroup.Name = :Name" };
            info.Parameters["Name"] = "tools";
            IList items = Common.FindList(info);
            Assert.Equal(2, items.Count);
            string id = ((DataItem)items[0]).Id;

            // Naming "DataGroup" in the third argument loads it, and the item comes back as
            // DataItem itself rather than a proxy; naming it in the fourth leaves it null.
            DataItem loaded = DataSetup.InScope(() => (DataItem)Common.FindById(typeof(DataItem), id, new[] { "DataGroup" }, null));
            Assert.Equal(typeof(DataItem), loaded.GetType());
            Assert.Equal("tools", loaded.DataGroup.Name);
            DataItem cut = DataSetup.InScope(() => (DataItem)Common.FindById(typeof(DataItem), id, null, new[] { "DataGroup" }));
            Assert.Null(cut.DataGroup);

            // The first Flush writes Qty 9; after Evict the item is detached, so the second Flush
            // does not write 10.
            DataSetup.InScope(() =>
            {
                DataItem item = (DataItem)Common.FindById(typeof(DataItem), id, null, null);
                item.Qty = 9;
                Common.Flush();
                Common.Evict(new ArrayList { item });
                item.Qty = 10;
                Common.Flush();
                return item;
            });
            // The group_id check also confirms the row is still linked to its group.
            QueryInfo qty = new QueryInfo { CustomSQL = "select qty from data_item where id = :Id and group_id is not null" };
            qty.Parameters["Id"] = id;
            Assert.Equal(9, Common.ExecuteScalar(qty));
        }

        [Fact]
        public void AdoSqlAndProcedureWithOutputParameterOnNpgsql()
        {
            DataSetup.Reset(10);
            QueryInfo count = new QueryInfo { CustomSQL = "select count(*) from data_item where qty >= :Qty" };
            count.Parameters["Qty"] = 4;
            // Qty >= 4 among 0..9 is 6, returned as a long because count(*) is bigint.
            Assert.Equal(6L, Common.ExecuteScalar(count));

            QueryInfo rows = new QueryInfo { CustomSQL = "select name, qty from data_item where qty < :Qty order by qty" };
            rows.Parameters["Qty"] = 3;
            // Maps each row by column name onto an ItemRow and puts the result in rows.List.
            Common.ExecuteRowMapper(rows, typeof(ItemRow).AssemblyQualifiedName);
            Assert.Equal(new[] { "item00", "item01", "item02" }, rows.List.Cast<ItemRow>().Select(r => r.Name));

            QueryInfo table = new QueryInfo { CustomSQL = "select name, qty from data_item where qty >= :Qty" };
            table.Parameters["Qty"] = 7;
            Assert.Equal(3, Common.ExecuteDataSet(table).Tables[0].Rows.Count);

            // The '@' service runs the same ':'-written SQL and gets the same count.
            CommonService sqlServerStyle = DataSetup.NewCommon(new CommonService(), "@");
            Assert.Equal(6L, sqlServerStyle.ExecuteScalar(count));
            // The ":30" inside the string literal is left as text and not taken for a parameter.
            QueryInfo at = new QueryInfo { CustomSQL = "select to_char(:At, 'HH24:MI') || ' 12:30'" };
            at.Parameters["At"] = new DateTime(2030, 1, 7, 16, 45, 0);
            Assert.Equal("16:45 12:30", sqlServerStyle.ExecuteScalar(at));

            // NamedQuery names the function; DBNull for p_count marks it as an output, and
            // afterward it holds 2 (Qty 8 and 9).
            QueryInfo proc = new QueryInfo { NamedQuery = "data_total", QueryObject = "data_total", TotalCount = 1 };
            proc.Parameters["p_min"] = 8;
            proc.Parameters["p_count"] = DBNull.Value;
            Common.ExecuteNonQuery(proc);
            Assert.Equal(2L, proc.Parameters["p_count"]);
        }

        [Fact]
        public void PagingSqlPerParameterPrefix()
        {
            DataSetup.Reset(20);
            // The ':' prefix gets rownum paging, which PostgreSQL rejects, so the test checks the
            // SQL that was sent. StartRecord 20 with 20 rows moves back to 10, the last full page,
            // giving rownum <= 20 and rn > 10.
            QueryInfo oracle = new QueryInfo { CustomSQL = "select name, qty from data_item i where qty >= :Qty", TotalCount = 1, StartRecord = 20, PageSize = 10 };
            oracle.Parameters["Qty"] = 0;
            oracle.OrderBy.Add("i.qty");
            PostgresException sent = Assert.IsType<PostgresException>(Record.Exception(() => Common.ExecuteRowMapper(oracle, typeof(ItemRow).AssemblyQualifiedName)));
            Assert.Equal(10, oracle.StartRecord);
            Assert.Equal("SELECT r2.* FROM ( SELECT rownum rn,r1.* FROM ( select name, qty from data_item i where qty >= :Qty order by i.qty ) r1 WHERE rownum <= 20 ) r2 WHERE r2.rn > 10", oracle.QueryObject);
            Assert.EndsWith("r2.rn > 10", sent.Statement.SQL);

            // The '@' prefix gets TOP paging; without ORDER BY it throws Exception.
            CommonService sqlServer = DataSetup.NewCommon(new CommonService(), "@");
            QueryInfo tops = new QueryInfo { CustomSQL = "SELECT name, qty from data_item i where qty >= :Qty", TotalCount = 1, StartRecord = 5, PageSize = 10 };
            tops.Parameters["Qty"] = 15;
            Assert.Throws<Exception>(() => sqlServer.ExecuteDataSet(tops));
            tops.TotalCount = 1;
            tops.OrderBy.Add("i.qty DESC");
            // Qty >= 15 counts 5 rows, so StartRecord 5 moves back to 0, and both TOP counts are
            // 5, with the inner order reversed to ASC.
            sent = Assert.IsType<PostgresException>(Record.Exception(() => sqlServer.ExecuteDataSet(tops)));
            Assert.Equal(0, tops.StartRecord);
            Assert.Equal("SELECT r2.* FROM(SELECT TOP 5 r1.* FROM(SELECT TOP 5  name, qty from data_item i where qty >= @Qty order by i.qty DESC) r1 ORDER BY qty ASC)r2 ORDER BY qty DESC", tops.QueryObject);
            Assert.EndsWith("r2 ORDER BY qty DESC", sent.Statement.SQL);
        }

        [Fact]
        public void OdbcPagesOnTheClientAndCallsProcedures()
        {
            DataSetup.Reset(12);
            CommonService odbc = DataSetup.NewCommon(new CommonService(), "?");
            // The ODBC service pages on the client: qty >= 2 without item05 gives 2, 3, 4, 6, 7,
            // 8, 9, 10, 11, and StartRecord 3 with PageSize 4 picks 6 to 9.
            QueryInfo info = new QueryInfo { CustomSQL = "select name, qty from data_item where qty >= :Qty and name <> :Name", TotalCount = 1, StartRecord = 3, PageSize = 4 };
            info.OrderBy.Add("qty");
            info.Parameters["Qty"] = 2;
            info.Parameters["Name"] = "item05";
            odbc.ExecuteRowMapper(info, typeof(ItemRow).AssemblyQualifiedName);
            Assert.Equal(new[] { 6, 7, 8, 9 }, info.List.Cast<ItemRow>().Select(r => r.Qty));
            info.TotalCount = 1;
            info.PageSize = 1;
            info.Parameters["Qty"] = 2;
            info.Parameters["Name"] = "item05";
            odbc.ExecuteRowMapper(info, typeof(ItemRow).AssemblyQualifiedName);
            Assert.Equal(new[] { 6 }, info.List.Cast<ItemRow>().Select(r => r.Qty));

            GenericService generic = new GenericService { Dao = new GenericDao { AdoTemplate = new Spring.Data.Generic.AdoTemplate(DataSetup.Provider("?")) } };
            // StartRecord 50 lies past the 12 rows, so the last page is returned: rows 10 and 11
            // in descending order, Qty 1 and 0.
            QueryInfo last = new QueryInfo { CustomSQL = "select name, qty from data_item where qty >= :Qty", TotalCount = 1, StartRecord = 50, PageSize = 5 };
            last.Parameters["Qty"] = 0;
            last.OrderBy.Add("qty desc");
            Assert.Equal(new[] { 1, 0 }, generic.ExecuteRowMapper<ItemRow>(last).Select(r => r.Qty));
            Assert.Equal(12, last.TotalCount);
            last.TotalCount = 1;
            last.StartRecord = 0;
            last.PageSize = 1;
            Assert.Equal(new[] { 11 }, generic.ExecuteRowMapper<ItemRow>(last).Select(r => r.Qty));

            // The parameters are added in the reverse order of their place in the SQL, yet the '?'
            // binding still counts 8 (qty >= 3 without item05); Min is unchanged and a second call
            // gives the same count.
            QueryInfo count = new QueryInfo { CustomSQL = "select count(*) from data_item where qty >= :Min and name <> :Skip" };
            count.Parameters["Skip"] = "item05";
            count.Parameters["Min"] = 3;
            Assert.Equal(8L, Convert.ToInt64(generic.ExecuteScalar(count)));
            Assert.Equal(3, count.Parameters["Min"]);
            Assert.Equal(8L, Convert.ToInt64(generic.ExecuteScalar(count)));

            // Through ODBC the function's result comes back in RETURN_VALUE: Qty 8 to 11 gives 4.
            QueryInfo proc = new QueryInfo { NamedQuery = "data_total", TotalCount = 1 };
            proc.Parameters["RETURN_VALUE"] = DBNull.Value;
            proc.Parameters["p_min"] = 8;
            odbc.ExecuteScalar(proc);
            Assert.Equal(4L, Convert.ToInt64(proc.Parameters["RETURN_VALUE"]));
        }

        [Fact]
        public void GenericServiceKeepsOrderAndPages()
        {
            List<DataItem> items = DataSetup.Reset(8);
            GenericService generic = DataSetup.Generic;
            Assert.Equal(8, generic.FindAll<DataItem>().Count);
            Assert.Equal("item02", DataSetup.InScope(() => generic.FindById<DataItem>(items[2].Id).Name));

            QueryInfo info = DataSetup.Query("from DataItem i", 3);
            info.OrderBy.Add("i.Qty DESC");
            // Qty >= 3 among 0..7, ordered descending, gives 7 down to 3; the page at StartRecord
            // 2 of size 2 is 5 and 4.
            Assert.Equal(new[] { 7, 6, 5, 4, 3 }, generic.FindList<DataItem>(info).Select(i => i.Qty));
            info.TotalCount = 1;
            info.StartRecord = 2;
            info.PageSize = 2;
            generic.FindByQueryInfo<DataItem>(info);
            Assert.Equal(5, info.TotalCount);
            Assert.Equal(new[] { 5, 4 }, info.List.Cast<DataItem>().Select(i => i.Qty));
            QueryInfo shaped = DataSetup.Query("select i.Name as Name, i.Qty as Qty from DataItem i", 6);
            // Here the transformer is a Type rather than a name; Qty >= 6 counts 2 rows, and a
            // page of size 1 holds one.
            shaped.Transformer = typeof(ItemRow);
            shaped.TotalCount = 1;
            shaped.PageSize = 1;
            generic.FindByQueryInfo<ItemRow>(shaped);
            Assert.Equal(2, shaped.TotalCount);
            Assert.Single(shaped.List);

            QueryInfo rows = new QueryInfo { CustomSQL = "select name, qty from data_item where qty > :Qty" };
            rows.Parameters["Qty"] = 5;
            rows.OrderBy.Add("qty desc");
            // Qty > 5 leaves item07 and item06, and two rows are updated.
            Assert.Equal(new[] { "item07", "item06" }, generic.ExecuteRowMapper<ItemRow>(rows).Select(r => r.Name));
            Assert.Equal(new[] { "item07", "item06" }, generic.ExecuteDataSet(rows).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            QueryInfo update = new QueryInfo { CustomSQL = "update data_item set code = :Code where qty > :Qty" };
            update.Parameters["Code"] = "big";
            update.Parameters["Qty"] = 5;
            Assert.Equal(2, generic.ExecuteNonQuery(update));
        }

        [Fact]
        public void InspectorServiceLogsWatchedIds()
        {
            CapturingLoggerFactoryAdapter log = TestSupport.Log;
            List<DataItem> items = DataSetup.Reset(3);
            InspectorService inspector = DataSetup.NewCommon(new InspectorService(), ":");
            // A comma-separated list of ids; only FindById and SaveOrUpdate on a listed id are
            // logged, under InspectorService's logger.
            inspector.InspectIds = items[1].Id + ",other";
            Func<string[]> logged = () => log.LoggerEvents.Where(e => e.Source.Name == typeof(InspectorService).FullName).Select(e => e.RenderedMessage).ToArray();

            DataSetup.InScope(() => inspector.FindById(typeof(DataItem), items[0].Id, null, null));
            Assert.Empty(logged());
            DataSetup.InScope(() => inspector.FindById(typeof(DataItem), items[1].Id, null, null));
            Assert.Contains(logged(), m => m.StartsWith("FindById") && m.Contains("Name : item01"));
            items[1].State.MarkDirty();
            inspector.SaveOrUpdate(items[1]);
            Assert.Contains(logged(), m => m.StartsWith("SaveOrUpdate"));
            Assert.Throws<ArgumentException>(() => inspector.SaveOrUpdate(new ItemRow()));
        }

        [Fact]
        public void CommonServiceCacheAddsGetsAndRemoves()
        {
            // Add, get and remove on the cache need no database.
            CommonService service = new CommonService { Cache = new InMemoryCache { TimeToLive = TimeSpan.FromMinutes(1) } };
            service.AddCache("k", 42);
            Assert.Equal(42, service.GetCache("k"));
            service.RemoveCache("k");
            Assert.Null(service.GetCache("k"));
        }

        [Fact]
        public void LobUserTypeSavesAndReadsBackAString()
        {
            DataSetup.Reset(0);
            // A long string with non-ASCII characters must round-trip unchanged through the
            // NoteText column.
            string note = string.Concat(Enumerable.Repeat("长文本 long text ", 500));
            DataItem item = new DataItem { Name = "lob", Note = note };
            item.State.MarkNew();
            Common.SaveOrUpdate(item);
            DataItem loaded = DataSetup.InScope(() => (DataItem)Common.FindById(typeof(DataItem), item.Id, null, null));
            Assert.Equal(note, loaded.Note);
        }

        [Fact]
        public void LicenceRefusesKeys()
        {
            // No key resource is embedded, and both validators return false for the keys given.
            Assert.Null(typeof(LicenseValidator).Assembly.GetManifestResourceStream("Framework.Impl.public.key"));
            Assert.False(LicenseValidator.MatchPublicKey("any key"));
            Assert.False(LicenseValidator.MatchPublicKey(string.Empty));
            Assert.False(WebHelper.WebControls.LicenseValidator.MatchPublicKey("any key"));
        }
    }
}
