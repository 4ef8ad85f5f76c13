/*
 * Turns enum types into lists of bindable items that pair a value with localized display text. The
 * generic EnumDataSource<EnumType> wraps each declared value in a nested EnumAdapter. The
 * non-generic EnumDataSource takes a Type at run time and builds EnumAdapter objects that hold the
 * integer value and serialize as a data contract with Code and Name. Both get their text from
 * EnumItemDescriptionAttribute.GetDisplayValue using the current thread's UI culture.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

namespace Utility.Support
{
    public class EnumDataSource<EnumType>:List<EnumDataSource<EnumType>.EnumAdapter>
    {
        public EnumDataSource()
        {
            // Any type argument that is not an enum is rejected at construction with
            // NotSupportedException.
            if (!typeof(EnumType).IsEnum)
            {
                throw new NotSupportedException ("Can not support type: " + typeof (EnumType).FullName);
            }

            // Items follow the order of Enum.GetValues, which sorts them by underlying value.
            foreach (EnumType value in Enum.GetValues(typeof (EnumType)))
            {
                Add(new EnumAdapter(value));
            }
        }

        /// <summary>
        /// 描述(Description)属性显示类型
        /// </summary>
        public sealed class EnumAdapter
        {
            EnumType _value;

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="value"></param>
            public EnumAdapter(EnumType value)
            {
                // Only declared values are accepted, so a flag combination or cast integer that
                // the enum does not name throws ArgumentException.
                if (!Enum.IsDefined(typeof(EnumType), value))
                {
                    throw new ArgumentException(string.Format("{0} is not defined in {1}", value, typeof(EnumType).Name), "value");
                }
                _value = value;
            }

            /// <summary>
            /// 值
            /// </summary>
            public EnumType Value
            {
                get { return _value; }
            }

            /// <summary>
            /// 值
            /// </summary>
            public int IntValue
            {
                get { return Convert.ToInt32(_value); }
            }

            /// <summary>
            /// 显示值
            /// </summary>
            public string DisplayValue
            {
                get
                {
                    // The text is looked up again on every read, using the UI culture current at
                    // that moment.
                    return EnumItemDescriptionAttribute.GetDisplayValue(_value, typeof(EnumType),Thread.CurrentThread.CurrentUICulture);
                }
            }
        }
    }

    public class EnumDataSource : List<Utility.Support.EnumAdapter>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public EnumDataSource()
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        public EnumDataSource(Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new NotSupportedException ("Can not support type: " + enumType.FullName);
            }

            foreach (object value in Enum.GetValues(enumType))
            {
                // Each value is converted to int, so an enum value outside the int range throws
                // OverflowException here.
                Add(new EnumAdapter(enumType, Convert.ToInt32(value)));
            }
        }
    }

    /// <summary>
    /// the DataContract for EnumAdapter
    /// </summary>
    [DataContract(Namespace = "Contract.Domain")]
    public class EnumAdapter
    {
        /// <summary>
        /// EnumType is not a data member, so a deserialized adapter carries only Code and Name.
        /// </summary>
        Type EnumType;
        string display;
        int id;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EnumAdapter(Type type, int value)
        {
            // Enum.ToObject turns the integer into the enum so that IsDefined can check it;
            // numbers the enum does not declare throw.
            if (!Enum.IsDefined(type, Enum.ToObject(type, value)))
            {
                throw new ArgumentException(string.Format("{0} is not defined in {1}", value, type.Name), "value");
            }
            EnumType = type;
            IntValue = value;
        }

        /// <summary>
        /// 值
        /// </summary>
        [DataMember(Name="Code")]
        public int IntValue
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 显示值
        /// </summary>
        [DataMember(Name = "Name")]
        public string DisplayValue
        {
            get
            {
                // The text is resolved once, on first read, with the UI culture of that moment,
                // and then kept. When the setter or a deserialized Name has already filled it, no
                // lookup happens.
                if (display == null)
                    display = EnumItemDescriptionAttribute.GetDisplayValue(IntValue, EnumType ,Thread.CurrentThread.CurrentUICulture);
                return display;
            }
            set
            {
                display = value;
            }
        }
    }
}
