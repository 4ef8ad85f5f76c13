using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Framework.Messaging
{
    /// <summary>
    /// The methodCall element of a request's transaction, holding its param elements.
    /// </summary>
    [Serializable]
    public class MethodCall
    {
        private List<Param> m_params;

        [XmlElement("param")]
        public List<Param> Params
        {
            get { return m_params ?? (m_params = new List<Param>()); }
            set { m_params = value; }
        }
    }
}
