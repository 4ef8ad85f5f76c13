/*
 * Groups application-wide constants as static members of a struct: a session key name, the admin
 * account name, a fixed en-US culture for reading and writing CSV, and display format strings.
 * ADMIN_PWD_PREFIX is the only value loaded from configuration, and EnableOnlineTracking is a
 * writable switch that JSUtil.RefreshOnlines reads.
 */
using System;
using System.Globalization;

namespace Utility
{
    /// <summary>
    /// 属性：应用程序相关的约定
    /// </summary>
    public struct DefaultAttribute
    {
        static string m_admin_pwd;

        public static string ADMIN_PWD_PREFIX
        {
            get
            {
                // The first call reads ADMIN_PWD_PREFIX from configuration and falls back to a
                // fixed text when it is missing or empty; because the fallback is non-empty, later
                // calls return the cached value without reading again.
                if (string.IsNullOrEmpty(m_admin_pwd))
                {
                    m_admin_pwd = ConfigManager.GetConfig("ADMIN_PWD_PREFIX");
                    if (string.IsNullOrEmpty(m_admin_pwd))
                        m_admin_pwd = "YOUR_ADMIN_PWD_PREFIX";
                }
                return m_admin_pwd;
            }
        }

        /// <summary>
        /// What Culture writing and reading the csv file
        /// </summary>
        public readonly static CultureInfo CULTURE = CultureInfo.CreateSpecificCulture("en-US");
        

        /// <summary>
        /// 用户登录之后的会话 键名.
        /// </summary>
        public readonly static string LOGON_USER_SESSION_KEY = "USER_SESSION_KEY";

        /// <summary>
        /// 管理员账户名
        /// </summary>
        public readonly static string ADMIN_CODE = "Admin";

        public readonly static string PASSWORD = "8888";
        public static bool EnableOnlineTracking = false;


        #region Default String Format

        /// <summary>
        /// Composite format strings for string.Format: under an en-US culture, NUMERIC_FORMAT turns
        /// 1234.5 into 1,234.50.
        /// </summary>
        public readonly static string NUMERIC_FORMAT = "{0:#,##0.00}";

        public readonly static string DATETIME_FORMAT = "{0:yyyy-MM-dd HH:mm}";

        public readonly static string TIMESTAMP_FORMAT = "{0:yyyy-MM-dd HH:mm:ss.fff}";


        #endregion
    }
}
