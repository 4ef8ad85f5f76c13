using System.Collections;
using NHibernate;
using NHibernate.Proxy;

namespace Framework.Impl.Service
{
	/// <summary>
	/// Prepares NHibernate results before they leave a service: proxies replaced by their objects,
	/// lazy values loaded or cut off along dotted property paths.
	/// </summary>
	public static class ServiceHelper
	{
		public static void InitNHibernateProxy(ref object obj)
		{
			INHibernateProxy proxy = obj as INHibernateProxy;
			if (proxy != null)
				obj = proxy.HibernateLazyInitializer.GetImplementation();
		}

		/// <summary>
		/// Initialises the lazy value along each path, e.g. "Orders.Customer", for each item of a
		/// list or collection on the way.
		/// </summary>
		public static void InitProperties(object obj, string[] paths)
		{
			foreach (string path in paths)
				Walk(obj, path.Split('.'), 0, false);
		}

		/// <summary>Sets the property at the end of each path to null.</summary>
		public static void UnInitProperties(object obj, string[] paths)
		{
			foreach (string path in paths)
				Walk(obj, path.Split('.'), 0, true);
		}

		private static void Walk(object obj, string[] names, int i, bool clear)
		{
			if (obj == null)
				return;
			if (obj is IEnumerable && !(obj is string))
			{
				foreach (object item in (IEnumerable)obj)
					Walk(item, names, i, clear);
				return;
			}
			if (clear && i == names.Length - 1)
			{
				ReflectionUtil.SetPropertyValue(obj, names[i], null);
				return;
			}
			object value = ReflectionUtil.GetPropertyValue(obj, names[i]);
			if (!clear)
				NHibernateUtil.Initialize(value);
			if (i + 1 < names.Length)
				Walk(value, names, i + 1, clear);
		}
	}
}
