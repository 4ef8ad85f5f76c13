<%@ Page Language="C#" %>
<%@ Import Namespace="WebControls.Web" %>
<script runat="server">
    public class Contact
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod != "POST")
            return;
        Contact c = BindValueFromForm.BindContainer.SaveData<Contact>(0);
        result.Text = Server.HtmlEncode(string.Format("Saved {0}, {1}", c.Name, c.Age));
    }
</script>
<html><body><form method="post" action="Form.aspx">
Name <input name="txt_Name_D1" /> Age <input name="txt_Age_D2" /> <input type="submit" value="Send" />
</form><asp:Literal ID="result" runat="server" /></body></html>
