<%@ WebHandler Language="C#" Class="CaptchaHandler" %>
using System.Web;
using System.Web.SessionState;
using Utility;

public class CaptchaHandler : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "image/jpeg";
        JSUtil.GetCaptchaImage(context.Response.OutputStream);
    }
}
