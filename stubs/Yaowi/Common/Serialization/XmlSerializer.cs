// Stand-in for Yaowi.Common.Serialization (not served by any registry): writes an object's public
// read/write properties to an XML file, with the type names that XmlDeserializer needs to rebuild it.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Yaowi.Common.Serialization
{
    public class XmlSerializer : IDisposable
    {
        /// <summary>Properties that carry this attribute are left out.</summary>
        public Type SerializationIgnoredAttributeType { get; set; }

        public void Serialize(object obj, string strFilename)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            doc.AppendChild(WriteValue(doc, "object", obj));
            doc.Save(strFilename);
        }

        private XmlElement WriteValue(XmlDocument doc, string strElement, object value)
        {
            XmlElement element = doc.CreateElement(strElement);
            if (value == null)
            {
                element.SetAttribute("null", "true");
                return element;
            }
            Type type = value.GetType();
            element.SetAttribute("type", type.AssemblyQualifiedName);
            if (IsSimple(type))
            {
                element.InnerText = ToText(value);
            }
            else if (value is IList)
            {
                foreach (object item in (IList)value)
                    element.AppendChild(WriteValue(doc, "item", item));
            }
            else
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                        continue;
                    if (SerializationIgnoredAttributeType != null && property.IsDefined(SerializationIgnoredAttributeType, true))
                        continue;
                    XmlElement child = WriteValue(doc, "property", property.GetValue(value, null));
                    child.SetAttribute("name", property.Name);
                    element.AppendChild(child);
                }
            }
            return element;
        }

        internal static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                   || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static string ToText(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
        }
    }
}
