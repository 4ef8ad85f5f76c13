/*
 * Supplies the Visual Studio design-time surface for BindingPanel. DesignUtil builds a bordered
 * HTML table with a title row and an optional content cell. BindingPanelDesigner uses it to render
 * the panel's type name and ID, and marks the content cell as editable region 0 so the designer
 * can edit the ContentTemplate in place. Template content is read out with ControlPersister and
 * written back through the component's ContentTemplate property descriptor, so edits reach the
 * actual BindingPanel.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Reflection;

namespace WebHelper.Web.UI.Design
{
    /// <summary>
    /// 标准区域的Html片段，主要是增加统一的样式。
    /// </summary>
    internal static class DesignUtil
    {
        /// <summary>
        /// Composite format slots: {0} is extra style inserted inside the cell's style attribute,
        /// {1} is the title, {2} is the subtitle fragment and {3} is an optional extra table row.
        /// </summary>
        private const string StandardDesignTimeHtml = @"<table style=""border:1px solid #CCCCCC;"" cellspacing=""0"" cellpadding=""0"">
<tr>
<td nowrap style=""font:messagebox;background-color:#ffffff;color:#444444;{0}background-position:bottom;background-repeat:repeat-x;padding:4px;""><strong>{1}</strong>{2}</td>
</tr>{3}
</table>";

        /// <summary>
        /// Used for the subtitle, for example " - BindingPanel1" when the panel's ID is the
        /// subtitle.
        /// </summary>
        private const string SubtitleContainerHtml = @" - {0}";
        private const string ErrorContainerHtml = @"<span style=""color:red"">{0}</span>";
        /// <summary>
        /// {0} is the cell content and {1} is raw attribute text placed inside the td tag. The
        /// designer uses {1} to tag the cell as an editable region.
        /// </summary>
        private const string ContentHtml =
@"
<tr>
<td {1}>{0}</td>
</tr>
";

        /// <summary>
        /// 获取包含内容的标准区域。
        /// </summary>
        /// <param name="serviceProvider">服务接口。</param>
        /// <param name="title">标题。</param>
        /// <param name="subtitle">二级标题。</param>
        /// <param name="content">内容。</param>
        /// <param name="contentAttributes">内容Div附加属性。</param>
        /// <param name="isError">是否错误。</param>
        /// <returns>HTML片段。</returns>
        internal static string GetContainerDesignTimeHtml(IServiceProvider serviceProvider, string title, string subtitle, string content, string contentAttributes, bool isError)
        {
            // This string fills slot {0} of the cell style. Here it stays empty, so the title cell
            // uses only the fixed style.
            string containerStyle = string.Empty;
            if (serviceProvider != null)
            {
                IResourceUrlGenerator resourceUrlGenerator =
                    (IResourceUrlGenerator)serviceProvider.GetService(typeof(IResourceUrlGenerator));
                if (resourceUrlGenerator != null)
                {
                    // 暂时没发现IResourceUrlGenerator的作用。
                }
            }

            // An error title is wrapped in a red span. A normal title is inserted as given,
            // without HTML encoding.
            string layoutedTitle = isError
                                       ? String.Format(CultureInfo.InvariantCulture, ErrorContainerHtml, title)
                                       : title;
            // An empty or null subtitle omits the " - " separator entirely.
            string layoutedSubtitle = String.IsNullOrEmpty(subtitle) 
                                          ? String.Empty 
                                          : String.Format(CultureInfo.InvariantCulture, SubtitleContainerHtml, subtitle);

            string layoutedContent = String.Empty;
            // The content row is produced when either the content or the attributes are non-empty.
            // The designer passes empty content with region attributes, so it still gets a row to
            // edit.
            if (!String.IsNullOrEmpty(content) || !String.IsNullOrEmpty(contentAttributes))
                layoutedContent = String.Format(CultureInfo.InvariantCulture, ContentHtml, content, contentAttributes);

            // InvariantCulture keeps the generated markup independent of the designer's locale.
            return String.Format(CultureInfo.InvariantCulture, StandardDesignTimeHtml,
                                    containerStyle, layoutedTitle, layoutedSubtitle, layoutedContent);
        }

        /// <summary>
        /// 获取只有标题的标准区域。
        /// </summary>
        /// <param name="serviceProvider">服务接口。</param>
        /// <param name="title">标题。</param>
        /// <param name="subtitle">二级标题。</param>
        /// <param name="isError">是否错误。</param>
        /// <returns></returns>
        internal static string GetStandardDesignTimeHtml(IServiceProvider serviceProvider, string title, string subtitle, bool isError)
        {
            // With null content and null attributes, no content row is produced, leaving only the
            // title row.
            return GetContainerDesignTimeHtml(serviceProvider, title, subtitle, null, null, isError);
        }

    }

    /// <summary>
    /// BindingPanelDesigner
    /// </summary>
    public class BindingPanelDesigner : ControlDesigner
    {
        // 控件的模板属性名称。
        private const string ContentTemplatePropertyName = "ContentTemplate";

        #region class BindingPanelDesignerRegion

        /// <summary>
        /// Carries the panel component, its current template and the ContentTemplate property
        /// descriptor, so the get/set region methods can read and write the template without
        /// looking them up again.
        /// </summary>
        private class BindingPanelDesignerRegion : TemplatedEditableDesignerRegion
        {
            private ITemplate _template;
            private object _object;
            private PropertyDescriptor _propertyDescriptor; 

            public object Object
            {
                get { return _object; } 
            }

            public PropertyDescriptor PropertyDescriptor
            {
                get { return _propertyDescriptor; } 
            }

            public ITemplate Template
            {
                get { return _template; }
                set { _template = value; }  
            }

            public BindingPanelDesignerRegion(
                object obj,
                ITemplate template, 
                PropertyDescriptor descriptor,
                TemplateDefinition definition) : base (definition)
            {
                _template = template;
                _object = obj;
                _propertyDescriptor = descriptor; 

                // EnsureSize asks the design surface to give the editable region a usable size
                // even when the template is empty.
                this.EnsureSize = true;
            }

        }

        #endregion

        /// <summary>
        /// 数据容器缺失事件。
        /// </summary>
        [Category("Data")]
        [Description("This event occurs when DataContainer not setted.")]
        public event EventHandler<EventArgs> Initial
        {
            // Handlers are attached directly to the panel's own Initial event, so the designer
            // keeps no handler list of its own.
            add { this.BindingPanel.Initial += value; }  // BindingPanel本身就是Component, 无需再存储数据
            remove { this.BindingPanel.Initial -= value; }
        }

        #region CurrentXXX

        private object CurrentObject
        {
            get { return base.Component; }  
        }

        private ITemplate CurrentTemplate
        {
            get { return this.BindingPanel.ContentTemplate; } 
        }

        private PropertyDescriptor CurrentTemplateDescriptor
        {
            // The lookup is by name, so it depends on BindingPanel exposing a property called
            // ContentTemplate. If that property is renamed, the lookup returns null and saving
            // region content fails.
            get { return TypeDescriptor.GetProperties(base.Component)[ContentTemplatePropertyName]; } 
        }

        private TemplateDefinition TemplateDefinition
        {
            get
            {
                // A new TemplateDefinition is created on each access. It ties the region to the
                // ContentTemplate property of the same component.
                return new TemplateDefinition(this, ContentTemplatePropertyName,
                            base.Component, ContentTemplatePropertyName);
            }
        }

        /// <summary>
        /// The cast assumes the designer is attached only to BindingPanel components.
        /// </summary>
        private BindingPanel BindingPanel
        {
            get { return (BindingPanel)base.Component; }
        }
        
        #endregion

        /// <summary>
        /// Returning true renders from a preview copy of the control; the existing comment ties
        /// this to keeping the stylesheet.
        /// </summary>
        protected override bool UsePreviewControl
        {
            // 加载样式表，否则样式表会丢失。
            get { return true; }  
        }

        public override string GetDesignTimeHtml(DesignerRegionCollection regions)
        {
            // With no region collection there is nothing to attach, so the base rendering without
            // an editable area is used.
            if (regions == null)
            {
                return base.GetDesignTimeHtml(regions);
            }

            // 添加可编辑的设计时表面。
            EditableDesignerRegion bindingPanelRegion =
                new BindingPanelDesignerRegion(
                    this.CurrentObject, 
                    this.CurrentTemplate,
                    this.CurrentTemplateDescriptor,
                    this.TemplateDefinition);

            bindingPanelRegion.Description = "BindingPanel regions";
            // This is the first region added, so it has index 0. The attribute added below binds
            // the content cell to that index.
            regions.Add(bindingPanelRegion);

            // Produces the attribute DesignerRegion.DesignerRegionAttributeName="0" on the content
            // cell, which the design surface maps to regions[0], the editable region just added.
            string containerAttributes = string.Format(CultureInfo.InvariantCulture, @" nowrap style=""border-top:1px solid #CCCCCC;padding: 1px; vertical-align:top; height: 100%"" {0}=""0""", DesignerRegion.DesignerRegionAttributeName);
            // The title is the control's type name and the subtitle its ID. Content is empty,
            // because the designer fills the region from GetEditableDesignerRegionContent.
            return DesignUtil.GetContainerDesignTimeHtml(base.Component.Site, this.BindingPanel.GetType().Name, this.BindingPanel.ID, string.Empty, containerAttributes, false);
        }

        /// <summary>
        /// Returns the template serialized as markup, so the designer can show it for editing
        /// inside the region.
        /// </summary>
        public override string GetEditableDesignerRegionContent(EditableDesignerRegion region)
        {
            BindingPanelDesignerRegion bindingPanelRegion = region as BindingPanelDesignerRegion;
            if (bindingPanelRegion != null)
            {
                // The template to be persisted.
                ITemplate template = bindingPanelRegion.Template;
                if (template != null)
                {
                    // Assumes the component is sited, as it is on a design surface.
                    // PersistTemplate needs the designer host to write the nested controls.
                    IDesignerHost host = (IDesignerHost)base.Component.Site.GetService(typeof(IDesignerHost));
                    return ControlPersister.PersistTemplate(template, host);
                }
            }
            // For any other region, or when no template exists yet, the base behaviour applies.
            return base.GetEditableDesignerRegionContent(region);
        }

        /// <summary>
        /// Receives the edited markup from the design surface and turns it back into a template.
        /// </summary>
        public override void SetEditableDesignerRegionContent(EditableDesignerRegion region, string content)
        {
            BindingPanelDesignerRegion bindingPanelRegion = region as BindingPanelDesignerRegion;
            if (bindingPanelRegion == null)
            {
                // Content from regions this designer did not create is ignored.
                return;
            }
            IDesignerHost host = (IDesignerHost)base.Component.Site.GetService(typeof(IDesignerHost));
            // The parse uses the same designer host as persisting, so registered tag prefixes
            // resolve the same way in both directions.
            ITemplate template = ControlParser.ParseTemplate(host, content);

            // Writing through the property descriptor updates the component itself and lets the
            // designer record the change. Updating only the cached template would not do this.
            bindingPanelRegion.PropertyDescriptor.SetValue(bindingPanelRegion.Object, template);
            // The region's cached copy is refreshed too, so a following
            // GetEditableDesignerRegionContent returns the new template.
            bindingPanelRegion.Template = template;

        }
    }
}
