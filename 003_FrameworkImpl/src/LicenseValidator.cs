/*
 * Compares a caller's key with the text of the embedded resource Framework.Impl.public.key, read
 * with the system default encoding.
 */
using Framework;
using System.Text;

namespace Framework.Impl
{
    public class LicenseValidator
    {
        /// <summary>
        /// 验证公钥的合法性
        /// </summary>
        /// <param name="yourkey"></param>
        /// <returns></returns>
        public static bool MatchPublicKey(string yourkey)
        {
            string publickey = null;
            System.Reflection.Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // If the resource is missing, the stream is null and publickey stays null, so only a
            // null yourkey matches.
            System.IO.Stream file = thisExe.GetManifestResourceStream("Framework.Impl.public.key");
            if (file != null)
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(file, Encoding.Default))
                {
                    publickey = sr.ReadToEnd();
                }
            }            
            // This is an exact, case-sensitive comparison, so any trailing line break in the
            // resource must also appear in yourkey.
            return yourkey == publickey;
        }
    }
}
