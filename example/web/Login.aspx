<%@ Page Language="C#" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(Request.Form["user"]))
            FormsAuthentication.RedirectFromLoginPage(Request.Form["user"], false);
    }
</script>
<html><body><form method="post">User <input name="user" /> <input type="submit" value="Login" /></form></body></html>
