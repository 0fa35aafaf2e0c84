/*
 * Turns a list of objects into an XmlDocument with one root element and one child element per
 * item. Each item's public properties that carry XmlElementAttribute are written as XML
 * attributes. ListToXmlDocument names elements after runtime types and leaves out null values.
 * ConvertListToXmlDocument prefers the type's XmlType name and each property's ElementName, and
 * writes nulls as empty attributes. Both build an XDocument, then convert it with
 * XDocumentToXmlDocument; an empty list yields null rather than an empty document.
 */
namespace Dormenia.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml;
    using System.Reflection;
    using System.IO;

    /// <summary>
    /// xml helper class
    /// </summary>
    public class XMLHelper
    {
        /// <summary>
        /// generic list to xlm document
        /// </summary>
        /// <typeparam name="T">generic type</typeparam>
        /// <param name="list">A parameter of type List<T> representing the generic collection</param>
        /// <returns>returns a xml document</returns>
        public static XmlDocument ListToXmlDocument<T>(List<T> list)
        {
            // root element 
            string rootElement = "Root";
            // An empty list returns null, and a null list throws on Count.
            if (list.Count > 0)
            {
                // The root is named after the first item's runtime type plus "s", e.g. items of
                // type Key give root Keys; each child is still named after its own item's type.
                rootElement = list[0].GetType().Name + "s";
                XElement xRoot = new XElement(rootElement);
                foreach (var item in list)
                {
                    Type type = item.GetType();
                    PropertyInfo[] infos = type.GetProperties();
                    XElement columns = new XElement(type.Name);
                    foreach (var pro in infos)
                    {
                        // only properties marked with XmlElementAttribute become xml attributes
                        Attribute attri = Attribute.GetCustomAttribute(pro, typeof(System.Xml.Serialization.XmlElementAttribute));
                        if (attri != null)
                        {
                            // A byte array is written as uppercase hex with no separators, e.g.
                            // {0x0A,0xFF} becomes "0AFF"; a null array adds no attribute.
                            if (pro.PropertyType == typeof(byte[]))
                            {
                                if (pro.GetValue(item, null) != null)
                                {
                                    XAttribute xa = new XAttribute(pro.Name, BitConverter.ToString(((pro.GetValue(item, null) as byte[]))).Replace("-", ""));
                                    columns.Add(xa);
                                }
                            }
                            else
                            {
                                if (pro.GetValue(item, null) != null)
                                {
                                    // XAttribute formats the value itself, so for example a bool
                                    // is written as lowercase true or false.
                                    XAttribute xa = new XAttribute(pro.Name, pro.GetValue(item, null));
                                    columns.Add(xa);
                                }
                            }
                        }

                    }
                    xRoot.Add(columns);
                }
                XDocument xd = new XDocument(xRoot);
                // Gives the document a 1.0 declaration with utf-8 encoding and standalone set to
                // "true".
                xd.Declaration = new XDeclaration("1.0", "utf-8", "true");
                XmlDocument result = XDocumentToXmlDocument(xd);
                return result;
            }
            return null;
        }

        /// <summary>
        /// generic list to xlm document
        /// </summary>
        /// <typeparam name="T">generic type</typeparam>
        /// <param name="list">A parameter of type List<T> representing the generic collection</param>
        /// <returns>returns a xml document</returns>
        public static XmlDocument ConvertListToXmlDocument<T>(List<T> list)
        {
            // root element 
            string rootElement = "Root";
            if (list.Count > 0)
            {
                Type t = list[0].GetType();
                object[] typeAtts = t.GetCustomAttributes(true);
                object typeAtt = null;
                string typeName = string.Empty;
                if (typeAtts.Length > 0)
                {
                    // The XmlType attribute is found by class name among all custom attributes,
                    // inherited ones included, then cast to XmlTypeAttribute.
                    typeAtt = typeAtts.FirstOrDefault(a => a.GetType().Name == "XmlTypeAttribute");
                }
                if (typeAtt != null)
                {
                    // An XmlType attribute with no TypeName set falls back to the class name.
                    typeName = (typeAtt as System.Xml.Serialization.XmlTypeAttribute).TypeName;
                    if (string.IsNullOrEmpty(typeName))
                    {
                        typeName = t.Name;
                    }
                }
                else
                {
                    // With no XmlType attribute the runtime type name is used, as in
                    // ListToXmlDocument.
                    typeName = list[0].GetType().Name;
                }

                // Every child takes the first item's name: XmlType("Lock") on the first item gives
                // root Locks and children all named Lock, whatever the later items' types.
                rootElement = typeName + "s";
                XElement xRoot = new XElement(rootElement);
                foreach (var item in list)
                {
                    Type type = item.GetType();
                    // Properties are read from each item's own type, so items of different types
                    // still write their own marked properties.
                    PropertyInfo[] infos = type.GetProperties();
                    XElement columns = new XElement(typeName);
                    foreach (var pro in infos)
                    {
                        // only properties marked with XmlElementAttribute become xml attributes
                        Attribute attri = Attribute.GetCustomAttribute(pro, typeof(System.Xml.Serialization.XmlElementAttribute));
                        if (attri != null)
                        {
                            System.Xml.Serialization.XmlElementAttribute elementAtt = (System.Xml.Serialization.XmlElementAttribute)attri;
                            if (pro.PropertyType == typeof(byte[]))
                            {
                                // The attribute is named by the XmlElement ElementName when set,
                                // otherwise by the property name; a null byte array is written as
                                // an empty attribute rather than left out.
                                XAttribute xa = new XAttribute(string.IsNullOrEmpty(elementAtt.ElementName) ? pro.Name : elementAtt.ElementName, pro.GetValue(item, null) == null ? string.Empty : BitConverter.ToString(((pro.GetValue(item, null) as byte[]))).Replace("-", ""));
                                columns.Add(xa);
                            }
                            else
                            {
                                // Two properties mapped to the same attribute name within one
                                // item, for example through equal ElementName values, make Add
                                // throw InvalidOperationException.
                                XAttribute xa = new XAttribute(string.IsNullOrEmpty(elementAtt.ElementName) ? pro.Name : elementAtt.ElementName, pro.GetValue(item, null) == null ? string.Empty : pro.GetValue(item, null));
                                columns.Add(xa);
                            }
                        }

                    }
                    xRoot.Add(columns);
                }
                XDocument xd = new XDocument(xRoot);
                xd.Declaration = new XDeclaration("1.0", "utf-8", "true");
                XmlDocument result = XDocumentToXmlDocument(xd);
                return result;
            }
            return null;
        }


        /// <summary>
        ///  transfer XDocument to XmlDocument
        /// </summary>
        /// <param name="xdoc">xml document</param>
        /// <returns>A document representation of xml doc as XmlDocument object</returns>
        public static XmlDocument XDocumentToXmlDocument(XDocument xdoc)
        {
            XmlDocument xDoc = new XmlDocument();
            // The XmlDocument is filled by reading the XDocument's nodes through a reader, not by
            // reparsing text.
            xDoc.Load(xdoc.CreateReader());
            return xDoc;
        }

        public static XmlReader XmlDocumentToXmlReader(XmlDocument xmlDoc)
        {
            if (xmlDoc != null)
            {
                // The reader parses a copy of the document's OuterXml string, so later changes to
                // xmlDoc do not reach it; a null document gives a null reader rather than
                // throwing.
                return XmlReader.Create(new StringReader(xmlDoc.OuterXml));
            }
            else
            {
                return null;
            }
        }
    }
}
