/*
 * Presents the base BindingPanel's ContentTemplate under the name ControlTemplate, declared as
 * inner markup and instantiated once, with BindingPanelDesigner as its designer.
 */
namespace WebControls.Web.UI {
    using System;
    using System.Web.UI;
    using System.ComponentModel;
    using System.Security.Permissions;
    using System.Web;

    using WebHelper.Web.UI;
    using WebHelper.Web.UI.Design;

    [
    ParseChildren(true),
    PersistChildren(false),
    Designer(typeof(BindingPanelDesigner)),
    AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal),
    AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)
    ]

    public class BindingControl : BindingPanel
    {
        /// <summary>
        /// TemplateInstance.Single lets page code reach the template's controls directly; both
        /// accessors read and write the base property, so the two names share one template.
        /// </summary>
        [
        Browsable(false),
        TemplateInstance(TemplateInstance.Single),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public ITemplate ControlTemplate {
            get {
                return base.ContentTemplate ;
            }
            set {
                base.ContentTemplate = value;
            }
        }
    }

}
