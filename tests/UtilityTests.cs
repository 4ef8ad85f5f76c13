/*
 * Unit tests for the Utility library. They cover tree building, password hashing and ids, text
 * helpers, enum display lists driven by EnumItemDescription attributes and the UI culture, PNG
 * conversion, fetching a URL from a local HttpListener, settings read in a fresh AppDomain, and
 * UNC access. The culture test restores the thread's UI culture in a finally block.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls;
using Utility;
using Utility.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Low has a default and a zh-CN description, High only a default, and Unlabelled none. The
    /// values 0, 2 and 3 leave 1 undefined, so the adapters' rejection of an undefined value can be
    /// tested.
    /// </summary>
    public enum Level
    {
        [EnumItemDescription("Low")]
        [EnumItemDescription("低", "zh-CN")]
        Low,
        [EnumItemDescription("High")]
        High = 2,
        Unlabelled = 3
    }

    public class UtilityTests
    {
        [Fact]
        public void TreeNodesAreBuiltInsertedPrunedAndListed()
        {
            Hashtable nodes = new Hashtable();
            ArrayList roots = new ArrayList();
            // The child is created before its parent exists, yet the test expects it attached once
            // node "1" is created; only the parentless node goes into roots.
            TreeNode child = Util.CreateNode(nodes, "2", "Child", "v2", "1", roots);
            TreeNode root = Util.CreateNode(nodes, "1", "Root", "v1", null, roots);
            Assert.Same(root, child.Parent);
            Assert.Equal(new object[] { root }, roots.ToArray());
            Assert.Equal("Root", root.Text);

            // The expected order Op, Op2, Child, Last shows that nodes inserted with "op" go ahead
            // of the existing child in the order inserted, while null appends at the end.
            TreeNode op = Util.InsertNode(nodes, "3", "Op", "v3", "1", "op");
            op.ToolTip = "op";
            Util.InsertNode(nodes, "4", "Op2", "v4", "1", "op").ToolTip = "op";
            Util.InsertNode(nodes, "5", "Last", "v5", "1", null);
            Assert.Equal(new[] { "Op", "Op2", "Child", "Last" }, root.ChildNodes.Cast<TreeNode>().Select(n => n.Text));
            // Parent "9" does not exist, so the returned node has no parent and is not added to
            // the table.
            Assert.Null(Util.InsertNode(nodes, "6", "Lost", "v6", "9", null).Parent);
            Assert.False(nodes.Contains("6"));

            Util.DeleteInvalidNodes(nodes, "op");
            // Only the root and the two nodes with ToolTip "op" remain. GetAllChildNodeIds returns
            // the nodes' values ("v1"), not the table keys ("1").
            Assert.Equal(new[] { "v1", "v3", "v4" }, Util.GetAllChildNodeIds(root));
        }

        static string Md5(string s)
        {
            // Uppercase hex of MD5 over UTF-8; applied twice it must equal GetEncryptedPassword.
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void PasswordsAreHashedTwiceAndIdsHaveTheirLength()
        {
            Assert.Equal(Md5(Md5("secret")), Util.GetEncryptedPassword("secret"));
            // Empty and null passwords both hash to the same result as DefaultAttribute.PASSWORD.
            Assert.Equal(Util.GetEncryptedPassword(DefaultAttribute.PASSWORD), Util.GetEncryptedPassword(""));
            Assert.Equal(Util.GetEncryptedPassword(null), Util.GetEncryptedPassword(""));
            // A prefixed id is 20 characters and starts with the first eight prefix characters; an
            // id without a prefix is 32 lowercase hex digits.
            string id = Util.NewGuid("ABCDEFGHIJ");
            Assert.Equal(20, id.Length);
            Assert.StartsWith("ABCDEFGH", id);
            Assert.Matches("^[0-9a-f]{32}$", Util.NewGuid());
            Assert.NotEqual(Util.NewGuid(), Util.NewGuid());
        }

        [Fact]
        public void TextHelpers()
        {
            Assert.True(Util.HasSqlInject("1; DROP TABLE users"));
            Assert.True(Util.HasSqlInject("x'; EXEC sp"));
            // A semicolon followed by drop or exec is caught even with no space or with a tab;
            // words such as select or update in ordinary text are not.
            Assert.True(Util.HasSqlInject("1;drop\ttable users") && Util.HasSqlInject("x';exec('sp')"));
            Assert.False(Util.HasSqlInject("select the updated list"));
            Assert.False(Util.HasSqlInject(null));
            Assert.Equal("管理员", Util.GetUserType("SysAdmin"));
            Assert.Equal("", Util.GetUserType("Guest"));
            Assert.Equal("", Util.GetUserType(null));
            Assert.Equal("Yes", Util.FormatBool("true"));
            Assert.Equal("No", Util.FormatBool(0));
            Assert.Equal("106", Util.GetTelCode("1234567"));
            Assert.Equal("139", Util.GetTelCode("13912345678"));
            // Chinese characters become lowercase initials, Latin letters are lowercased and
            // digits are kept.
            Assert.Equal("zgabc1", Util.GetPY("中国ABC1"));
            Assert.Equal("c", Util.GetPY("亍"));
        }

        [Fact]
        public void EnumDisplayListsFollowTheUiCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // A member with no description falls back to its name.
                Assert.Equal(new[] { "Low", "High", "Unlabelled" }, new EnumDataSource<Level>().Select(a => a.DisplayValue));
                Assert.Equal(new[] { 0, 2, 3 }, new EnumDataSource(typeof(Level)).Select(a => a.IntValue));
                // The data source is cached per enum type, so both calls return the same instance.
                Assert.Same(Util.GetEnumDataSource<Level>(), Util.GetEnumDataSource<Level>());
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                Assert.Equal("低", Util.GetEnumDisplayValue(Level.Low));
                Assert.Equal(new[] { "低", "High", "Unlabelled" }, new EnumDataSource(typeof(Level)).Select(a => a.DisplayValue));
                // Value 7 is undefined in Level, so no display value exists.
                Assert.Null(EnumItemDescriptionAttribute.GetDisplayValue(7, typeof(Level), null));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
            // Non-enum types give NotSupportedException; the undefined value 1 gives
            // ArgumentException in both adapter forms.
            Assert.Throws<NotSupportedException>(() => new EnumDataSource<int>());
            Assert.Throws<NotSupportedException>(() => new EnumDataSource(typeof(string)));
            Assert.Throws<ArgumentException>(() => new EnumAdapter(typeof(Level), 1));
            Assert.Throws<ArgumentException>(() => new EnumDataSource<Level>.EnumAdapter((Level)1));
        }

        [Fact]
        public void ImagesBecomePngBytes()
        {
            byte[] png = Util.imageToByteArray(new Bitmap(3, 2));
            // A PNG stream always starts with 0x89 followed by "PNG".
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            using (System.Drawing.Image back = System.Drawing.Image.FromStream(new MemoryStream(png)))
                Assert.Equal(new Size(3, 2), back.Size);
        }

        [Fact]
        public void UrlResponseReturnsTheBodyOfOkOnly()
        {
            HttpListener listener = new HttpListener();
            string url = "http://127.0.0.1:" + TestSupport.FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                Thread server = new Thread(() =>
                {
                    // The server thread handles exactly three requests, one per GetUrlResponse
                    // call, so Join can return.
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext c = listener.GetContext();
                        // /ok gives 200 with a body, /empty gives 204 with no body, and any other
                        // path gives 404.
                        c.Response.StatusCode = c.Request.Url.AbsolutePath == "/ok" ? 200 : c.Request.Url.AbsolutePath == "/empty" ? 204 : 404;
                        byte[] body = Encoding.UTF8.GetBytes(c.Response.StatusCode == 200 ? "pong 中" : "");
                        c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                });
                server.Start();
                Assert.Equal("pong 中", Util.GetUrlResponse(url + "ok"));
                // A 204 response still throws, with the URL in the message; a 404 throws with
                // status ProtocolError.
                Assert.Contains(url + "empty", Assert.Throws<WebException>(() => Util.GetUrlResponse(url + "empty")).Message);
                Assert.Equal(WebExceptionStatus.ProtocolError, Assert.Throws<WebException>(() => Util.GetUrlResponse(url + "missing")).Status);
                server.Join();
            }
            finally
            {
                // Closing in finally frees the listener even when an assertion fails.
                listener.Close();
            }
        }
    }

    public class SettingsTests
    {
        /// <summary>
        /// Runs in a new application domain: under Mono, once System.Web has started in a domain whose
        /// configuration file is not the program's own (as the test domain), appSettings read as empty.
        /// </summary>
        [Fact]
        public void SettingsComeFromTheHostConfiguration()
        {
            string files = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
            // Expected parts: the "adm_" prefix, empty results for a missing setting and a missing
            // folder, "Files" resolved under the base directory, and "Share" returned as its UNC
            // path.
            Assert.Equal("adm_|||" + files + @"|\\fs01\share", TestSupport.InFreshDomain(ReadSettings, null));
        }

        /// <summary>
        /// Runs inside the fresh domain and leaves the joined values as "result" domain data, which
        /// InFreshDomain reads back.
        /// </summary>
        static void ReadSettings()
        {
            AppDomain.CurrentDomain.SetData("result", string.Join("|", DefaultAttribute.ADMIN_PWD_PREFIX, ConfigManager.GetConfig("Missing"),
                Util.GetPhysicalFolder("Missing"), Util.GetPhysicalFolder("Files"), Util.GetPhysicalFolder("Share")));
        }

        [Fact]
        public void UncAccessLogsOnOnlyForSharePaths()
        {
            // A local path and a non-share setting make no network logon; a UNC path reaches a
            // native library that cannot be loaded here, which shows as DllNotFoundException.
            using (new UncAccess(Path.GetTempPath())) { }
            using (new UncAccess("files", "Other")) { }
            Assert.Throws<ArgumentNullException>(() => new UncAccess(""));
            Assert.Throws<DllNotFoundException>(() => new UncAccess(@"\\fs01\share"));
            Assert.Throws<DllNotFoundException>(() => WNetConnection.MapUNCPathToLocal(@"\\fs01\share", "u", "p"));
        }
    }
}
