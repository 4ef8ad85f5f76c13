/*
 * Models a request message that XmlSerializer reads and writes as a request element, with id and
 * refId as attributes and the other strings as child elements. Method calls are kept in a lazily
 * created list. They are added one at a time through AddMethodCall or in bulk through the
 * Transaction array, which serializes them as methodCall items inside a transaction element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Framework.Messaging
{
    [Serializable()]
    [XmlRoot("request")]
    public class Request
    {
        #region Private Variables
        #region - Attributes -

        private string m_id;
        private string m_refId;

        #endregion

        #region - Elements -

        private string m_clientId;
        private string m_destinationId;
        private string m_version;
        private string m_timeStamp;
        private string m_signature;
        private string m_description;
        [XmlIgnore()]
        private List<MethodCall> m_mc;

        #endregion
        #endregion

        #region Public Properties
        #region - Attributes - 

        [XmlAttribute("id")]
        public string Id
        {
            get { return this.m_id; }
            set { this.m_id = value; }
        }

        [XmlAttribute("refId")]
        public string refId
        {
            get { return this.m_refId; }
            set { this.m_refId = value; }
        }

        #endregion

        #region - Elements - 

        [XmlElement("clientId")]
        public string ClientId
        {
            get { return this.m_clientId; }
            set { this.m_clientId = value; }
        }

        [XmlElement("destinationId")]
        public string DestinationId
        {
            get { return this.m_destinationId; }
            set { this.m_destinationId = value; }
        }

        [XmlElement("version")]
        public string Version
        {
            get { return this.m_version; }
            set { this.m_version = value; }
        }

        [XmlElement("timeStamp")]
        public string TimeStamp
        {
            get { return this.m_timeStamp; }
            set { this.m_timeStamp = value; }
        }

        [XmlElement("signature")]
        public string Signature
        {
            get { return this.m_signature; }
            set { this.m_signature = value; }
        }

        [XmlElement("description")]
        public string Description
        {
            get { return this.m_description; }
            set { this.m_description = value; }
        }
        
        /// <summary>
        /// Get returns a new array copied from the list, so replacing slots in it does not change
        /// the request. Set appends the given items to those already held rather than replacing
        /// them, so assigning twice keeps both batches; assigning null empties the list.
        /// </summary>
        [XmlArray("transaction")]
        [XmlArrayItem("methodCall")]
        public MethodCall[] Transaction
        {
            get
            {
                return mc.ToArray();
            }
            set
            {
                if (value != null) mc.AddRange(value);
                else mc.Clear();
            }
        }

        /// <summary>
        /// Creates the backing list on first use, so the Transaction accessors and AddMethodCall
        /// never see a null list, even on an instance built by the deserializer.
        /// </summary>
        [XmlIgnore()]
        private List<MethodCall> mc
        {
            get
            {
                if (m_mc == null) m_mc = new List<MethodCall>();
                return m_mc;
            }
        }

        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Appends to the same list that Transaction exposes, keeping calls in the order they were
        /// added.
        /// </summary>
        public void AddMethodCall(MethodCall call)
        {
            mc.Add(call);
        }

        #endregion
    }
}
