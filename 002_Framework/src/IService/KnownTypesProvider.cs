/*
 * Supplies WCF with extra serializable types through the static GetKnownTypes methods. On the
 * first call it scans loaded assemblies whose full names match fixed substrings, and then scans
 * the caller's assembly. Each scan adds every exported type that carries DataContractAttribute
 * directly. A scan also records the assembly's full name, so later calls skip assemblies already
 * scanned. Both lists are created lazily under one shared lock, and every call returns a fresh
 * array copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;

namespace Framework.IService
{
    public static class KnownTypesProvider
    {
        /// <summary>
        /// Grows only: it is seeded with string[], object[], Hashtable and DataSet, and scans
        /// append to it. Nothing in this class removes entries.
        /// </summary>
        private static List<Type> knowTypes;
        /// <summary>
        /// Full names of scanned assemblies. Being in this list is the only thing that prevents a
        /// second scan of the same assembly.
        /// </summary>
        private static List<string> knowAssemblys;
        private static object syncObj = new object();
        static Type dataContractType = typeof(DataContractAttribute);

        private static List<Type> KnowTypes
        {
            get
            {
                // Double-checked creation: the second null test inside the lock stops two threads
                // from both building and seeding the list.
                if (knowTypes == null)
                {
                    lock (syncObj)
                    {
                        if (knowTypes == null)
                        {
                            knowTypes = new List<Type>();
                            knowTypes.Add(typeof(string[]));
                            knowTypes.Add(typeof(object[]));
                            knowTypes.Add(typeof(Hashtable));
                            knowTypes.Add(typeof(DataSet));
                        }
                    }
                }
                return knowTypes;
            }
        }

        private static List<string> KnowAssemblys
        {
            get
            {
                if (knowAssemblys == null)
                {
                    lock (syncObj)
                    {
                        if (knowAssemblys == null)
                            knowAssemblys = new List<string>();
                    }
                }
                return knowAssemblys;
            }
        }

        #region GetKnowTypesFromCallerInContainingAssemblyandAppDomain
        public static Type[] GetKnownTypes(ICustomAttributeProvider attributeTarget)
        {
            // This is an explicit cast, so a provider that is not a Type throws
            // InvalidCastException.
            var callerType = (Type)attributeTarget;
            var callerAssembly = callerType.Assembly;
            // The list is empty only before the first scan. The caller's assembly is added next,
            // so after any call it stays non-empty and the app-domain sweep is not repeated.
            // Concurrent first calls may both sweep, but the locked check in GetTypeFromAssembly
            // prevents duplicate types.
            if (KnowAssemblys.Count == 0)
                LoadAppDomainTypes();
            GetTypeFromAssembly(callerAssembly);
            // Copied under the lock that guards the adds, so no scan runs during the copy.
            lock (syncObj) return KnowTypes.ToArray();
        }

        public static Type[] GetKnownTypes()
        {
            // Gives the assembly of the method that called this overload, not this class's own
            // assembly.
            var callerAssembly = Assembly.GetCallingAssembly();
            if (KnowAssemblys.Count == 0)
                LoadAppDomainTypes();
            GetTypeFromAssembly(callerAssembly);
            lock (syncObj) return KnowTypes.ToArray();
        }

        private static void LoadAppDomainTypes()
        {
            if (KnowAssemblys.Count == 0)
            {
                var appDomainAssblys = new List<Assembly>();
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                // The match is a case-sensitive substring test on the full name. For example,
                // "Framework, Version=…" matches "Framework," and so does "MyFramework,
                // Version=…". "Framework.Data, Version=…" does not match that pattern.
                foreach (var item in assemblies)
                    if (item.FullName.IndexOf("Contract") > -1 || item.FullName.IndexOf("Framework,") > -1 || item.FullName.IndexOf("Domain") > -1)
                        appDomainAssblys.Add(item);
                foreach (var item in appDomainAssblys)
                {
                    GetTypeFromAssembly(item);
                }
            }
        }

        private static void GetTypeFromAssembly(Assembly callerAssembly)
        {
            // The unlocked test skips the lock when the assembly is already known. The test is
            // repeated under the lock because another thread may finish the same scan in between.
            if (!KnowAssemblys.Contains(callerAssembly.FullName))
            {
                lock (syncObj)
                {
                    if (!KnowAssemblys.Contains(callerAssembly.FullName))
                    {
                        // Only public, externally visible types are listed. The false argument
                        // requires the attribute on the type itself, not on a base type.
                        Type[] types = callerAssembly.GetExportedTypes();
                        foreach (Type t in types)
                            if (Attribute.IsDefined(t, dataContractType, false))
                                KnowTypes.Add(t);

                        // The name is recorded only after the scan succeeds. If GetExportedTypes
                        // throws, nothing is added and a later call retries that assembly.
                        KnowAssemblys.Add(callerAssembly.FullName);
                    }
                }
            }
        }

        #endregion

    }
}
