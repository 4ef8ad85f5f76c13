/*
 * Holds one posted form field for binding: its target field name, the control carrying its value,
 * and the tags parsed from the flag suffix of the field key.
 */
namespace WebControls.Web.UI
{
    using System;
    using System.Web.UI.WebControls;

    using System.Text.RegularExpressions;

    internal class ControlValueObject
    {
        /// <summary>
        /// Key pattern prefix_field_flags: 3 to 5 word characters, an underscore, the field name
        /// (which may itself contain underscores), another underscore, then letter-digit pairs.
        /// Example: txt_Name_D1E2 gives Name and D1E2.
        /// </summary>
        static string regexCtlValObj = "^\\w{3,5}?_(\\w*)_((\\w\\d)*)$";
        public static Regex regEx
        {
            get
            {
                return new Regex(regexCtlValObj, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
        }

        private string m_ActionFlag;
        private string m_DataFieldName;

        private Int32 m_DataTag = 0;
        private Int32 m_ExtTag = -1;
        private WebControl m_UIControl;

        public ControlValueObject(string _dataFieldName, string _actionFlag, WebControl _uiControl)
        {
            m_DataFieldName = _dataFieldName;
            m_ActionFlag = _actionFlag;
            m_UIControl = _uiControl;

            int i;

            // Only the one digit after the first D and after the first E is read. Example: D1E2
            // gives DataTag 1 and ExtTag 2; with no flags, DataTag stays 0 and ExtTag stays -1.
            if (m_ActionFlag.Length > 0)
            {
                i = m_ActionFlag.IndexOf("D");
                if (i > -1) { 
                    m_DataTag = int.Parse(m_ActionFlag.Substring(i+1,1));
                }
                i = m_ActionFlag.IndexOf("E");
                if (i > -1) {
                    m_ExtTag = int.Parse(m_ActionFlag.Substring(i + 1,1));
                }
            }
        }

        public string DataField
        {
            get { return m_DataFieldName; }
            set { m_DataFieldName = value; }
        }
        public Int32 DataTag
        {
            get { return m_DataTag; }
            set { m_DataTag = value; }
        }
        public Int32 ExtenTag
        {
            get { return m_ExtTag; }
            set { m_ExtTag = value; }
        }
        
        public WebControl UIControl
        {
            get { return m_UIControl; }
            set { m_UIControl = value; }
        }
    }
}
