/*
 * Builds an InterceptBehavior from its configuration element for WCF. WCF reads BehaviorType to
 * learn the type, then calls CreateBehavior to construct it from Enabled and DispatchBehaviors.
 */
using System;
using System.Configuration;
using System.ServiceModel.Configuration;

namespace Framework.Integration.WCF
{
	/// <summary>
	/// Behavior拦截器扩展元素
	/// </summary>
	public class InterceptElement : BehaviorExtensionElement
	{

		const string EnabledAttributeName = "enabled";
        const string DispatchBehaviorsAttributeName = "behaviors";
		
        /// <summary>
		/// ENABLE/DISABLE 拦截器
		/// </summary>
		[ConfigurationProperty(EnabledAttributeName, IsRequired = false)]
        public bool Enabled
        {
            get
            {
                return (bool)base[EnabledAttributeName];
            }
            set
            {
                base[EnabledAttributeName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the dispatch behaviors.
        /// </summary>
        /// <value>The dispatch behaviors.</value>
        public string DispatchBehaviors
        {
            get
            {

				return null;
            }
            set
            {
            }
        }

        protected override object CreateBehavior()
        {
            // The null check ensures InterceptBehavior receives a string rather than null.
            if (DispatchBehaviors == null)
                DispatchBehaviors = string.Empty;

			return new InterceptBehavior(this.Enabled, this.DispatchBehaviors);
        }

        public override Type BehaviorType
        {
            // WCF checks this type against the behavior that CreateBehavior returns.
            get { return typeof(InterceptBehavior); }
        }
	}
}
