/*
 * Uses reflection on NHibernate's AbstractQueryImpl so callers can replace a query's text after
 * the query is built and read its named parameter-list map. A separate helper adds a UInt16-typed
 * value under a given key to a parameter dictionary. The Type and FieldInfo objects are looked up
 * on first use and kept in static fields that every caller shares.
 */
using System;
using System.Security.Cryptography;
using NHibernate.UserTypes;
using NHibernate.SqlTypes;
using System.Data;
using NHibernate;
using NHibernate.Stat;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Security;
using System.Reflection;
using System.IO.Compression;
namespace Framework.Impl.Dao
{
    public class NHibernateHack
    {
        /// <summary>
        /// These caches are filled on first read by the properties below. Null means the lookup has
        /// not happened yet.
        /// </summary>
        static Type abstractQueryType;
        static FieldInfo queryStringField;
        static FieldInfo namedParameters;
        static FieldInfo namedParameterLists;

        static Type tAbstractQuery
        {
            get
            {
                if (abstractQueryType == null)
                    abstractQueryType = typeof(NHibernate.Impl.AbstractQueryImpl);
                return abstractQueryType;
            }

        }

        /// <summary>
        /// If NHibernate has no private instance field named queryString, GetField returns null and
        /// the SetValue call below throws.
        /// </summary>
        static FieldInfo fQueryString
        {
            get
            {
                if (queryStringField == null)
                    queryStringField = tAbstractQuery.GetField("queryString", BindingFlags.Instance | BindingFlags.NonPublic);
                return queryStringField;
            }
        }

        static FieldInfo fNamedParameters
        {
            get
            {
                if (namedParameters == null)
                    namedParameters = tAbstractQuery.GetField("namedParameters", BindingFlags.Instance | BindingFlags.NonPublic);
                return namedParameters;
            }
        }


        static FieldInfo fNamedParameterLists
        {
            get
            {
                if (namedParameterLists == null)
                    namedParameterLists = tAbstractQuery.GetField("namedParameterLists", BindingFlags.Instance | BindingFlags.NonPublic);
                return namedParameterLists;
            }
        }

        /// <summary>
        /// This works only when q is an AbstractQueryImpl. For any other IQuery, FieldInfo.SetValue
        /// throws ArgumentException.
        /// </summary>
        public static void SetQueryString(IQuery q, string newQueryString)
        {
            fQueryString.SetValue(q, newQueryString);
        }

        public static void AddTypedValue(IDictionary di, string key)
        {
            // The value is an empty object array typed as UInt16. Adding a key the dictionary
            // already holds makes Add throw.
            NHibernate.Engine.TypedValue tv = new NHibernate.Engine.TypedValue(NHibernateUtil.UInt16, new object[0]);
            di.Add(key, tv);

        }

        //注意此函数谨慎使用。现在系统里绝大多数查询都不使用参数，故任何查询如果出现是调用这个方法的话会导致难以解释的执行方式(特别是使用join-fetch的)，
        //故请注意不要使用这个方法。
        public static IDictionary GetNamedParameterMap(IQuery q)
        {
            // This returns the same dictionary object the query holds, so changes made through it
            // act on q.
            return (IDictionary)fNamedParameterLists.GetValue(q);
        }
    }

}
