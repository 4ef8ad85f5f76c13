/*
 * Describes a fault as an XML element whose type and description are attributes and whose value is
 * the element's text content; every field starts null.
 */
using System;
using System.Xml.Serialization;

namespace Framework.Messaging
{
	[Serializable]
	public class Fault
	{
		public Fault()
		{
		}
		private string _type = null;
		private string _description = null;
		private string _value = null;
		[XmlAttribute]
		public string type
		{
			get{return _type;}
			set{_type = value;}
		}
		[XmlAttribute]
		public string description
		{
			get{return _description;}
			set{_description = value;}
		}
		[XmlText]
		public string value
		{
			get{return _value;}
			set{_value = value;}
		}
	}
}
