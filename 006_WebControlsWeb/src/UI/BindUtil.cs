/*
 * Converts between WebControl state and typed values for the binding code. GetControlValue reads a
 * TextBox, DropDownList or CheckBox, turns empty text into null and converts the rest with
 * ChangeType. SetControlValue goes the other way and treats a type's default from GetNullInternal
 * as no value, so zero or DateTime.MinValue shows as blank. ClearControlValue resets controls by
 * their type name.
 */
namespace WebControls.Web.UI
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;

    using System.ComponentModel;

    internal static class BindUtil
    {
        /// <summary>
        /// Unwraps Nullable&lt;T&gt; first, so null stays null and other values convert to the
        /// underlying type. Enums parse from a name or number string, with null read as 0;
        /// everything else goes through Convert.ChangeType, which uses the current culture and
        /// throws on text it cannot parse. Example: "5" to int? gives 5.
        /// </summary>
        public static object ChangeType(object value, Type conversionType)
        {
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) {
                if (value == null) {
                    return null;
                }

                NullableConverter nullableConverter = new NullableConverter(conversionType);
                conversionType = nullableConverter.UnderlyingType;
            }
            if (conversionType.IsEnum) {
                return Enum.Parse(conversionType, value==null?"0":value.ToString());
            }
            else
            return Convert.ChangeType(value, conversionType);
        }

        #region "取表单值"
        /// <summary>
        /// Matches the exact runtime type name, so subclasses of these controls are left unchanged;
        /// a DropDownList goes back to its first item.
        /// </summary>
        public static void ClearControlValue(WebControl UIControl) {
            string strCompName = UIControl.GetType().Name;
            if (strCompName != null) {
                if (strCompName == "TextBox")
                    ((TextBox)UIControl).Text =  string.Empty;
                else if (strCompName == "DropDownList")
                    ((DropDownList)UIControl).SelectedIndex = 0;
                else if (strCompName == "CheckBox")
                    ((CheckBox)UIControl).Checked = false;
                else if (strCompName == "Label")
                    ((Label)UIControl).Text =  string.Empty;
            }

        }

        /// <summary>
        /// A disabled control, or one of another type, yields null. Example: TextBox text " 42 "
        /// with dataType int trims to "42" and returns 42; blank text returns null without
        /// conversion; a checked CheckBox gives 1, which is then converted to dataType.
        /// </summary>
        public static object GetControlValue(Type dataType, WebControl UIControl)
        {
            object obj = null;
            if(UIControl.Enabled){
              if(UIControl is TextBox)
                  obj = ((TextBox)UIControl).Text.Trim();
              else if ((UIControl is DropDownList ))
                  obj = ((DropDownList)UIControl).SelectedValue;
              else if((UIControl is CheckBox ))
                  obj = ((CheckBox)UIControl).Checked?1:0;
            
            }

            if (obj == null)
                return obj;
            
            if (obj.Equals(string.Empty))
                obj = null;
            else
                obj = ChangeType(obj, dataType);

            return obj;
        }

        /// <summary>
        /// Returns the value SetControlValue treats as empty: zero or false for primitives, the
        /// underlying zero for enums, MinValue for DateTime and TimeSpan, Guid.Empty, and null for
        /// Nullable, reference types and unlisted structs.
        /// </summary>
        public static object GetNullInternal(Type type) {
            if (type.IsValueType) {
                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) {
                    return null;
                }
                if (type.IsEnum) {
                    return GetNullInternal(Enum.GetUnderlyingType(type));
                }
                else if (type.IsPrimitive) { // Boolean, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, IntPtr, UIntPtr, Char, Double, and Single.
                    if (type == typeof(int)) {
                        return 0;
                    }
                    if (type == typeof(double)) {
                        return (double)0;
                    }
                    if (type == typeof(short)) {
                        return (short)0;
                    }
                    if (type == typeof(sbyte)) {
                        return (sbyte)0;
                    }
                    if (type == typeof(long)) {
                        return (long)0;
                    }
                    if (type == typeof(byte)) {
                        return (byte)0;
                    }
                    if (type == typeof(ushort)) {
                        return (ushort)0;
                    }
                    if (type == typeof(uint)) {
                        return (uint)0;
                    }
                    if (type == typeof(ulong)) {
                        return (ulong)0;
                    }
                    if (type == typeof(float)) {
                        return (float)0;
                    }
                    if (type == typeof(bool)) {
                        return false;
                    }
                    if (type == typeof(char)) {
                        return '\0';
                    }
                }
                else { //DateTime, Decimal, Guid, TimeSpan
                    if (type == typeof(DateTime)) {
                        return DateTime.MinValue;
                    }
                    if (type == typeof(decimal)) {
                        return decimal.Zero;
                    }
                    if (type == typeof(Guid)) {
                        return Guid.Empty;
                    }
                    if (type == typeof(TimeSpan)) {
                        return TimeSpan.MinValue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Data equal to its type's default is shown as empty, so 0 or false displays as nothing. A
        /// Format attribute is applied with string.Format, for example {0:yyyy-MM-dd}; otherwise
        /// enums show their numeric value and other data uses Convert.ToString.
        /// </summary>
        public static void SetControlValue(object data, Type dataType, WebControl UIControl)
        {
            string strValue = null;
            if (data != null && data.Equals(GetNullInternal(dataType))) {
                data = null;
            }
            string formatter = UIControl.Attributes["Format"];
            if (formatter != null)
                strValue = string.Format(formatter, data);
            else {
                if (data != null) {
                    if (data.GetType().IsEnum)
                        strValue = ((Enum)data).ToString("D");
                    else
                        strValue = Convert.ToString(data);
                }
            }
            string strCompName = UIControl.GetType().Name;
            if (strCompName != null) {
                if (strCompName == "TextBox")
                    ((TextBox)UIControl).Text = strValue;
                else if (strCompName == "DropDownList") {
                    // A value missing from the list makes SelectedValue throw; the exception is
                    // dropped and the earlier selection stays.
                    try {
                        ((DropDownList)UIControl).SelectedValue = strValue;
                    } catch { }
                } else if (strCompName == "CheckBox") {
                    // A one-character value checks the box unless it is "0"; longer text must be
                    // "True" or "False" for bool.Parse, as Convert.ToString(true) gives "True".
                    if (string.IsNullOrEmpty(strValue))
                        ((CheckBox)UIControl).Checked = false;
                    else if (strValue.Length == 1)
                        ((CheckBox)UIControl).Checked = !strValue.Equals("0");
                    else
                        ((CheckBox)UIControl).Checked = bool.Parse(strValue);

                } else if (strCompName == "Label")
                    ((Label)UIControl).Text = strValue;
            }

        }
        #endregion
    }
}
