/*
 * Holds the binding description for one control: its data field name, an optional plain value or
 * WebControl, and three numeric tags parsed from an action flag string. Both constructors split
 * the flag into letter/number pairs and store the numbers for D, E and V as the display,
 * extraction and validation tags. The static regEx is exposed for callers that split control IDs
 * into a property part and a tag part.
 */
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace WebHelper.Web.UI
{
    /// <summary>
    /// 控件收集时的对象。控件类(BindingPanel)内部使用。
    /// Control类型辅助对象
    /// </summary>
    public class ControlValueObject
    {
        // regexCtlValObj: 
        // \w{3,5}?_\w*$
        // _SampleBoLight_tbttext_D8(_E1_V0$
        // _SampleBoValidation_txt1_D1_E1_V0
        // 注：当模式匹配下转换为C#时，应该注意转义问题。
        private static string regexCtlValObj = @"\w{3,5}?_(?<PROP>\w*)_(?<TAG>(\w\d{1,2})*)$";
        /// <summary>
        /// Shared, compiled once, and public, so callers can split a control ID into PROP (the
        /// property name) and TAG (a trailing run of letter-plus-digit pairs).
        /// </summary>
        public static Regex regEx = new Regex(regexCtlValObj, RegexOptions.Compiled);

        // regControlTag: Control Tag字段数据提取
        private static Regex ActionRegex = new Regex(@"(?<FLAG>\w)(?<VAL>\d{1,2})");  

        #region 构造体
        /// <summary>
        /// 构造体
        /// </summary>
        /// <param name="_dataFieldName">绑定的数据字段</param>
        /// <param name="_actionFlag">绑定控件标志</param>
        /// <param name="nvValue">非绑定控件的键值对</param>
        public ControlValueObject(string _dataFieldName, string _actionFlag, string nvValue)
        {
            // The caller must pass a non-null _actionFlag, because its Length is read below.
            m_DataFieldName = _dataFieldName;
            m_ActionFlag = _actionFlag;
            // This constructor leaves UIControl null, so it describes a value with no control
            // attached.
            this.Value = nvValue;

            // 提取Tag中数据
            if (m_ActionFlag.Length > 0)
            {
                // Each match is one letter followed by one or two digits. For example, "D1_E2_V0"
                // yields D=1, E=2 and V=0. Underscores between pairs are skipped.
                MatchCollection matches = ActionRegex.Matches(m_ActionFlag);
                foreach (Match mch in matches)
                {
                    // The parse cannot fail, because the VAL group is one or two digits (0 to 99).
                    int val = int.Parse(mch.Groups["VAL"].Value);
                    // Letters other than D, E and V are ignored. If a letter repeats, its last
                    // occurrence wins.
                    switch (mch.Groups["FLAG"].Value)
                    {
                        case "D":       // 显示
                            m_DataTag = val;  break;
                        case "E":       // 存取
                            m_ExtTag = val; break;
                        case "V":       // 验证
                            m_ValidateTag = val; break;
                    }
                }
            }
        }


        /// <summary>
        /// Same parsing as the other constructor, but it binds a control and leaves Value null.
        /// </summary>
        public ControlValueObject(string _dataFieldName, string _actionFlag, WebControl _uiControl)
        {
            m_DataFieldName = _dataFieldName;
            m_ActionFlag = _actionFlag;
            m_UIControl = _uiControl;

            // 提取Tag中数据
            if (m_ActionFlag.Length > 0)
            {
                MatchCollection matches = ActionRegex.Matches(m_ActionFlag);
                foreach (Match mch in matches)
                {
                    int val = int.Parse(mch.Groups["VAL"].Value);
                    switch (mch.Groups["FLAG"].Value)
                    {
                        case "D":       // 显示
                            m_DataTag = val; break;
                        case "E":       // 存取
                            m_ExtTag = val; break;
                        case "V":       // 验证
                            m_ValidateTag = val; break;
                    }
                }
            }
        }
        #endregion

        #region 数据存放变量
        /// <summary>
        /// Tags default to 0 when the action flag is empty or does not contain that letter.
        /// </summary>
        private string m_DataFieldName;         // 绑定数据库字段的属性名
        private int m_DataTag = 0;              // 显示数据标记
        private int m_ExtTag = 0;               // 数据取出、转换方式标记
        private int m_ValidateTag = 0;          // 验证数据标记
        private string m_ActionFlag;            // ControlSign标志
        private WebControl m_UIControl;         // 绑定的控件
        /// <summary>
        /// Backing field of the Value property, set only by the string constructor.
        /// </summary>
        private string m_HashKey;               // 非绑定控件的键值对

        #endregion

        #region 属性
        /// <summary>
        /// 要绑定的数据字段
        /// </summary>
        public string DataField
        {
            get { return m_DataFieldName; }
            set { m_DataFieldName = value; }
        }

        /// <summary>
        /// 显示数据标记
        /// </summary>
        public int DataTag
        {
            get { return m_DataTag; }
            set { m_DataTag = value; }
        }

        /// <summary>
        /// 数据转换、取出标记
        /// </summary>
        public int ExtenTag
        {
            get { return m_ExtTag; }
            set { m_ExtTag = value; }
        }

        /// <summary>
        /// 验证数据标记
        /// </summary>
        public int ValidateTag
        {
            get { return m_ValidateTag; }
            set { m_ValidateTag = value; }
        }

        /// <summary>
        /// 非绑定控件的键值对
        /// </summary>
        public string Value
        {
            get { return m_HashKey; }
            set { m_HashKey = value; }
        }

        /// <summary>
        /// 绑定的控件
        /// </summary>
        public WebControl UIControl
        {
            get { return m_UIControl; }
            set { m_UIControl = value; }
        }
        #endregion
    }
}
