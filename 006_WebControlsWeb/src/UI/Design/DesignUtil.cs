/*
 * Builds the HTML that a design surface shows in place of a control: a bordered one-cell table
 * with a bold title, an optional subtitle and an optional content row, all formatted with the
 * invariant culture.
 */
namespace WebControls.Web.UI.Design {
    using System;
    using System.Globalization;
    using System.Web.UI.Design;
    using System.Web.UI;

    internal static class DesignUtil
    {
        const string ContentHtml =
@"
<tr>
<td {1}>{0}</td>
</tr>
";
        const string ErrorContainerHtml = "<span style=\"color:red\">{0}</span>";
        const string StandardDesignTimeHtml = 
@"<table style=""border:1px solid #CCCCCC;"" cellspacing=""0"" cellpadding=""0"">
<tr>
<td nowrap style=""font:messagebox;background-color:#ffffff;color:#444444;{0}background-position:bottom;background-repeat:repeat-x;padding:4px;""><strong>{1}</strong>{2}</td>
</tr>{3}
</table>";
        const string SubtitleContainerHtml = " - {0}";

        /// <summary>
        /// An error title is wrapped in a red span, and a subtitle gets a " - " prefix. The content
        /// row is added when either the content or its td attributes are non-empty. Example: title
        /// Panel, subtitle Orders and no content give &lt;strong&gt;Panel&lt;/strong&gt; - Orders
        /// and no second row.
        /// </summary>
        internal static string GetContainerDesignTimeHtml(IServiceProvider serviceProvider, string title, string subtitle, string content, string contentAttributes, bool isError) { 

            string iconUrl = String.Empty;

            if (serviceProvider != null) { 
                IResourceUrlGenerator resourceUrlGenerator = (IResourceUrlGenerator)serviceProvider.GetService(typeof(IResourceUrlGenerator));
            }

            string titleHtml = (isError) ? String.Format(CultureInfo.InvariantCulture, ErrorContainerHtml, title) : title;
            string subtitleHtml = (String.IsNullOrEmpty(subtitle)) ? String.Empty : String.Format(CultureInfo.InvariantCulture, SubtitleContainerHtml, subtitle);
            string contentHtml = String.Empty;
            if(!String.IsNullOrEmpty(content) || !String.IsNullOrEmpty(contentAttributes)) {
                contentHtml = String.Format(CultureInfo.InvariantCulture, ContentHtml, content, contentAttributes);
            } 

            return String.Format(CultureInfo.InvariantCulture, StandardDesignTimeHtml, iconUrl, titleHtml, subtitleHtml, contentHtml);
        }

        /// <summary>
        /// Title-and-subtitle form with no content row.
        /// </summary>
        internal static string GetStandardDesignTimeHtml(IServiceProvider serviceProvider, string title, string subtitle, bool isError) { 
            return GetContainerDesignTimeHtml(serviceProvider, title, subtitle, null, null, isError) ;
        }
    }
}
