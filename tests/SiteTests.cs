/*
 * Runs end-to-end tests against the example web site. SiteServer starts one WebHost process for
 * the "Site" collection and gives its URL to SiteTests, which drive pages through Browser
 * instances. Each Browser has its own cookie container, so a login or saved object stays within
 * that browser. Send records the status, headers, raw body and decoded page of every response.
 * PostBack and Value then read that last page, so a page must be fetched before its fields are
 * read or posted back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Serves example/web through WebHost on a free loopback port while the "Site" tests run.</summary>
    public sealed class SiteServer : IDisposable
    {
        /// <summary>
        /// The WebHost child process; Dispose kills it, so it lives as long as the collection
        /// fixture.
        /// </summary>
        readonly Process process;
        public readonly string Url;

        public SiteServer()
        {
            // Goes four directories up from the test output folder to reach example/web, so this
            // depends on where the build puts its output.
            string web = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/web"));
            int port = TestSupport.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            // Runs bin/WebHost.exe from example/web under mono, listening on loopback and using
            // the same folder as the site root.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}/bin/WebHost.exe\" --address 127.0.0.1 --port {1} --root \"{0}\"", web, port));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            // Blocks until WebHost writes its first output line and treats that as the sign the
            // server is ready; the line itself is discarded.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process has ended before the fixture is
            // released.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Every class marked [Collection("Site")] gets this one shared SiteServer instance.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteServer> { }

    /// <summary>One visitor with its own cookies; Page is the last body.</summary>
    public class Browser
    {
        /// <summary>
        /// Shared by every request from this browser, so a cookie set by one response, such as
        /// after Login.aspx, is sent again on later requests.
        /// </summary>
        readonly CookieContainer cookies = new CookieContainer();
        readonly string url;
        public string Page;
        public int Status;
        public WebHeaderCollection Headers;
        public byte[] Body;

        public Browser(string url) { this.url = url; }

        /// <summary>
        /// headers are name/value pairs: index i is a name and i + 1 its value, for example
        /// ("Accept-Language", "en-US"). A non-null form makes the request a POST.
        /// </summary>
        public string Send(string path, string form = null, params string[] headers)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + path);
            req.Proxy = null;
            // Redirects are not followed, so a login or logout shows up as Status 302 with its
            // Location header.
            req.AllowAutoRedirect = false;
            req.CookieContainer = cookies;
            for (int i = 0; i < headers.Length; i += 2) req.Headers[headers[i]] = headers[i + 1];
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse resp;
            // Error statuses such as 500 arrive as a WebException; taking e.Response lets the
            // tests read the error page. A failure with no response still throws.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (MemoryStream ms = new MemoryStream())
            {
                // Status, Headers, Body and Page are overwritten on every call, so they always
                // describe the latest response.
                resp.GetResponseStream().CopyTo(ms);
                Status = (int)resp.StatusCode;
                Headers = resp.Headers;
                Body = ms.ToArray();
                return Page = Encoding.UTF8.GetString(Body);
            }
        }

        /// <summary>Posts Default.aspx back with its view state and the given fields.</summary>
        public string PostBack(string fields)
        {
            // Both hidden fields come from the current Page and are escaped here; fields is
            // appended as given and must already be form-encoded.
            return Send("Default.aspx", "__VIEWSTATE=" + Uri.EscapeDataString(Value("__VIEWSTATE"))
                + "&__EVENTVALIDATION=" + Uri.EscapeDataString(Value("__EVENTVALIDATION")) + "&" + fields);
        }

        public string Value(string name)
        {
            // name is placed into the regex pattern as it is. For <input name="txt_Age_D1"
            // value="30" /> this returns "30"; with no matching tag or no value attribute it
            // returns null.
            string tag = Regex.Match(Page, "<input[^>]*name=\"" + name + "\"[^>]*>").Value;
            return tag.Contains("value=") ? Regex.Match(tag, "value=\"([^\"]*)\"").Groups[1].Value : null;
        }
    }

    [Collection("Site")]
    public class SiteTests
    {
        readonly string url;

        public SiteTests(SiteServer site) { url = site.Url; }

        /// <summary>
        /// Leaves the login cookie in the new browser's container and requires the 302 that follows
        /// a login.
        /// </summary>
        Browser LoggedIn()
        {
            Browser b = new Browser(url);
            b.Send("Login.aspx", "user=carol");
            Assert.Equal(302, b.Status);
            return b;
        }

        [Fact]
        public void PanelAndBindingControlLoadAndSaveTheObject()
        {
            Browser b = new Browser(url);
            b.Send("Default.aspx");
            Assert.Equal(new[] { "Alice", "30", "Paris" }, new[] { b.Value("txt_Name_D1"), b.Value("txt_Age_D1"), b.Value("txt_City_D1") });
            Assert.Contains("checked=\"checked\"", b.Page);
            Assert.Contains("<div id=\"panel\">", b.Page);
            Assert.Contains("window.alert(\"Saved Bob.\");", b.PostBack("txt_Name_D1=Bob&txt_Age_D1=41&txt_City_D1=Rome&save=Save"));
            b.Send("Default.aspx");
            Assert.Equal(new[] { "Bob", "41", "Rome" }, new[] { b.Value("txt_Name_D1"), b.Value("txt_Age_D1"), b.Value("txt_City_D1") });
            // The save post sent no checkbox field, so the reloaded form no longer renders it
            // checked.
            Assert.DoesNotContain("checked=\"checked\"", b.Page);
            b.PostBack("txt_Name_D1=Bob&txt_Age_D1=old&save=Save");
            // A non-numeric age fails the binding conversion: the test expects status 500 and an
            // HTML-encoded message naming the field, the value and Int32.
            Assert.Equal(500, b.Status);
            Assert.Contains("&#39;txt_Age_D1&#39; convert &#39;old&#39; to Type &#39;Int32&#39; failed.", b.Page);
        }

        [Fact]
        public void PlainFormIsReadByBindValueFromForm()
        {
            Assert.Contains("Saved Dan, 7", new Browser(url).Send("Form.aspx", "txt_Name_D1=Dan&txt_Age_D2=7&plain=x"));
        }

        [Fact]
        public void MessagesComeFromTheGlobalResourceInTheVisitorsLanguage()
        {
            Browser b = LoggedIn();
            Assert.Contains("Hello, carol!", b.Send("Default.aspx", null, "Accept-Language", "en-US"));
            Assert.Contains("你好，carol！", b.Send("Default.aspx", null, "Accept-Language", "zh-CN"));
            // The msg query value is expected inside the alert, wrapped in # signs.
            Assert.Contains("window.alert(\"#Nope#\")", b.Send("Default.aspx?msg=Nope"));
        }

        [Fact]
        public void VisitorIpAndOnlineEntry()
        {
            Browser b = LoggedIn();
            Assert.Contains("IP 10.1.2.3; online: carol at /Default.aspx?x=1", b.Send("Default.aspx?x=1", null, "X-Forwarded-For", "10.1.2.3, 127.0.0.1"));
            Assert.Contains("IP 127.0.0.1; online: carol at /Default.aspx?x=2", b.Send("Default.aspx?x=2"));
        }

        [Fact]
        public void ExcelExportRunsTheXslt()
        {
            Browser b = new Browser(url);
            b.Send("Default.aspx");
            string sheet = b.PostBack("export=Excel");
            Assert.StartsWith("application/vnd.ms-excel", b.Headers["Content-Type"]);
            Assert.Equal("attachment;filename=ExportData.xls", b.Headers["Content-disposition"]);
            Assert.Contains("<tr><td>Alice</td><td>30</td></tr>", sheet);
        }

        [Fact]
        public void DownloadsServeFilesOfTheFolderOnly()
        {
            Browser b = new Browser(url);
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/web/files/readme.txt"));
            // With no file parameter, readme.txt is served as text/plain. Naming the file gives
            // the same content as octet-stream under a changed download name. A path that leaves
            // the folder gives status 500.
            Assert.Equal(text, b.Send("Download.ashx"));
            Assert.Equal("attachment; filename=readme.txt", b.Headers["Content-Disposition"]);
            Assert.Equal("text/plain", b.Headers["Content-Type"]);
            Assert.Equal(text, b.Send("Download.ashx?file=readme.txt"));
            Assert.Equal("attachment; filename=copy+of+readme.txt", b.Headers["Content-Disposition"]);
            Assert.Equal("application/octet-stream", b.Headers["Content-Type"]);
            b.Send("Download.ashx?file=../web.config");
            Assert.Equal(500, b.Status);
            Assert.Contains("找不到文件../web.config", b.Page);
        }

        [Fact]
        public void CaptchaImageAndCheck()
        {
            Browser b = new Browser(url);
            b.Send("Captcha.ashx");
            Assert.Equal("image/jpeg", b.Headers["Content-Type"]);
            // 0xFF 0xD8 is the start-of-image marker that opens every JPEG stream.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { b.Body[0], b.Body[1] });
            b.Send("Default.aspx");
            Assert.Contains("window.alert(\"Captcha wrong\")", b.PostBack("code=1234&check=Check"));
            // A wrong code and an empty code give different alerts.
            Assert.Contains("window.alert(\"Captcha\\r\\nCaptcha string can't be null.\")", b.PostBack("code=&check=Check"));
        }

        [Fact]
        public void LogoutSignsOutAndGoesToTheLoginPage()
        {
            Browser b = LoggedIn();
            Assert.Contains("Hello, carol!", b.Send("Default.aspx"));
            b.PostBack("logout=Logout");
            Assert.Equal(302, b.Status);
            Assert.StartsWith("/Login.aspx", b.Headers["Location"]);
            // The empty name in the greeting shows that the cookie no longer identifies the user
            // after logout.
            Assert.Contains("Hello, !", b.Send("Default.aspx"));
        }
    }
}
