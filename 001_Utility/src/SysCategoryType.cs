namespace Utility
{
    /// <summary>
    /// 数据字典的分类.
    /// </summary>
    public struct SysCategoryType
    {
        /// <summary>
        /// 用户属性
        /// </summary>
        public const string USER = "USER";

        /// <summary>
        /// 用户数据字典分类 
        /// </summary>
        public static readonly string USER_DICTS = "ShortCutComment";

        /// <summary>
        /// 用户属性
        /// </summary>
        public const string OFFICE = "OFFICE";
        
        /// <summary>
        /// 数据字典分类表
        /// </summary>
        public static readonly string DICT_CATEGORY = "DICTCATEGORY";

        /// <summary>
        /// 菜单
        /// </summary>
        public static readonly string MENU_DEF = "MENUDEF";

        /// <summary>
        /// 权限模块
        /// </summary>
        public static readonly string ACL_MODULE = "ACLMODULE";

        /// <summary>
        /// 工作流
        /// </summary>
        public static readonly string WORK_FLOW = "WORK_FLOW";
    }
}
