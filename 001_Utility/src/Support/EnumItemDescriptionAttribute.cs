using System;
using System.Globalization;
using System.Reflection;

namespace Utility.Support
{
    /// <summary>
    /// Display text of an enum field, optionally for one culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class EnumItemDescriptionAttribute : Attribute
    {
        private readonly string description;
        private readonly string culture;

        public EnumItemDescriptionAttribute(string description)
            : this(description, null)
        {
        }

        public EnumItemDescriptionAttribute(string description, string culture)
        {
            this.description = description;
            this.culture = culture;
        }

        public string Description
        {
            get { return description; }
        }

        public string Culture
        {
            get { return culture; }
        }

        /// <summary>
        /// Returns the text of the field with the given value (an enum value or its integer) for the
        /// culture, else its text without a culture, else the field's name.
        /// </summary>
        public static string GetDisplayValue(object value, Type enumType, CultureInfo culture)
        {
            string name = Enum.GetName(enumType, value);
            if (name == null)
                return null;

            string neutral = null;
            FieldInfo field = enumType.GetField(name, BindingFlags.Public | BindingFlags.Static);
            foreach (EnumItemDescriptionAttribute attr in field.GetCustomAttributes(typeof(EnumItemDescriptionAttribute), false))
            {
                if (string.IsNullOrEmpty(attr.Culture))
                    neutral = attr.Description;
                else if (culture != null && string.Equals(attr.Culture, culture.Name, StringComparison.OrdinalIgnoreCase))
                    return attr.Description;
            }
            return neutral ?? name;
        }
    }
}
