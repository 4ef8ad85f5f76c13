// Stand-in for Spring.NET's Spring.Context.Support: the process-wide context registry and one plain
// context that holds named objects registered by the program's start.
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private static IApplicationContext context;

        /// <summary>Makes the context the one GetContext hands out.</summary>
        public static void RegisterContext(IApplicationContext ctx)
        {
            context = ctx;
        }

        public static IApplicationContext GetContext()
        {
            if (context == null)
                throw new InvalidOperationException("No application context has been registered.");
            return context;
        }
    }

    /// <summary>A context holding named objects in the order they were registered.</summary>
    public class StaticApplicationContext : IApplicationContext
    {
        private readonly OrderedDictionary objects = new OrderedDictionary();

        public string Name { get; set; }

        public void RegisterObject(string name, object obj)
        {
            lock (objects)
                objects[name] = obj;
        }

        public object GetObject(string name)
        {
            lock (objects)
                return objects[name];
        }

        public object GetObject(string name, Type requiredType)
        {
            object obj = GetObject(name);
            if (obj != null && requiredType != null && !requiredType.IsInstanceOfType(obj))
                throw new InvalidCastException(string.Format("Object '{0}' is a {1}, not a {2}.", name, obj.GetType().FullName, requiredType.FullName));
            return obj;
        }

        public IDictionary GetObjectsOfType(Type type)
        {
            IDictionary found = new OrderedDictionary();
            lock (objects)
            {
                foreach (DictionaryEntry entry in objects)
                    if (type.IsInstanceOfType(entry.Value))
                        found.Add(entry.Key, entry.Value);
            }
            return found;
        }
    }
}
