// Stand-in for Yaowi.Common.Serialization (not served by any registry): rebuilds an object from the
// XML that XmlSerializer wrote, creating each value from the type named in the file.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Yaowi.Common.Serialization
{
    public class XmlDeserializer : IDisposable
    {
        public object Deserialize(string strFilename)
        {
            var doc = new XmlDocument();
            doc.Load(strFilename);
            return ReadValue(doc.DocumentElement);
        }

        private static object ReadValue(XmlElement element)
        {
            if (element.GetAttribute("null") == "true")
                return null;
            Type type = Type.GetType(element.GetAttribute("type"), true);
            if (XmlSerializer.IsSimple(type))
                return FromText(type, element.InnerText);

            object obj = Activator.CreateInstance(type);
            var list = obj as IList;
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                    continue;
                if (list != null)
                {
                    list.Add(ReadValue(child));
                    continue;
                }
                PropertyInfo property = type.GetProperty(child.GetAttribute("name"), BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.CanWrite)
                    property.SetValue(obj, ReadValue(child), null);
            }
            return obj;
        }

        private static object FromText(Type type, string strText)
        {
            if (type == typeof(string)) return strText;
            if (type.IsEnum) return Enum.Parse(type, strText);
            if (type == typeof(DateTime)) return DateTime.Parse(strText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(Guid)) return new Guid(strText);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(strText, CultureInfo.InvariantCulture);
            return Convert.ChangeType(strText, type, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
        }
    }
}
