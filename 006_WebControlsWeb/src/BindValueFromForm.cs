/*
 * Collects posted form values whose keys follow a prefix_field_flags pattern and copies them into
 * a DataRow, a dictionary or a plain object. The constructor reads the current request's form
 * once. It wraps each matched non-empty value in a new TextBox, so BindUtil can convert it like a
 * real control, and stores it with its field name and flags in a ControlValueObject. SaveData
 * fills a container the caller passes, or one created from DataContainer. Each Bind method applies
 * the same tag filter and converts values to the target member's type.
 */
namespace WebControls.Web
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using WebControls.Web.UI;
    using System.ComponentModel;
    using System.Reflection;
    using System.Web;
    using System.Text.RegularExpressions;
    using System.Data;

    public class BindValueFromForm
    {
        List<ControlValueObject> cvObjects = null;
        /// <summary>
        /// Creates the list when the field is null or empty, so the loops below never see null.
        /// </summary>
        private List<ControlValueObject> CVObjects
        {
            get{
                if (cvObjects == null || cvObjects.Count == 0)
                {
                    cvObjects = new List<ControlValueObject>();
                }
                return cvObjects;
            }
            set
            {
                cvObjects = value;
            }
        }


        #region Constructor
        public BindValueFromForm()
        {
            RecursiveSearchControlValueObject();
        }


        #endregion


        #region Method

        /// <summary>
        /// Needs HttpContext.Current; keys without an underscore are skipped before the regex runs.
        /// Example: key txt_Name_D1 with value Tom gives field Name, flags D1 and a TextBox holding
        /// Tom.
        /// </summary>
        private void RecursiveSearchControlValueObject()
        {
            string[] fieldNameList = HttpContext.Current.Request.Form.AllKeys;//取得每个键
            string fieldName;
            Match match;
            string controlValue;
            System.Web.UI.WebControls.WebControl uiControl = null;

            //遍历Form表单值
            for (int i = 0; i < fieldNameList.Length; i++)
            {
                fieldName = fieldNameList[i];
                if (fieldName.IndexOf("_") < 0)
                    continue;

                //正则表达式匹配，用..._...._...来命名的控件
                match = ControlValueObject.regEx.Match(fieldName);
                if (match.Success)
                {
                    controlValue = HttpContext.Current.Request.Form[fieldName];
                    uiControl = null;//代替TextBox_xxx_xx

                    uiControl = new System.Web.UI.WebControls.TextBox();
                    ((System.Web.UI.WebControls.TextBox)uiControl).Text = controlValue;
                  
                    // Empty posted values are dropped here, so they never reach a target member;
                    // whitespace-only values pass here but become null after the trim in
                    // GetControlValue.
                    if (!string.IsNullOrEmpty(controlValue))
                    {
                        CVObjects.Add(new ControlValueObject(
                            match.Groups[1].Value,
                            match.Groups[2].Value,
                            uiControl
                            ));
                    }
                }
            }
        }

        /// <summary>
        /// Writes each value into the column of the same name, converted to that column's DataType;
        /// fields with no matching column are ignored and a null result is stored as DBNull.
        /// </summary>
        private void BindToDatarow(DataRow dr, int dataTag) {
            DataColumnCollection columns = dr.Table.Columns;
            foreach (ControlValueObject cControl in CVObjects)
            {
                // Tag filter shared by every Bind method: a dataTag of 0 or less binds all fields,
                // otherwise a field is kept only if its DataTag shares a bit with dataTag.
                // Example: dataTag 3 keeps D1 and D2 but skips D4 and untagged fields (DataTag 0).
                if (dataTag > 0 && (cControl.DataTag & dataTag) < 1)
                    continue;

                if (columns.Contains(cControl.DataField))
                {
                    object crtlValue = BindUtil.GetControlValue(columns[cControl.DataField].DataType, cControl.UIControl);
                    dr[cControl.DataField] = crtlValue ?? DBNull.Value;
                }
            }
        }
        #endregion


        /// <summary>
        /// Each access builds a new instance, so the form is parsed again and DataContainer starts
        /// null, which makes SaveData(int) return a dictionary.
        /// </summary>
        public static WebControls.Web.BindValueFromForm BindContainer
        {
            get
            {
                return new BindValueFromForm();
            }
        }


        /// <summary>
        /// 返回一个承载控件值的强类型集合容器
        /// </summary>
        public object SaveData(int dataTag) {
            object dataContainer = CreateInstance();
            SaveData(dataContainer, dataTag);
            return dataContainer;
        }

        /// <summary>
        /// Template for SaveData(int): a DataTable, an IDictionary, a Type or a sample object; null
        /// means a new dictionary.
        /// </summary>
        object dataContainer;
        [
          Browsable(false),
        ]
        public object DataContainer
        {
            get
            {
                return dataContainer;
            }
            set {
                dataContainer = value;
            }
        }

        IDictionary CreateDictionary() {
            return new Dictionary<string,object>();
        }

        /// <summary>
        /// Expects DataContainer to be a DataTable and copies only its schema into a new DataSet,
        /// so the caller's table gets no row. AcceptChanges leaves the empty row Unchanged, so
        /// columns set later by BindToDatarow mark it Modified rather than Added.
        /// </summary>
        DataRow CreateDataRow() {
            System.Data.DataTable _DataTable = DataContainer as System.Data.DataTable;
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(_DataTable.Clone());//增加DataTable到DataSet中。
            dataSet.Tables[0].TableName = "Table";//修改DataSet中DataTable的名称。
            dataSet.EnforceConstraints = false;//对模式的更新执行约束规则
            DataRow row = dataSet.Tables[0].NewRow();
            dataSet.Tables[0].Rows.Add(row);//增加新创建行到DataTable中
            row.AcceptChanges();//使进入此方法调用后对新行所做的全部更改成为该行的一部分。

            return row;
        }

        object CreateInstance() {
            // 创建新的数据容器。如果dataContainer为Null或是支持IDictionary接口则返回Dictionary；为DataTable则返回新行；反之则创建对应类型的对象。
            if (DataContainer != null)
            {
                if (DataContainer is DataTable)
                {
                    return CreateDataRow();
                }
                else if (DataContainer is IDictionary)
                {
                    return CreateDictionary();
                }
                else
                    return CreateObject();
            }
            else
            {
                return CreateDictionary();
            }
        }

        /// <summary>
        /// DataContainer may be a Type or a sample instance; either way Activator needs a public
        /// parameterless constructor, and the sample's own values are not carried over.
        /// </summary>
        object CreateObject() {
            Type type = null;

            if (DataContainer is Type)
            {
                type = DataContainer as Type;                    
            }
            else
            {
                type = DataContainer.GetType();
            }
            return Activator.CreateInstance(type);
        }
        
        /// <summary>
        /// A null container is ignored; DataRow is checked first, and anything that is neither a
        /// DataRow nor an IDictionary is bound through its properties.
        /// </summary>
        public void SaveData(object dataContainer, int dataTag)
        {
            if (dataContainer != null) 
            {
                if (dataContainer is DataRow)
                {
                    BindToDatarow((DataRow)dataContainer, dataTag);
                }
                else if (dataContainer is IDictionary)
                {
                    BindToDictionary((IDictionary)dataContainer, dataTag);
                }
                else
                {
                    BindToObject(dataContainer, dataTag);                   
                }
            }
        }
        public T SaveData<T>(int dataTag) {
            T t = Activator.CreateInstance<T>();
            SaveData(t, dataTag);
            return t;
        }
        /// <summary>
        /// 将所有Bingding的控件值映射到给定的哈希表中
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="dataTag"></param>
        private void BindToDictionary(IDictionary ht, int dataTag)
        {
            foreach (ControlValueObject cControl in CVObjects)
            {
                if (dataTag > 0 && ((cControl.DataTag & dataTag) < 1))
                    continue;
                
                    // Dictionary entries are always trimmed strings; a null result leaves any
                    // existing entry for that key untouched.
                    object crtlValue = BindUtil.GetControlValue(typeof(string), cControl.UIControl);
                    if (crtlValue != null)
                    {
                        ht[cControl.DataField] = crtlValue;
                    }
            }
        }

        /// <summary>
        /// 将所有Binding的控件值映射到给定的对象中
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="dataTag"></param>
        private void BindToObject(object obj, int dataTag)
        {
            // Fields are matched by DataField name to the descriptors TypeDescriptor returns;
            // fields with no such property are skipped.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);

            foreach (ControlValueObject cControl in CVObjects)
            {
                if (dataTag > 0 && ((cControl.DataTag & dataTag) < 1))
                    continue;

                PropertyDescriptor property = props[cControl.DataField];                
                if (property != null)
                {                    
                    object crtlValue = BindUtil.GetControlValue(property.PropertyType, cControl.UIControl);
                    // A null value still resets the property: value types get GetNullInternal's
                    // default (0, false, DateTime.MinValue, or null for Nullable types) and other
                    // types get an empty string.
                    if (crtlValue == null) {
                        if (property.PropertyType.IsValueType)
                        {
                            crtlValue = BindUtil.GetNullInternal(property.PropertyType);
                        }
                        else
                        {
                            crtlValue = string.Empty;
                        }
                        property.SetValue(obj, crtlValue);
                    }
                    else
                    {
                        property.SetValue(obj, crtlValue);
                    }

                }
            }
        }
    }
}
