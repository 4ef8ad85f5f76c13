<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="Utility" %>
<%@ Register Assembly="WebHelper.Web.UI" Namespace="WebHelper.Web.UI" TagPrefix="wh" %>
<%@ Register Assembly="WebControls.Web" Namespace="WebControls.Web.UI" TagPrefix="wc" %>
<script runat="server">
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public bool Active { get; set; }
        public string City { get; set; }
    }

    Person Current
    {
        get
        {
            Person p = (Person)Session["person"];
            if (p == null)
                Session["person"] = p = new Person { Name = "Alice", Age = 30, Active = true, City = "Paris" };
            return p;
        }
    }

    void Page_Load(object sender, EventArgs e)
    {
        DefaultAttribute.EnableOnlineTracking = true;
        JSUtil.RefreshOnlines();
        OnlineUser me = (OnlineUser)Cache[Session.SessionID];
        hello.Text = Util.GetMessage("Hello", User.Identity.Name);
        if (Request.QueryString["msg"] != null)
            JSUtil.Alert(Util.GetMessage(Request.QueryString["msg"]));
        visitor.Text = Server.HtmlEncode(string.Format("IP {0}; online: {1} at {2}", JSUtil.GetClientIPAddress(), me.UserId, me.VisitPage));
        if (!IsPostBack)
        {
            panel.LoadData(Current, 0);
            extra.LoadData(Current, 0);
        }
    }

    void Save(object sender, EventArgs e)
    {
        panel.SaveData(Current, 0);
        extra.SaveData(Current, 0);
        JSUtil.Alert(Util.GetMessage("Saved", Current.Name));
    }

    void Check(object sender, EventArgs e)
    {
        try
        {
            JSUtil.Alert(JSUtil.IsValidCaptcha(code.Text) ? "Captcha right" : "Captcha wrong");
        }
        catch (Exception ex)
        {
            JSUtil.Alert("Captcha", ex);
        }
    }

    void Export(object sender, EventArgs e)
    {
        DataSet ds = new DataSet("People");
        DataTable t = ds.Tables.Add("Person");
        t.Columns.Add("Name");
        t.Columns.Add("Age", typeof(int));
        t.Rows.Add(Current.Name, Current.Age);
        JSUtil.XsltToExcel(ds, "~/export.xslt");
    }

    void Logout(object sender, EventArgs e)
    {
        JSUtil.Logout();
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        JSUtil.RegisterScript(null);
    }
</script>
<html><body><form runat="server">
<h1><asp:Label ID="hello" runat="server" /></h1>
<p><asp:Label ID="visitor" runat="server" /></p>
<wh:BindingPanel ID="panel" runat="server"><ContentTemplate>
Name <asp:TextBox ID="txt_Name_D1" runat="server" />
Age <asp:TextBox ID="txt_Age_D1" runat="server" />
Active <asp:CheckBox ID="chk_Active_D1" runat="server" />
</ContentTemplate></wh:BindingPanel>
<wc:BindingControl ID="extra" runat="server"><ControlTemplate>
City <asp:TextBox ID="txt_City_D1" runat="server" />
</ControlTemplate></wc:BindingControl>
<asp:Button ID="save" Text="Save" OnClick="Save" runat="server" />
<p><img src="Captcha.ashx" alt="captcha" /> <asp:TextBox ID="code" runat="server" />
<asp:Button ID="check" Text="Check" OnClick="Check" runat="server" /></p>
<p><asp:Button ID="export" Text="Excel" OnClick="Export" runat="server" />
<a href="Download.ashx">Read me</a> <a href="Form.aspx">Plain form</a>
<asp:Button ID="logout" Text="Logout" OnClick="Logout" runat="server" /></p>
</form></body></html>
