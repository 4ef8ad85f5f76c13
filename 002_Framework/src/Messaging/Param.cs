using System;
using System.Xml.Serialization;

namespace Framework.Messaging
{
    /// <summary>
    /// One parameter of a method call: formatter names the ISerializer in the application context
    /// that turned the value into bytes, formatterType the value's type before that.
    /// </summary>
    [Serializable]
    public class Param
    {
        private string _formatter = null;
        private string _formatterType = null;
        private object _value = null;

        [XmlAttribute]
        public string formatter
        {
            get { return _formatter; }
            set { _formatter = value; }
        }

        [XmlAttribute]
        public string formatterType
        {
            get { return _formatterType; }
            set { _formatterType = value; }
        }

        public object value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
