/*
 * Declares a class with a static logger for this type, a message string, a first-init flag and a
 * Validate method whose body is empty, so each call returns at once.
 */
using System.Security.Cryptography;


using NHibernate;

namespace Framework.Impl.Dao
{
    /// <summary>
    /// 这是一个伪验证控制，保险使用的
    /// </summary>
    class LicenseValidator
    {
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(LicenseValidator));
        private static string msg;

        private static bool firstInit = false;
        /// <summary>
        /// 需要相应的DAO在每个方法进入时调用该方法进行验证
        /// </summary>
        public static void Validate()
        {
        }

    }
}
