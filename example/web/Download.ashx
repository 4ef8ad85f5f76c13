<%@ WebHandler Language="C#" Class="DownloadHandler" %>
using System.Web;
using Utility;

public class DownloadHandler : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        string file = context.Request["file"];
        if (string.IsNullOrEmpty(file))
            JSUtil.Download(context.Server.MapPath("~/files/readme.txt"), "readme.txt", "text/plain");
        else
            JSUtil.Download("DownloadFolder", "copy of " + file, file, null);
    }
}
