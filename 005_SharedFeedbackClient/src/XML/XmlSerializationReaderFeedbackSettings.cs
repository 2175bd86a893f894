/*
 * Reads and writes FeedbackSettings as XML through the XmlSerializer extension points.
 * FeedbackSettingsSerializer hands Deserialize to the reader class below and Serialize to the
 * writer class, and XmlSerializerContract lists the same pair under one type key. Reading starts
 * at Read3_FeedbackSettings, which checks the root element and then passes to
 * Read2_FeedbackSettings, which fills a new instance from the Name, Mail and Type child elements.
 * Names are matched by reference against strings that InitIDs placed in the reader's name table,
 * so InitIDs must run on the same reader before any read.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Shared.FeedbackClient.XML
{
    /// <summary>
    /// Holds one atomized name per expected element. Attributes and elements that match none of
    /// them are passed to UnknownNode, so the read does not stop there.
    /// </summary>
    public class XmlSerializationReaderFeedbackSettings : System.Xml.Serialization.XmlSerializationReader
    {
        private string id4_Name;
        private string id3_Item;
        private string id5_Mail;
        private string id2_Item;
        private string id6_Type;
        private string id1_FeedbackSettings;

        /// <summary>
        /// This is the entry point for Deserialize. It skips to the first content node and requires
        /// that node to be a FeedbackSettings element in the settings namespace, throwing
        /// otherwise. When the content is not an element at all, it reports the node and returns
        /// null.
        /// </summary>
        public object Read3_FeedbackSettings()
        {
            object e = null;
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Reference equality works here because LocalName and NamespaceURI come from the
                // same name table as the id fields. A root element with the right name but a
                // different namespace therefore throws.
                if ((object)Reader.LocalName == (object)id1_FeedbackSettings && (object)Reader.NamespaceURI == (object)id2_Item)
                    e = Read2_FeedbackSettings(false, true);
                else
                    throw CreateUnknownNodeException();
            }
            else
                UnknownNode(null, @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:FeedbackSettings");
            return (object)e;
        }

        /// <summary>
        /// Builds a FeedbackSettings from the current element. The only caller passes isNullable
        /// false and checkType true, so xsi:nil is never read, but an xsi:type attribute is
        /// checked.
        /// </summary>
        FeedbackSettings Read2_FeedbackSettings(bool isNullable, bool checkType)
        {
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();

            // An xsi:type attribute that names any other type makes the read throw. When no
            // xsi:type is present, this check is skipped entirely.
            if (checkType && !(xsiType == null) && !(xsiType.Name == id3_Item && xsiType.Namespace == id2_Item))
                throw CreateUnknownTypeException(xsiType);
            if (isNull) return null;
            global::Shared.FeedbackClient.XML.FeedbackSettings o;
            try
            {
                // The FeedbackSettings constructor is protected, so the instance is created
                // through Activator with NonPublic binding. The two catch blocks turn reflection
                // failures into the serializer's own exceptions.
                o = (global::Shared.FeedbackClient.XML.FeedbackSettings)System.Activator.CreateInstance(typeof(global::Shared.FeedbackClient.XML.FeedbackSettings), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, new object[0], null);
            }
            catch (System.MissingMethodException)
            {
                throw CreateInaccessibleConstructorException(@"global::Shared.FeedbackClient.XML.FeedbackSettings");
            }
            catch (System.Security.SecurityException)
            {
                throw CreateCtorHasSecurityException(@"global::Shared.FeedbackClient.XML.FeedbackSettings");
            }
            // There is one flag per child element: Name, Mail and Type. Each is taken only once,
            // so a second Name element goes to UnknownNode instead of overwriting the first.
            bool[] paramsRead = new bool[3];
            while (Reader.MoveToNextAttribute())
            {
                if (!IsXmlnsAttribute(Reader.Name))
                {
                    UnknownNode((object)o);
                }
            }
            Reader.MoveToElement();
            // An empty FeedbackSettings element yields an instance with every default in place:
            // Name and Mail null and Type 0.
            if (Reader.IsEmptyElement) { Reader.Skip(); return o; }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations0 = 0;
            // The iteration counter and the reader count let CheckReaderCount stop the loop if a
            // pass fails to move the reader forward.
            int readerCount0 = ReaderCount;
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // Child elements can arrive in any order, because each pass tests all three
                    // names against the current element.
                    if (!paramsRead[0] && (object)Reader.LocalName == (object)id4_Name && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        o.Name = Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] && (object)Reader.LocalName == (object)id5_Mail && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        o.Mail = Reader.ReadElementString();
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] && (object)Reader.LocalName == (object)id6_Type && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        // XmlConvert.ToInt32 throws on text that is not an integer, such as "abc".
                        // GetInstance catches that exception and falls back to a default settings
                        // instance.
                        o.Type = System.Xml.XmlConvert.ToInt32(Reader.ReadElementString());
                        paramsRead[2] = true;
                    }
                    else
                    {
                        UnknownNode((object)o, @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:Name, http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:Mail, http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:Type");
                    }
                }
                else
                {
                    UnknownNode((object)o, @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:Name, http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:Mail, http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS:Type");
                }
                Reader.MoveToContent();
                CheckReaderCount(ref whileIterations0, ref readerCount0);
            }
            // Consumes the closing tag, leaving the reader positioned after the FeedbackSettings
            // element.
            ReadEndElement();
            return o;
        }

        protected override void InitCallbacks()
        {
        }

        /// <summary>
        /// The base reader calls this method before reading. Each Add returns the name table's
        /// single instance of its string, and that is what makes the reference comparisons in the
        /// read methods hold.
        /// </summary>
        protected override void InitIDs()
        {
            id4_Name = Reader.NameTable.Add(@"Name");
            id3_Item = Reader.NameTable.Add(@"");
            id5_Mail = Reader.NameTable.Add(@"Mail");
            id2_Item = Reader.NameTable.Add(@"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS");
            id6_Type = Reader.NameTable.Add(@"Type");
            id1_FeedbackSettings = Reader.NameTable.Add(@"FeedbackSettings");
        }
    }

    /// <summary>
    /// Creates a new reader and a new writer for each call, so no parsing or writing state carries
    /// over from one document to the next.
    /// </summary>
    public abstract class XmlSerializer1 : System.Xml.Serialization.XmlSerializer
    {
        protected override System.Xml.Serialization.XmlSerializationReader CreateReader()
        {
            return new XmlSerializationReaderFeedbackSettings();
        }

        protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter()
        {
            return new XmlSerializationWriterFeedbackSettings();
        }
    }

    /// <summary>
    /// GetInstance and Save both use this serializer. CanDeserialize looks only at whether the
    /// current start element is FeedbackSettings in the settings namespace.
    /// </summary>
    public sealed class FeedbackSettingsSerializer : XmlSerializer1
    {
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader)
        {
            return xmlReader.IsStartElement(@"FeedbackSettings", @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS");
        }

        /// <summary>
        /// These casts assume the writer and reader came from CreateWriter and CreateReader in
        /// XmlSerializer1.
        /// </summary>
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer)
        {
            ((XmlSerializationWriterFeedbackSettings)writer).Write3_FeedbackSettings(objectToSerialize);
        }

        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader)
        {
            return ((XmlSerializationReaderFeedbackSettings)reader).Read3_FeedbackSettings();
        }
    }

    /// <summary>
    /// Exposes the single FeedbackSettings mapping for lookup by key. All three tables use the same
    /// key string, which combines the type name and the namespace.
    /// </summary>
    public class XmlSerializerContract : global::System.Xml.Serialization.XmlSerializerImplementation
    {
        private System.Collections.Hashtable readMethods = null;
        
        private System.Collections.Hashtable writeMethods = null;

        private System.Collections.Hashtable typedSerializers = null;

        public override global::System.Xml.Serialization.XmlSerializationReader Reader
        {
            get
            {
                return new global::Shared.FeedbackClient.XML.XmlSerializationReaderFeedbackSettings();
            }
        }

        public override global::System.Xml.Serialization.XmlSerializationWriter Writer
        {
            get
            {
                return new global::Shared.FeedbackClient.XML.XmlSerializationWriterFeedbackSettings();
            }
        }

        public override global::System.Collections.Hashtable ReadMethods
        {
            get
            {
                // The table is built lazily on first access. The second null check keeps an
                // already stored table if another thread set one in the meantime.
                if (readMethods == null)
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    _tmp[@"Shared.FeedbackClient.XML.FeedbackSettings:http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS::False:"] = @"Read3_FeedbackSettings";
                    if (readMethods == null) readMethods = _tmp;
                }
                return readMethods;
            }
        }

        public override global::System.Collections.Hashtable WriteMethods
        {
            get
            {
                if (writeMethods == null)
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    _tmp[@"Shared.FeedbackClient.XML.FeedbackSettings:http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS::False:"] = @"Write3_FeedbackSettings";
                    if (writeMethods == null) writeMethods = _tmp;
                }
                return writeMethods;
            }
        }

        public override global::System.Collections.Hashtable TypedSerializers
        {
            get
            {
                if (typedSerializers == null)
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    _tmp.Add(@"Shared.FeedbackClient.XML.FeedbackSettings:http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS::False:", new global::Shared.FeedbackClient.XML.FeedbackSettingsSerializer());
                    if (typedSerializers == null) typedSerializers = _tmp;
                }
                return typedSerializers;
            }
        }

        /// <summary>
        /// Only the exact FeedbackSettings type is supported. Any other type, subclasses included,
        /// returns false here and null from GetSerializer.
        /// </summary>
        public override System.Boolean CanSerialize(System.Type type)
        {
            if (type == typeof(global::Shared.FeedbackClient.XML.FeedbackSettings)) return true;
            return false;
        }

        public override System.Xml.Serialization.XmlSerializer GetSerializer(System.Type type)
        {
            if (type == typeof(global::Shared.FeedbackClient.XML.FeedbackSettings)) return new global::Shared.FeedbackClient.XML.FeedbackSettingsSerializer();
            return null;
        }
    }
}
