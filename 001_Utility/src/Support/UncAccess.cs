/*
 * Runs the current thread under another Windows account so code inside a using block can reach a
 * UNC share. Every constructor ends in the three-argument ImpersonateContext, which logs on
 * through LogonUser, wraps the returned token in a WindowsIdentity and starts impersonation. The
 * path-based constructors first read domain, name and password from configuration keys that share
 * a prefix. Dispose undoes the impersonation and then releases the identity and the token.
 */
using System;

using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Utility.Support
{
    /// <summary>
    /// 为了访问UNC，客户端需要进行篡改，将工作身份设定为访问域文件服务器的帐户，调用代码如下：
    /// using(new UncAccess(@"\\Unc")){}
    /// using(new UncAccess("Domain", "UncName", "UncPwd")){}
    /// </summary>
    public class UncAccess : IDisposable
    {
        /// <summary>
        /// Win32 logon type for new credentials: the given account is used only for outgoing
        /// network connections, while local access keeps the caller's identity.
        /// </summary>
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

        private WindowsImpersonationContext context;
        private WindowsIdentity identity;
        private IntPtr token;

        //以下声明LogonUser方法
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain,
        string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        //以下声明CloseHandle方法
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        //通过配置文件中前缀为Unc的配置访问
        public UncAccess(string sUncPath)
        {
            ImpersonateContext(sUncPath, "Unc");
        }

        //通过配置文件中的Key=${sUncCfgPrefix}来访问
        public UncAccess(string sUncPath, string sUncCfgPrefix)
        {
            ImpersonateContext(sUncPath, sUncCfgPrefix);
        }

        //直接通过参数访问
        public UncAccess(string domain, string username, string password)
        {
            ImpersonateContext(domain, username, password);
        }

        private void ImpersonateContext(string sUncPath, string sUncCfgPrefix)
        {
            string domain, username, password;

            if (string.IsNullOrEmpty(sUncPath))
                throw new System.ArgumentNullException("Path is null or not given!");

            // Paths not starting with two backslashes start no impersonation; context then stays
            // null and Dispose does nothing.
            if (sUncPath.IndexOf(@"\\") == 0)
            {
                domain = ConfigManager.GetConfig(sUncCfgPrefix + "Domain");
                username = ConfigManager.GetConfig(sUncCfgPrefix + "Name");
                password = ConfigManager.GetConfig(sUncCfgPrefix + "Pwd");

                //如果Domain没有配置，那么就使用用户自己输入的domain
                if (domain == null)
                {
                    // The host name is taken as the domain: for \\server\share, end is 8 and
                    // Substring(2, 6) gives "server"; for \\server alone, Substring(2) gives the
                    // same.
                    int end = sUncPath.IndexOf(@"\", 2);
                    domain = end < 0 ? sUncPath.Substring(2) : sUncPath.Substring(2, end - 2);
                }

                ImpersonateContext(domain, username, password);
            }
        }

        private void ImpersonateContext(string domain, string username, string password)
        {
            if (!LogonUser(username,
                domain,
                password,
                LOGON32_LOGON_NEW_CREDENTIALS,
                0,
                out token))
                throw new Exception("LogonUser() failed with error code:" +
                    Marshal.GetLastWin32Error() + ",Pls re-check your domain and account.");

            identity = new WindowsIdentity(token);
            context = identity.Impersonate();
        }

        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Undo runs first so the thread returns to its own identity before the identity and
            // token it was using are released.
            if (context != null)
            {
                context.Undo();
                identity.Dispose();
                CloseHandle(token);
            }
        }
        #endregion
    }
}
