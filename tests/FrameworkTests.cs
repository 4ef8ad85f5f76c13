/*
 * Tests for the framework core: entity state flags, the known-type list for service contracts,
 * application context lookup, named caches and query text building. Several tests register objects
 * into TestSupport.Context, and ApplicationContext.GetContext then serves that context under the
 * name "tests". The context test depends on exactly one Version being registered when it makes its
 * unnamed typed lookup.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Threading;
using Framework;
using Framework.Domain;
using Framework.IService;
using Framework.Proxy;
using Framework.Proxy.Caching;
using Framework.Proxy.Context;
using Spring.Caching;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void EntityStateMarksReplaceAndPropertiesCombine()
        {
            EntityState state = new Entity().State;
            Assert.True(state.Loaded);
            state.Dirty = true;
            // Setting Dirty on a freshly loaded state gives 3, and clearing New, which is already
            // off, leaves the value at 3.
            Assert.Equal(3, state.V);
            state.New = false;
            Assert.Equal(3, state.V);
            // MarkNew replaces the whole value rather than adding a flag: Loaded and Dirty both
            // drop, as the ToString text shows, leaving 8.
            state.MarkNew();
            Assert.Equal(8, state.V);
            Assert.Equal("State: [New=True], [Loaded=False], [Dirty=False], [Deleted=False]", state.ToString());
            state.MarkDeleted();
            // MarkDeleted likewise clears New instead of adding to it.
            Assert.True(state.Deleted && !state.New);
        }

        [Fact]
        public void KnownTypesHoldTheSeedsAndTheDataContracts()
        {
            Type[] types = KnownTypesProvider.GetKnownTypes(typeof(ICommonService));
            Assert.Contains(typeof(DataSet), types);
            Assert.Contains(typeof(QueryInfo), types);
            Assert.Contains(typeof(Entity), types);
            // The contract-specific list must have as many entries as the parameterless list once
            // duplicates are removed from the latter.
            Assert.Equal(types.Length, KnownTypesProvider.GetKnownTypes().Distinct().Count());
        }

        [Fact]
        public void ContextServesARegistrationMadeAfterAnEarlyCall()
        {
            // EarlyCallThenStart leaves its answer in the "result" slot of its domain. A fresh
            // domain keeps its first GetContext call free of any context registered elsewhere in
            // this run.
            Assert.Equal("late", TestSupport.InFreshDomain(EarlyCallThenStart, null));
        }

        private static void EarlyCallThenStart()
        {
            // With nothing registered the lookup fails. The registration that follows must still
            // be picked up, so the failed call cannot leave a cached result behind.
            Assert.Throws<InvalidOperationException>(() => ApplicationContext.GetContext());
            Spring.Context.Support.ContextRegistry.RegisterContext(new Spring.Context.Support.StaticApplicationContext { Name = "late" });
            AppDomain.CurrentDomain.SetData("result", ApplicationContext.GetContext().Name);
        }

        [Fact]
        public void ContextLooksUpByNameAndType()
        {
            TestSupport.Context.RegisterObject("fw.list", new ArrayList { 1 });
            TestSupport.Context.RegisterObject("fw.stamp", new Version(1, 2));
            IApplicationContext ctx = ApplicationContext.GetContext();
            Assert.Same(ctx, ApplicationContext.GetContext());
            Assert.Equal("tests", ctx.Name);
            Assert.Same(ctx["fw.list"], ctx.GetObject("fw.list"));
            Assert.Equal(new Version(1, 2), ctx.GetObject<Version>("fw.stamp"));
            Assert.Equal(new Version(1, 2), ctx.GetObject<Version>());
            Assert.Contains("fw.stamp", ctx.GetObjectsOfType(typeof(Version)).Keys.Cast<string>());
            // xUnit's Assert.Throws checks the exact type, so an unknown name must raise
            // System.Exception itself and not a subclass.
            Assert.Throws<Exception>(() => ctx.GetObject<Version>("fw.none"));
            TestSupport.Context.RegisterObject("fw.stamp2", new Version(3, 4));
            // The unnamed typed lookup needs a single match, so it throws once fw.stamp2 adds a
            // second Version.
            Assert.Throws<Exception>(() => ctx.GetObject<Version>());
        }

        [Fact]
        public void NamedCacheStoresAndExpires()
        {
            TestSupport.Context.RegisterObject("fw.cache", new InMemoryCache());
            Framework.Proxy.ICache cache = Cache.GetObject("fw.cache");
            cache.Insert("a", 1);
            cache.Insert("b", 2);
            // Only c gets a 50 ms lifetime. The 100 ms sleep below outlasts it, while a and b have
            // no expiry.
            cache.Insert("c", 3, TimeSpan.FromMilliseconds(50));
            Assert.Equal(3, cache.Count);
            // A second GetObject on the same name reaches the same stored entries.
            Assert.Equal(2, Cache.GetObject("fw.cache").Get("b"));
            Thread.Sleep(100);
            Assert.Null(cache.Get("c"));
            Assert.Equal(new object[] { "a", "b" }, cache.Keys.Cast<object>().OrderBy(k => k));
            cache.Remove("a");
            Assert.Null(cache.Get("a"));
            cache.Insert("d", 4);
            // At this point the keys are b and d, so removing b leaves a count of 1.
            cache.RemoveAll(new[] { "b" });
            Assert.Equal(1, cache.Count);
            cache.Clear();
            Assert.Equal(0, cache.Count);
            TestSupport.Context.RegisterObject("fw.notcache", "x");
            // GetObject raises InvalidCastException for a registered object that is not a cache.
            Assert.Throws<InvalidCastException>(() => Cache.GetObject("fw.notcache"));
        }

        [Fact]
        public void QueryInfoBuildsStatements()
        {
            QueryInfo info = new QueryInfo { QueryObject = "User u" };
            Assert.Equal("from User u", info.ToHQLString());
            info.Where["Age"] = " and u.Age > :Age";
            // When there are Where clauses and QueryObject has no where, "where 1=1" is inserted
            // so that every clause can start with "and".
            Assert.Equal("from User u where 1=1 and u.Age > :Age", info.ToHQLString());
            info.QueryObject = "select u.Name from User u where u.Id is not null";
            // When QueryObject already has a where, the clauses are appended straight after it.
            Assert.Equal("select u.Name from User u where u.Id is not null and u.Age > :Age", info.ToHQLString());
            info.CustomSQL = "select * from SYS_USER u";
            // ToSQLString builds from CustomSQL in the same way.
            Assert.Equal("select * from SYS_USER u where 1=1 and u.Age > :Age", info.ToSQLString());
            Assert.Equal("", info.ToOrderBy());
            info.OrderBy.Add("u.Name");
            info.OrderBy.Add("u.Age DESC");
            // OrderBy entries are joined by commas behind a leading " order by". An empty list
            // gives an empty string.
            Assert.Equal(" order by u.Name,u.Age DESC", info.ToOrderBy());
            Assert.Equal("*", info.CountField);
            info.Parameters["Age"] = 3;
            Assert.Contains("Age = 3", info.ToString());
        }
    }
}
