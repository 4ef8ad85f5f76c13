/*
 * Converts values between bound data and ASP.NET web controls in both directions. SetControlValue
 * normalizes a value, formats it to a string and writes it into a TextBox, ListControl, CheckBox
 * or Label. GetControlValue reads a TextBox, ListControl or CheckBox back and converts the result
 * with ChangeType. GetNullInternal supplies the per-type "empty" value that SetControlValue shows
 * as blank, and ChangeType maps input onto enum and Nullable targets before falling back to
 * Convert.ChangeType.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace WebHelper.Web.UI
{
	/// <summary>
	/// 绑定工具。
	/// </summary>
    internal static class BindUtil
    {
        /// <summary>
        /// 清空控件的值。
        /// </summary>
        /// <param name="UIControl"></param>
        public static void ClearControlValue(WebControl UIControl)
        {
            // Dispatch order matters: only a TextBox, ListControl, CheckBox or Label is cleared,
            // any other WebControl is left as it is. ListControl is reset to its first item, which
            // throws if the list has no items.
            if (UIControl is TextBox)
                (UIControl as TextBox).Text = string.Empty;
            else if (UIControl is ListControl)
                (UIControl as ListControl).SelectedIndex = 0;
            else if (UIControl is CheckBox)
                (UIControl as CheckBox).Checked = false;
            else if (UIControl is Label)
                (UIControl as Label).Text = string.Empty;
        }

        /// <summary>
        /// 设置控件的显示内容。
        /// </summary>
        /// <param name="data"></param>
        public static void SetControlValue(object data, Type dataType, WebControl UIControl)
        {
            // Everything written to the control passes through this one string, so every control
            // type gets the same formatting of the value.
            string strValue = null;

            // 几种特殊情况。
            if (dataType != null)
            {
                // 如果是Nullable类型，则将NullValue转换为null值。
                if (data != null && data.Equals(GetNullInternal(dataType)))
                    data = null;

                // 如果是枚举类型, 则必须先转换为基础整数类型。
                // A nullable enum's value is an enum too.
                if (dataType.IsEnum || data != null && data.GetType().IsEnum)
                {
                    // The enum is shown as its number. For example, a member whose underlying
                    // value is 3 is written as "3", which ChangeType can later parse back.
                    try
                    {
                        // When data is null, Convert.ToInt32 yields 0, so an enum property mapped
                        // to null is still shown as 0.
                        data = Convert.ToInt32(data);
                    }
                    catch (Exception e)
                    {
                        // Wraps the conversion error with the control ID so the failing field can
                        // be found.
                        throw new Exception(
                            string.Format("'{0}' Convert '{1}' from Enum to Int32 failed.", UIControl.ID, data), e);
                    }
                }
            }

            // Value Format.
            string strFormat = UIControl.Attributes["Format"];
            // The control's "Format" attribute is a composite format string applied to the raw
            // data. For example, "{0:yyyy-MM-dd}" with a DateTime gives a date-only text. When
            // data has been mapped to null, the placeholder formats as empty.
            if (strFormat != null)
                strValue = string.Format(strFormat, data);
            else
                strValue = Convert.ToString(data);

            // Only the four handled control types receive the value. Any other WebControl is
            // silently ignored.
            if (UIControl is TextBox)
                (UIControl as TextBox).Text = strValue;
            else if (UIControl is ListControl)
            {
                // A value missing from the list makes SelectedValue throw; that error is
                // swallowed and the previous selection cleared, so no stale item stays selected.
                try
                {
                    (UIControl as ListControl).SelectedValue = strValue;
                }
                catch
                {
                    (UIControl as ListControl).ClearSelection();
                }
            }
            else if (UIControl is CheckBox)
            {
                // The check depends on string length. An empty string (from null data) unchecks
                // the box. One character means unchecked only for "0" and checked for anything
                // else, such as "1". Longer text must be "True" or "False" for bool.Parse, or it
                // throws.
                if (strValue.Length == 0)
                    (UIControl as CheckBox).Checked = false;
                else if (strValue.Length == 1) // 0 '0' '1' "True" "False"
                    (UIControl as CheckBox).Checked = strValue.Equals("0") ? false : true;
                else
                    (UIControl as CheckBox).Checked = bool.Parse(strValue);
            }
            else if (UIControl is Label)
                (UIControl as Label).Text = strValue;
        }

        /// <summary>
        /// 获取控件的值。
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="UIControl"></param>
        /// <returns></returns>
        public static object GetControlValue(Type dataType, WebControl UIControl)
        {
            // Null is the result for a disabled control, for empty input and for an unsupported
            // control type, so callers cannot tell these cases apart.
            object value = null;

            // 控件是否可用，不可用则直接返回null。
            if (!UIControl.Enabled)
                return value;

            // 获取控件的值。
            if (UIControl is TextBox)
                value = (UIControl as TextBox).Text.Trim();
            else if (UIControl is ListControl)
                value = (UIControl as ListControl).SelectedValue;
            else if (UIControl is CheckBox)
                value = (UIControl as CheckBox).Checked ? 1 : 0;
            else
                return value;
            // A CheckBox yields a boxed int, which never equals string.Empty, so it always goes on
            // to conversion. Only an empty TextBox or empty SelectedValue becomes null.
            if (value.Equals(string.Empty))
                value = null;
            else
            {
                // 根据数据类型进行转换。
                if (dataType != null)
                {
                    // With no dataType, the raw string (or 0/1 for a CheckBox) is returned
                    // unconverted.
                    try
                    {
                        // Example: TextBox "  42 " is trimmed to "42" and converted for dataType
                        // int? into the int 42 through the Nullable branch of ChangeType.
                        value = ChangeType(value, dataType);

                    }
                    catch (Exception e)
                    {
                        // As in SetControlValue, the error is rethrown with the control ID, the
                        // offending value and the target type name.
                        throw new Exception(
                            string.Format("'{0}' convert '{1}' to Type '{2}' failed.", UIControl.ID, value, dataType.Name), e);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// 从基础类型向可null类型转换时，基础类型的空值将映射为null值。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="conversionType"></param>
        /// <returns></returns>
        public static object ChangeType(object value, Type conversionType)
        {
            // 处理枚举。
            if (conversionType.IsEnum) return Enum.Parse(conversionType, Enum.GetName(conversionType, Convert.ToInt32(value)));

            // 处理可null类型。
            if (conversionType.IsGenericType &&
                conversionType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                // A null value for a Nullable target is returned as null without conversion. A
                // null value for a non-nullable target goes on to Convert.ChangeType.
                if (value == null)
                    return null;
                // NullableConverter is used only to obtain the wrapped type, so int? is converted
                // as int.
                NullableConverter nullableConverter = new NullableConverter(conversionType);
                // From here on, conversionType is the underlying type, so Convert.ChangeType below
                // never sees a Nullable type.
                conversionType = nullableConverter.UnderlyingType;
                // A nullable enum is read as its enum.
                if (conversionType.IsEnum) return ChangeType(value, conversionType);
            }

            // 使用标准的类型转换函数。
            return Convert.ChangeType(value, conversionType);
        }

        /// <summary>
        /// 返回表示空引用的结果。
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object GetNullInternal(Type type)
        {
            // Reference types skip this block and fall through to return null.
            if (type.IsValueType)
            {
                // 可null类型，返回null。
                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    return null;

                // 枚举类型。
                if (type.IsEnum)
                    return GetNullInternal(Enum.GetUnderlyingType(type));

                // 基础数据类型。
                if (type.IsPrimitive)
                {
                    // Each primitive returns a zero boxed as that exact type. This matters because
                    // SetControlValue compares with Equals, and a boxed int 0 does not equal a
                    // boxed long 0.
                    if (type == typeof(int))
                    {
                        // Example: dataType int with data 0 matches this value, so SetControlValue
                        // shows an empty TextBox instead of "0".
                        return 0;
                    }
                    else if (type == typeof(double))
                    {
                        return 0d;
                    }
                    else if (type == typeof(short))
                    {
                        return (short)0;
                    }
                    else if (type == typeof(sbyte))
                    {
                        return (sbyte)0;
                    }
                    else if (type == typeof(long))
                    {
                        return 0L;
                    }
                    else if (type == typeof(byte))
                    {
                        return (byte)0;
                    }
                    else if (type == typeof(ushort))
                    {
                        return (ushort)0;
                    }
                    else if (type == typeof(uint))
                    {
                        return 0u;
                    }
                    else if (type == typeof(ulong))
                    {
                        return 0ul;
                    }
                    else if (type == typeof(float))
                    {
                        return 0f;
                    }
                    else if (type == typeof(bool))
                    {
                        // For bool, false counts as empty, so a false value is written as blank
                        // and an associated CheckBox is unchecked.
                        return false;
                    }
                    else if (type == typeof(char))
                    {
                        // The null character counts as the empty char.
                        return '\0';
                    }
                }
                else
                {
                    // 非数值类型。
                    if (type == typeof(DateTime))
                    {
                        // DateTime.MinValue counts as empty, so an unset date displays as blank.
                        return DateTime.MinValue;
                    }
                    else if (type == typeof(Decimal))
                    {
                        // new Decimal() is decimal zero.
                        return new Decimal();
                    }
                    else if (type == typeof(Guid))
                    {
                        // Guid.Empty counts as the empty Guid.
                        return Guid.Empty;
                    }
                    else if (type == typeof(TimeSpan))
                    {
                        // For TimeSpan, MinValue is used as the empty value, not TimeSpan.Zero.
                        return TimeSpan.MinValue;
                    }
                }
            }
            // Reached for reference types and for value types not listed above, such as
            // user-defined structs. Those types have no empty value to match against.
            return null;
        }
           
    }
}
