using System;
using System.Reflection;

namespace Framework.Impl.Service
{
	/// <summary>
	/// Public instance properties read and written by name.
	/// </summary>
	public static class ReflectionUtil
	{
		/// <summary>The property, or null when the object has none of that name.</summary>
		public static PropertyInfo GetProperty(object obj, string name)
		{
			return obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
		}

		public static object GetPropertyValue(object obj, string name)
		{
			return RequiredProperty(obj, name).GetValue(obj, null);
		}

		public static void SetPropertyValue(object obj, string name, object value)
		{
			RequiredProperty(obj, name).SetValue(obj, value, null);
		}

		private static PropertyInfo RequiredProperty(object obj, string name)
		{
			PropertyInfo property = GetProperty(obj, name);
			if (property == null)
				throw new ArgumentException(string.Format("{0} has no property '{1}'.", obj.GetType().FullName, name));
			return property;
		}
	}
}
