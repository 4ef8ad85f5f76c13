/*
 * Page helpers for ASP.NET requests, all acting on HttpContext.Current through CurrentPage. Script
 * helpers such as Alert, Redirect and RefreshParent only queue JavaScript in the session under
 * USER_SCRIPT through ExecuteScript; a later RegisterScript(null) takes that queue out and emits
 * it into the page or the response. Download and XsltToExcel write a file or a transformed DataSet
 * straight to the response and then end it. The other members log through Common.Logging, track
 * online users in the application cache, read the client address and sign out. A captcha image and
 * its later check are paired through a hash kept in the session.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.Caching;
using System.Web.Security;
using Utility.Support;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Utility.Support;
using System.Drawing.Imaging;
using Utility;
using Common.Logging;


namespace Utility
{
    /// <summary>
    /// 页面相关的工具函数
    /// </summary>
    public class JSUtil
    {
        /// <summary>
        /// 在页面上弹出一个对话框
        /// </summary>
        /// <param name="description"></param>
        public static void Alert(string description)
        {
            // Escapes the message for a double-quoted JavaScript string: double quotes become
            // single quotes, and CR and LF become \r and \n escapes. For example, the text say
            // "hi" followed by a line break becomes window.alert("say 'hi'\n").
            StringBuilder jsBuilder = new StringBuilder(description);
            jsBuilder = jsBuilder.Replace("\"", "'").Replace("\r", "\\r").Replace("\n", "\\n");
            jsBuilder.Insert(0, "window.alert(\"");

            jsBuilder.Append("\")");

            ExecuteScript(jsBuilder.ToString());
        }
        /// <summary>
        /// Picks the logger for each call. Outside a request, or when there is no handler, the
        /// logger is named after JSUtil; otherwise it is named after the base type of the handler's
        /// class.
        /// </summary>
        static ILog logger
        {
            get {
                Type t = CurrentPage==null || CurrentPage.Handler==null ? typeof(JSUtil) : CurrentPage.Handler.GetType().BaseType;
                return LogManager.GetLogger(t); 
            }
        }
        public static void log(string msg)
        {
            logger.Warn(msg);
        }

        /// <summary>
        /// Logs only a line break as the message, so the exception text starts on its own line.
        /// </summary>
        public static void log(System.Exception ex)
        {
            logger.Warn("\r\n", ex);
        }

        public static void log(object msg, System.Exception ex)
        {
            logger.Warn(msg, ex);
        }

        /// <summary>
        /// 在页面上弹出一个对话框
        /// </summary>
        /// <param name="description"></param>
        /// <param name="ex"></param>
        public static void Alert(string description, System.Exception ex)
        {
            // The full exception goes to the log first, while the user sees only the description
            // with ex.Message on a new line.
            logger.Warn(description, ex);
            Alert(description + "\r\n" + ex.Message);
        }

        /// <summary>
        /// Session key under which queued script text builds up until RegisterScript takes it out.
        /// </summary>
        static string USER_SCRIPT = "USER_SCRIPT";

        [Obsolete]
        public static void ClosePopup()
        {
            ExecuteScript("UTIL.closePopup()");
        }

        [Obsolete]
        public static void RefreshOpener()
        {
            ExecuteScript("UTIL.refreshParent()");
        }

        public static void RefreshParent()
        {
            ExecuteScript("UTIL.refreshParent()");
        }

        public static void RefreshCloseParent()
        {
            // Both calls go into one queued script, so they run in the order written.
            ExecuteScript("UTIL.refreshParent();PICKER.hide()");
        }

        [Obsolete]
        public static void Back()
        {
            ExecuteScript("history.go(-1)");
        }

        [Obsolete]
        public static void CloseParent()
        {
            ExecuteScript("self.parent.close()");
        }

        public static void Redirect(string url)
        {
            // Like every other helper here, this only queues the script, and nothing navigates
            // until the queue reaches the page; the url is inserted between single quotes exactly
            // as given.
            ExecuteScript(string.Format("WIN.redirect('{0}',-1)", url));
        }

        public static void RedirectParent(string url)
        {
            ExecuteScript(string.Format("WIN.redirect('{0}',-1,self.parent)", url));
        }

        public static void ExecuteScript(string script)
        {
            // Without a session, nothing is queued and the script is dropped.
            if (CurrentPage.Session == null) return;
            // A null or empty script clears the queue instead of adding to it.
            if (string.IsNullOrEmpty(script))
            {
                CurrentPage.Session.Remove(USER_SCRIPT);
            }
            else
            {
                string userScript = (string)CurrentPage.Session[USER_SCRIPT];
                // Only one $(document) script is kept. When the new script contains $(document)
                // and text is already queued, a queue that also holds $(document) is discarded and
                // replaced; a queue without it keeps its contents, and the new script is dropped.
                if (userScript != null && script.IndexOf("$(document)") > -1)
                {
                    if (userScript.IndexOf("$(document)") >= 0)
                        userScript = null;
                    else
                        return;
                }
                // Each script is appended followed by ;\n, so queuing alert(1) and then f() gives
                // alert(1);\nf();\n.
                CurrentPage.Session[USER_SCRIPT] = string.Format("{0}{1};\n", userScript, script);
            }
        }

        /// <summary>
        /// 在当前页面输入一段脚本
        /// </summary>
        /// <param name="strScript">The STR script.</param>
        public static void RegisterScript(string strScript)
        {
            // A null argument means flush the session queue: its text is taken and the key
            // removed, so the same script is not emitted twice.
            if (strScript == null && CurrentPage.Session != null)
            {
                strScript = (string)CurrentPage.Session[USER_SCRIPT];
                CurrentPage.Session.Remove(USER_SCRIPT);
            }
            // For a Page, the script is registered as a client script block under a key from
            // Util.NewGuid, and the true argument adds the wrapping script tags. For any other
            // handler, the raw text is written to the response without tags.
            if (CurrentPage.Handler is Page)
                (CurrentPage.Handler as Page).ClientScript.RegisterClientScriptBlock(CurrentPage.GetType(), Util.NewGuid(), strScript, true);
            else
                CurrentPage.Response.Write(strScript);
        }


        /// <summary>
        /// 返回客户端地址 IP
        /// </summary>
        public static string GetClientIPAddress()
        {
            // Prefers the X-Forwarded-For header, which may list several comma-separated
            // addresses; the first entry is returned as split, without trimming. Without that
            // header, REMOTE_ADDR is used.
            string ip = CurrentPage.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (!string.IsNullOrEmpty(ip))
            {
                string[] ipList = ip.Split(new char[] { ',' });
                ip = ipList[0];
            }
            else
            {
                ip = CurrentPage.Request.ServerVariables["REMOTE_ADDR"];
            }
            return ip;
        }

        public static HttpContext CurrentPage
        {
            get { return HttpContext.Current; }
        }

        /// <summary>
        /// 跟踪目前在线的用户,通过定时地重新登录来实现.
        /// </summary>
        public static void RefreshOnlines()
        {
            // Does nothing unless DefaultAttribute.EnableOnlineTracking is set. Entries live in
            // the application-wide cache, one per session, keyed by session ID.
            if (DefaultAttribute.EnableOnlineTracking)
            {
                //添加或刷新该会话的用户连接信息
                if (CurrentPage.Cache[CurrentPage.Session.SessionID] != null)
                {
                    OnlineUser olu = (CurrentPage.Cache[CurrentPage.Session.SessionID] as OnlineUser);

                    olu.UserId = HttpContext.Current.User.Identity.Name;
                    olu.VisitPage = CurrentPage.Request.RawUrl;
                    olu.VisitTime = DateTime.Now;
                    olu.IP = CurrentPage.Request.UserHostAddress;

                    // The existing entry is stored back with the current user name, raw URL, time
                    // and host address.
                    CurrentPage.Cache[CurrentPage.Session.SessionID] = olu;
                }
                else
                {
                    //添加或刷新该会话的用户连接信息
                    OnlineUser olu = new OnlineUser();
                    olu.UserId = HttpContext.Current.User.Identity.Name; 
                    olu.VisitPage = CurrentPage.Request.RawUrl;
                    olu.VisitTime = DateTime.Now;
                    olu.IP = CurrentPage.Request.UserHostAddress;
                    // A new entry gets a sliding expiration equal to the session timeout: with
                    // Timeout 20, it is dropped after 20 minutes without being accessed.
                    CurrentPage.Cache.Add(CurrentPage.Session.SessionID,
                        olu,
                        null,
                        Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(CurrentPage.Session.Timeout),
                        CacheItemPriority.Normal,
                        null);
                }
            }
        }

        /// <summary>
        /// 输入一个XML文件，然后输出一个EXCEL表
        /// </summary>
        public static void XsltToExcel(DataSet ds, string xsltPath)
        {
            try
            {
                // Wraps the DataSet as an XML document so the stylesheet can read its tables as
                // elements; the stylesheet path is application-relative and is mapped to disk.
                XmlDataDocument xdoc = new XmlDataDocument(ds);
                XslCompiledTransform xt = new XslCompiledTransform();

                xt.Load(CurrentPage.Server.MapPath(xsltPath));
                // These headers make the browser save the output as ExportData.xls, with the
                // server's default encoding given as the charset.
                CurrentPage.Response.ContentType = "application/vnd.ms-excel";
                CurrentPage.Response.AppendHeader("Content-disposition", "attachment;filename=ExportData.xls");
                CurrentPage.Response.Charset = Encoding.Default.WebName;

                xt.Transform(xdoc, null, CurrentPage.Response.Output);
                CurrentPage.Response.Flush();
            }
            finally
            {
                // Response.End runs even when loading or transforming fails. In classic ASP.NET it
                // throws ThreadAbortException, so code after a call to this method does not run.
                CurrentPage.Response.End();
            }
        }

        /// <summary>
        /// Streams a file at a physical path to the client and ends the response. A missing file
        /// ends an empty response when no output name is given, and throws FileNotFoundException
        /// when one is. An empty type falls back to application/octet-stream, and a non-empty
        /// output name adds an attachment header with the name shortened by SafeFileName and
        /// URL-encoded.
        /// </summary>
        public static void Download(String _physicalPath, String _outputName, String _outputType)
        {
            String filePath = _physicalPath;

            // The existence check and the whole read happen inside the UncAccess scope built from
            // the file path, and the using block disposes it even when Response.End throws.
            using (UncAccess _unc = new UncAccess(_physicalPath))
            {
                if (!System.IO.File.Exists(filePath))
                    if (string.IsNullOrEmpty(_outputName))
                    {
                        CurrentPage.Response.Clear();
                        CurrentPage.Response.End();
                    }
                    else
                        throw new FileNotFoundException("找不到文件" + Path.GetFileName(filePath), filePath);

                System.IO.Stream fs = null;
                byte[] temp = new byte[10000];

                string fileName = Path.GetFileName(filePath);

                try
                {
                    fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                    long left = fs.Length;

                    if (_outputType == null || _outputType.Length == 0)
                        _outputType = "application/octet-stream";

                    CurrentPage.Response.ContentType = _outputType;

                    if (_outputName != null && _outputName.Length > 0)
                        CurrentPage.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(SafeFileName(_outputName), System.Text.Encoding.UTF8));

                    // Copies the file in 10000-byte chunks and flushes after each one, so the
                    // client receives data as it is read. A 25000-byte file takes three reads of
                    // 10000, 10000 and 5000 bytes; if the client disconnects, left becomes -1 and
                    // the loop stops.
                    while (left > 0)
                    {
                        if (CurrentPage.Response.IsClientConnected)
                        {
                            int readCount = fs.Read(temp, 0, 10000);
                            CurrentPage.Response.OutputStream.Write(temp, 0, readCount);
                            CurrentPage.Response.Flush();
                            temp = new byte[10000];
                            left = left - readCount;
                        }
                        else
                        {
                            left = -1;
                        }
                    }
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    // Ending the response in finally stops the request after the file, or after an
                    // error, so nothing else is appended to the download.
                    CurrentPage.Response.End();
                }
            }
        }

        /// <summary>
        /// Works like the path overload, but the file is named relative to a folder resolved by
        /// Util.GetPhysicalFolder. An empty folder result throws, and so does a name that resolves
        /// outside the folder or to no file.
        /// </summary>
        public static void Download(string folder, String _outputName, string fileName, String _outputType)
        {
            string path = Util.GetPhysicalFolder(folder);
            
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("下载文件夹为空，请检查！");
            }

            // GetFullPath collapses .. segments before the containment check: with folder C:\data,
            // the name ..\x.txt becomes C:\x.txt, and IsInFolder refuses it.
            string filePath = Path.GetFullPath(Path.Combine(path, fileName));

            System.IO.Stream fs = null;

            byte[] temp = new byte[10000];

            // Unlike the other overload, UncAccess is built here from the folder, not from the
            // file path.
            using (UncAccess _unc = new UncAccess(path))
            {
                if (!IsInFolder(path, filePath) || !System.IO.File.Exists(filePath))
                {
                    throw new Exception("找不到文件" + fileName);
                }

                try
                {
                    fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                    long left = fs.Length;

                    if (_outputType == null || _outputType.Length == 0)
                        _outputType = "application/octet-stream";

                    CurrentPage.Response.ContentType = _outputType;

                    if (_outputName != null && _outputName.Length > 0)
                        CurrentPage.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(SafeFileName(_outputName), System.Text.Encoding.UTF8));

                    // Same chunked copy as in the path overload: 10000 bytes per read, a flush
                    // after each chunk, and a stop when the client goes away.
                    while (left > 0)
                    {
                        if (CurrentPage.Response.IsClientConnected)
                        {
                            int readCount = fs.Read(temp, 0, 10000);
                            CurrentPage.Response.OutputStream.Write(temp, 0, readCount);
                            CurrentPage.Response.Flush();
                            temp = new byte[10000];
                            left = left - readCount;
                        }
                        else
                        {
                            left = -1;
                        }
                    }
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    CurrentPage.Response.End();
                }
            }
        }

        /// <summary>
        /// 退出当前登录.
        /// </summary>
        public static void Logout()
        {
            // 移除FormsAuthentication认证Cookie
            FormsAuthentication.SignOut();

            // 转向登录页面。
            FormsAuthentication.RedirectToLoginPage();
        }

        private static bool IsInFolder(string folder, string filePath)
        {
            string basePath = Path.GetFullPath(folder);
            // Adds a trailing separator so a sibling folder sharing the prefix does not match:
            // C:\data becomes C:\data\, so C:\database\a.txt is rejected. The comparison ignores
            // case.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shortens a name until its UTF-8 URL-encoded form is at most 118 characters long, for use
        /// in the Content-Disposition header.
        /// </summary>
        private static string SafeFileName(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return filename;
            string encodeStr = HttpUtility.UrlEncode(filename, System.Text.Encoding.UTF8);
            while (encodeStr.Length > 118)
            {
                int index;
                // Each pass drops the character just before the last dot, so the extension stays:
                // report_2.pdf becomes report_.pdf. With no dot after the first character, the
                // last character is dropped instead; an empty name encodes to length 0 and ends
                // the loop.
                if ((index = filename.LastIndexOf(".".ToCharArray()[0])) > 0)
                    filename = filename.Substring(0, index - 1) + filename.Substring(index);
                else
                    filename = filename.Substring(0, filename.Length - 1);
                encodeStr = HttpUtility.UrlEncode(filename, System.Text.Encoding.UTF8);
            }
            return filename;
        }

        /// <summary>
        /// Session key holding the hash of the captcha image last sent to this session.
        /// </summary>
        static string CaptchaImageHash = "CaptchaImageHash";

        public static void GetCaptchaImage(Stream outputStream)
        {
            Captcha captcha = CaptchaGenerator .Instance.GetCaptchaImage();
            // The hash is stored before the image is written, so a later request in the same
            // session can check the answer; issuing a new image replaces the previous hash.
            CurrentPage.Session[CaptchaImageHash] = captcha.CaptchaHash;
            captcha.CaptchaImage.Save(outputStream, ImageFormat.Jpeg);
        }

        public static bool IsValidCaptcha(string inputCaptcha)
        {
            // An empty answer throws instead of counting as wrong, and in that case the stored
            // hash stays in the session.
            if (string.IsNullOrEmpty(inputCaptcha))
                throw new Exception("Captcha string can't be null.");

            // One image answers one check, right or wrong: its hash leaves the session here.
            string captchaHash = (string)CurrentPage.Session[CaptchaImageHash];
            CurrentPage.Session.Remove(CaptchaImageHash);
            return CaptchaGenerator.Instance.IsValidCaptcha(inputCaptcha, captchaHash);
        }
    }
}
