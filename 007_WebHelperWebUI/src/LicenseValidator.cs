/*
 * The WebHelper.WebControls LicenseValidator compares a caller-supplied string with a public key
 * embedded as a manifest resource. A separate internal class of the same name in WebHelper.Web.UI
 * has a Validate method with an empty body.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace WebHelper.Web.UI
{
    /// <summary>
    /// License验证简单实现
    /// </summary>
    internal class LicenseValidator
    {
        private static string msg;
        private static bool firstInit = false;

        /// <summary>
        /// 验证(空函数，一般用作初始化)
        /// </summary>
        public static void Validate() { }
    }
}

namespace WebHelper.WebControls
{
    /// <summary>
    /// 公钥校验。
    /// </summary>
    public class LicenseValidator
    {
        /// <summary>
        /// 判断给定的公钥是否与程序集内嵌的公钥一致。
        /// </summary>
        /// <param name="yourkey">待比较的公钥。</param>
        /// <returns>一致返回true。</returns>
        public static bool MatchPublicKey(string yourkey)
        {
            // If the resource is absent, publicKey stays null, and only a null yourkey then
            // matches.
            string publicKey = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource is read again on every call; no result is cached.
            Stream stream = assembly.GetManifestResourceStream("WebHelper.WebControls.public.key");
            if (stream != null)
            {
                // Encoding.Default is the system's default encoding, so the text read depends on
                // how the resource file was encoded.
                using (StreamReader reader = new StreamReader(stream, Encoding.Default))
                {
                    publicKey = reader.ReadToEnd();
                }
            }
            // The string == operator is an exact, case-sensitive ordinal comparison, so any extra
            // whitespace or newline in either string makes the match fail.
            return yourkey == publicKey;
        }
    }
}
