/*
 * Tests page helpers, logging, captcha checks and form binding. Each test runs inside InPage,
 * which installs a fresh HttpContext with a writable session and sends the response to the shared
 * output writer. Scripts queued by JSUtil collect in the session under USER_SCRIPT until
 * RegisterScript writes them to output. Some tests swap HttpContext.Current partway through, for a
 * context without a session or a posted form, and InPage still clears it afterwards.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Common.Logging;
using Common.Logging.Simple;
using Utility;
using WebControls.Web;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the page helpers in an HttpContext built here with an in-process session. The context is
    /// set and cleared on the test's own thread: Mono reads settings through it while it is set.
    /// </summary>
    public class WebContextTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so output starts empty in every test and
        /// collects whatever every context in that test writes.
        /// </summary>
        readonly StringWriter output = new StringWriter();

        void InPage(Action test)
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(output));
            // The container arguments make a new, writable, in-process session with id s1 and a
            // 20-minute timeout, so helpers can both read and store keys in it.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            try
            {
                test();
            }
            finally
            {
                // Clearing in finally also runs when an assertion fails or the test replaced the
                // context, so no context is left on the thread.
                HttpContext.Current = null;
            }
        }

        static string Script
        {
            // This is null when nothing is queued, which the tests use to detect that the queue
            // was cleared.
            get { return (string)HttpContext.Current.Session["USER_SCRIPT"]; }
        }

        [Fact]
        public void PageScriptsQueueInTheSessionUntilRegistered()
        {
            InPage(() =>
            {
                // The expected text shows that double quotes turn into single quotes and CR LF
                // turns into escaped \r\n inside the alert string.
                JSUtil.Alert("Say \"hi\"\r\nnow");
                JSUtil.RefreshParent();
                JSUtil.RefreshCloseParent();
                JSUtil.Redirect("a.aspx");
                JSUtil.RedirectParent("b.aspx");
#pragma warning disable 612
                JSUtil.ClosePopup();
                JSUtil.RefreshOpener();
                JSUtil.Back();
                JSUtil.CloseParent();
#pragma warning restore 612
                string expected = "window.alert(\"Say 'hi'\\r\\nnow\");\nUTIL.refreshParent();\nUTIL.refreshParent();PICKER.hide();\n"
                    + "WIN.redirect('a.aspx',-1);\nWIN.redirect('b.aspx',-1,self.parent);\nUTIL.closePopup();\nUTIL.refreshParent();\nhistory.go(-1);\nself.parent.close();\n";
                Assert.Equal(expected, Script);
                // With null, the queued script is written to the response unchanged and the
                // session key is cleared. A later non-null call writes its argument after that.
                JSUtil.RegisterScript(null);
                Assert.Equal(expected, output.ToString());
                Assert.Null(Script);
                JSUtil.RegisterScript("x();");
                Assert.EndsWith("x();", output.ToString());
            });
        }

        [Fact]
        public void DocumentReadyScriptsReplaceEachOtherAndYieldToOthers()
        {
            InPage(() =>
            {
                JSUtil.ExecuteScript("$(document).ready(a)");
                // A second document-ready script replaces the first rather than being appended.
                JSUtil.ExecuteScript("$(document).ready(b)");
                Assert.Equal("$(document).ready(b);\n", Script);
                // An empty script clears the whole queue.
                JSUtil.ExecuteScript("");
                Assert.Null(Script);
                JSUtil.ExecuteScript("c()");
                // A document-ready script is dropped when other script is already queued.
                JSUtil.ExecuteScript("$(document).ready(d)");
                Assert.Equal("c();\n", Script);
                // This context has no session, and the call must still return without throwing.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(output));
                JSUtil.ExecuteScript("e()");
            });
        }

        [Fact]
        public void ScanerPluginIsStartedAndItsEventWritten()
        {
            InPage(() =>
            {
                // A null upload page leaves out the second argument of the generated call.
                Util.AddScaner("scans", null);
                Util.AddScaner("scans", "up.aspx");
                Assert.Equal("IntialScaner('scans');\nIntialScaner('scans','up.aspx');\n", Script);
                // The event handler block goes straight to the response, ahead of anything else,
                // rather than into the session queue.
                Assert.StartsWith("<script language='javascript' for='MyTwain' event='RecvFileName(sPostedFileName, bIsPosted)'>", output.ToString());
                Assert.EndsWith("</script>", output.ToString());
            });
        }

        [Fact]
        public void LogsGoThroughCommonLogging()
        {
            CapturingLoggerFactoryAdapter capture = TestSupport.Log;
            InPage(() =>
            {
                Exception boom = new InvalidOperationException("boom");
                JSUtil.log("one");
                JSUtil.log(boom);
                JSUtil.log("three", boom);
                JSUtil.Alert("Failed", boom);
                // Events are filtered by logger name because the capturing adapter is shared and
                // may hold events from other sources.
                CapturingLoggerEvent[] events = capture.LoggerEvents.Where(e => e.Source.Name == typeof(JSUtil).FullName).ToArray();
                // Logging an exception alone records "\r\n" as the message.
                Assert.Equal(new object[] { "one", "\r\n", "three", "Failed" }, events.Select(e => e.MessageObject));
                Assert.Equal(new Exception[] { null, boom, boom, boom }, events.Select(e => e.Exception));
                Assert.All(events, e => Assert.Equal(LogLevel.Warn, e.Level));
                Assert.Equal("window.alert(\"Failed\\r\\nboom\");\n", Script);
            });
        }

        [Fact]
        public void CaptchaHashInTheSessionAnswersOneCheck()
        {
            InPage(() =>
            {
                MemoryStream image = new MemoryStream();
                JSUtil.GetCaptchaImage(image);
                // FF D8 is the JPEG start-of-image marker.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.ToArray().Take(2));
                string stored = (string)HttpContext.Current.Session["CaptchaImageHash"];
                byte[] hash = Convert.FromBase64String(stored);
                MD5 md5 = MD5.Create();
                byte[] text = new byte[4];
                // The loop treats i as a four-digit base-26 number, with digit k giving letter k.
                // For example, i = 27 gives b, b, a, a, that is "bbaa". It stops when the MD5 of
                // the ASCII letters matches the stored hash.
                for (int i = 0; i < 26 * 26 * 26 * 26 && !md5.ComputeHash(text).SequenceEqual(hash); i++)
                    for (int k = 0, n = i; k < 4; k++, n /= 26) text[k] = (byte)('a' + n % 26);
                string code = Encoding.ASCII.GetString(text).ToUpper();
                Assert.True(JSUtil.IsValidCaptcha(code.ToLower()));
                // The earlier successful check used up the hash, so the same answer now fails.
                Assert.False(JSUtil.IsValidCaptcha(code));
                HttpContext.Current.Session["CaptchaImageHash"] = stored;
                // A wrong answer also uses up the restored hash, so the right answer then fails.
                Assert.False(JSUtil.IsValidCaptcha(code + "X"));
                Assert.False(JSUtil.IsValidCaptcha(code));
                Assert.Equal("Captcha string can't be null.", Assert.Throws<Exception>(() => JSUtil.IsValidCaptcha("")).Message);
            });
        }

        public class Contact
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        /// <summary>
        /// This is a minimal worker request that posts a urlencoded body, so HttpRequest.Form
        /// parses the fields.
        /// </summary>
        class FormPost : SimpleWorkerRequest
        {
            readonly byte[] body;

            public FormPost(string form) : base("/", Path.GetTempPath(), "Form.aspx", "", TextWriter.Null)
            {
                body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body is reported as preloaded, so the runtime reads nothing further.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                // Form parsing needs this content type, and other headers are reported as absent.
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                return index == HeaderContentLength ? body.Length.ToString() : null;
            }
        }

        [Fact]
        public void PostedFieldsFillDictionaryObjectOrRowByTag()
        {
            InPage(() =>
            {
                // From the assertions, tag 0 collects Name and Age in form order. The empty Note,
                // the name without the pattern, and the x_ prefix are all skipped.
                HttpContext.Current = new HttpContext(new FormPost("txt_Name_D1=Eve&txt_Age_D2=9&txt_Note_D1=&plain=1&x_Bad_D1=2"));
                IDictionary all = (IDictionary)new BindValueFromForm().SaveData(0);
                Assert.Equal(new[] { "Name=Eve", "Age=9" }, all.Keys.Cast<string>().Select(k => k + "=" + all[k]));
                // The static container with tag 2 keeps only fields suffixed D2.
                Assert.Equal(new object[] { "Age" }, ((IDictionary)BindValueFromForm.BindContainer.SaveData(2)).Keys.Cast<object>());

                BindValueFromForm form = new BindValueFromForm();
                form.DataContainer = typeof(Contact);
                // A type as container yields a new instance, with Age converted to int.
                Contact c = (Contact)form.SaveData(0);
                Assert.Equal("Eve/9", c.Name + "/" + c.Age);
                // Tag 1 fills only Name, so Age keeps its default of 0.
                c = form.SaveData<Contact>(1);
                Assert.Equal("Eve/0", c.Name + "/" + c.Age);

                DataTable table = new DataTable();
                table.Columns.Add("Name");
                table.Columns.Add("Age", typeof(int));
                form.DataContainer = table;
                // A table yields a new row filled for tag 2 only, and the row is not added to the
                // table.
                DataRow row = (DataRow)form.SaveData(2);
                Assert.Equal(9, row["Age"]);
                Assert.Equal(DBNull.Value, row["Name"]);
                Assert.Equal(0, table.Rows.Count);
            });
        }
    }
}
