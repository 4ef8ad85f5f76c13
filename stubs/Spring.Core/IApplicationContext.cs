// Stand-in for Spring.NET's Spring.Context.IApplicationContext: the lookups the framework calls.
using System;
using System.Collections;

namespace Spring.Context
{
    public interface IApplicationContext
    {
        string Name { get; set; }

        object GetObject(string name);

        object GetObject(string name, Type requiredType);

        /// <summary>Name to object of every registered object assignable to the type.</summary>
        IDictionary GetObjectsOfType(Type type);
    }
}
