using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Shared.Auth.Exceptions;

namespace Shared.Auth.XML
{
    /// <summary>
    /// Stand-in for the maker's XML signing service. The key it is created with is hidden in the
    /// code and not known here, so it signs nothing and checks no signature: it reads a file as
    /// the expected type (a file that does not read as that type is not authentic) and writes an
    /// object as plain XML.
    /// </summary>
    public class XmlAuthenticater
    {
        private readonly string _key;

        public XmlAuthenticater(string key)
        {
            _key = key;
        }

        /// <summary>Reads the file as the given type; throws NotAuthenticException if it is not one.</summary>
        public object LoadFile(string strFile, Type type, XmlSerializer serializer = null)
        {
            using (Stream s = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                return Load(s, type, serializer);
        }

        public object Load(Stream stream, Type type, XmlSerializer serializer = null)
        {
            if (serializer == null)
                serializer = new XmlSerializer(type);
            try
            {
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
                {
                    if (!serializer.CanDeserialize(reader))
                        throw new NotAuthenticException("The file is no " + type.Name + ".");
                    object result = serializer.Deserialize(reader);
                    if (result == null || !type.IsInstanceOfType(result))
                        throw new NotAuthenticException("The file is no " + type.Name + ".");
                    return result;
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new NotAuthenticException("The file is no " + type.Name + ".", ex);
            }
            catch (XmlException ex)
            {
                throw new NotAuthenticException("The file is no " + type.Name + ".", ex);
            }
        }

        /// <summary>Writes the object as XML.</summary>
        public void SaveAndAuthenticate(Stream stream, object obj, XmlSerializer serializer = null)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (serializer == null)
                serializer = new XmlSerializer(obj.GetType());
            serializer.Serialize(stream, obj);
        }
    }
}
