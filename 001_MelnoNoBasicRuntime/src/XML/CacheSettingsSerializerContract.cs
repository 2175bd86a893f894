/*
 * Reads and writes CacheSettings as XML for the System.Xml.Serialization framework. The writer
 * emits one CacheSettings element in a fixed namespace, with six child elements in a fixed order.
 * The reader accepts those children in any order, each at most once, on top of an instance built
 * with the class's defaults. XmlSerializer1 supplies the reader and writer,
 * CacheSettingsSerializer routes Deserialize to the reader's entry method, and
 * XmlSerializerContract maps the CacheSettings type to those methods and to a serializer instance.
 * Names are matched by reference against strings stored in the reader's name table.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MelnoNo.BasicRuntime.XML
{
    /// <summary>
    /// Used by the System.Xml.Serialization classes for serialization and deserialization.
    /// You should not create a copy or use it on its own!
    /// </summary>
    public class XmlSerializationWriterCacheSettings : XmlSerializationWriter
    {
        /// <summary>
        /// Writes the CacheSettings into XML.
        /// </summary>
        public void Write3_CacheSettings(object o)
        {
            // A null object still produces a document, holding only an empty CacheSettings
            // element.
            WriteStartDocument();
            if (o == null)
            {
                WriteEmptyTag(@"CacheSettings", @"http://www.melnono.de/CACHE_SETTINGS");
                return;
            }
            TopLevelElement();
            Write2_CacheSettings(@"CacheSettings", @"http://www.melnono.de/CACHE_SETTINGS", ((CacheSettings)o), false, false);
        }

        private void Write2_CacheSettings(string n, string ns, CacheSettings o, bool isNullable, bool needType)
        {
            if ((object)o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            // Without a requested xsi:type, only the exact CacheSettings type is accepted; an
            // instance of a subclass throws.
            if (!needType && o.GetType() != typeof(CacheSettings)) throw CreateUnknownTypeException(o);
            WriteStartElement(n, ns, o);
            if (needType)
                WriteXsiType(null, @"http://www.melnono.de/CACHE_SETTINGS");
            // Numbers and booleans go through XmlConvert, so a threshold of 131072000 is written
            // as that digit string and a flag as lowercase true or false.
            WriteElementStringRaw(@"CacheThresholdLow", @"http://www.melnono.de/CACHE_SETTINGS", XmlConvert.ToString((long)((long)o.@CacheThresholdLow)));
            WriteElementStringRaw(@"CacheThresholdHigh", @"http://www.melnono.de/CACHE_SETTINGS", XmlConvert.ToString((long)((long)o.@CacheThresholdHigh)));
            // Path strings are written with XML escaping, unlike the raw numeric and boolean
            // values above.
            WriteElementString(@"CurrentCachePath", @"http://www.melnono.de/CACHE_SETTINGS", ((string)o.@CurrentCachePath));
            WriteElementString(@"DefaultCachePath", @"http://www.melnono.de/CACHE_SETTINGS", ((string)o.@DefaultCachePath));
            WriteElementStringRaw(@"UseDefaultCachePath", @"http://www.melnono.de/CACHE_SETTINGS", XmlConvert.ToString((bool)((bool)o.@UseDefaultCachePath)));
            WriteElementStringRaw(@"ModelClosedCorrectly", @"http://www.melnono.de/CACHE_SETTINGS", XmlConvert.ToString((bool)((bool)o.@ModelClosedCorrectly)));
            WriteEndElement(o);
        }

        #region XmlSerializer Init

        /// <summary/>
        protected override void InitCallbacks()
        {
        }

        #endregion
    }

    /// <summary>
    /// Used by the System.Xml.Serialization classes for serialization and deserialization.
    /// You should not create a copy or use it on its own!
    /// </summary>
    public class XmlSerializationReaderCacheSettings : XmlSerializationReader
    {
        /// <summary>
        /// Reads the CacheSettings from the XML stream.
        /// </summary>
        public object Read3_CacheSettings()
        {
            object o = null;
            // Skips whitespace, comments and the declaration so that the check below sees the root
            // node.
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Both sides are strings from the reader's name table, so reference equality is
                // enough; a root element with any other name or namespace throws.
                if (((object)Reader.LocalName == (object)id1_CacheSettings && (object)Reader.NamespaceURI == (object)id2_Item))
                {
                    o = Read2_CacheSettings(false, true);
                }
                else
                {
                    throw CreateUnknownNodeException();
                }
            }
            else
            {
                // Input without a root element returns null, which CacheSettings.GetInstance
                // treats as a failed load.
                UnknownNode(null, @"http://www.melnono.de/CACHE_SETTINGS:CacheSettings");
            }
            return (object)o;
        }

        private CacheSettings Read2_CacheSettings(bool isNullable, bool checkType)
        {
            // The xsi:type is only read when checkType is set, as it is when called from
            // Read3_CacheSettings.
            System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();

            if (checkType)
            {
                // An xsi:type is accepted only when it is absent or names the id3_Item name in the
                // settings namespace; anything else throws.
                if (xsiType == null || ((object)((System.Xml.XmlQualifiedName)xsiType).Name == (object)id3_Item && (object)((System.Xml.XmlQualifiedName)xsiType).Namespace == (object)id2_Item))
                {
                }
                else
                    throw CreateUnknownTypeException((System.Xml.XmlQualifiedName)xsiType);
            }

            if (isNull) return null;
            CacheSettings o;
            try
            {
                // The non-public binding flags reach the protected CacheSettings constructor, so
                // every element absent from the file keeps its default.
                o = (CacheSettings)System.Activator.CreateInstance(typeof(CacheSettings), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, new object[0], null);
            }
            catch (MissingMethodException)
            {
                throw CreateInaccessibleConstructorException(@"global::MelnoNo.BasicRuntime.XML.CacheSettings");
            }
            catch (System.Security.SecurityException)
            {
                throw CreateCtorHasSecurityException(@"global::MelnoNo.BasicRuntime.XML.CacheSettings");
            }
            // One flag per property, in write order; a second element with the same name fails its
            // check and goes to UnknownNode instead of overwriting the first value.
            bool[] paramsRead = new bool[6];
            while (Reader.MoveToNextAttribute())
            {
                if (!IsXmlnsAttribute(Reader.Name))
                {
                    // Attributes other than namespace declarations are handed to UnknownNode and
                    // never set a property.
                    UnknownNode((object)o);
                }
            }
            Reader.MoveToElement();
            // An empty CacheSettings element yields an instance with all default values.
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                return o;
            }
            // Steps inside the root so that the loop sees its children.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            int whileIterations0 = 0;
            int readerCount0 = ReaderCount;
            // Children may come in any order; the loop stops at the closing tag or at the end of
            // input.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement && Reader.NodeType != System.Xml.XmlNodeType.None)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (!paramsRead[0] && (object)Reader.LocalName == (object)id4_CacheThresholdLow && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        {
                            // XmlConvert.ToInt64 throws on text that is not a valid 64-bit
                            // integer, such as 1.5 or a value above Int64.MaxValue, and the
                            // exception leaves this reader.
                            o.CacheThresholdLow = System.Xml.XmlConvert.ToInt64(Reader.ReadElementString());
                        }
                        paramsRead[0] = true;
                    }
                    else if (!paramsRead[1] && (object)Reader.LocalName == (object)id5_CacheThresholdHigh && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        {
                            o.CacheThresholdHigh = System.Xml.XmlConvert.ToInt64(Reader.ReadElementString());
                        }
                        paramsRead[1] = true;
                    }
                    else if (!paramsRead[2] && (object)Reader.LocalName == (object)id6_CurrentCachePath && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        {
                            o.CurrentCachePath = Reader.ReadElementString();
                        }
                        paramsRead[2] = true;
                    }
                    else if (!paramsRead[3] && (object)Reader.LocalName == (object)id7_DefaultCachePath && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        {
                            o.DefaultCachePath = Reader.ReadElementString();
                        }
                        paramsRead[3] = true;
                    }
                    else if (!paramsRead[4] && (object)Reader.LocalName == (object)id8_UseDefaultCachePath && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        {
                            // XmlConvert.ToBoolean accepts true, false, 1 and 0, ignoring
                            // surrounding whitespace; any other text throws.
                            o.UseDefaultCachePath = System.Xml.XmlConvert.ToBoolean(Reader.ReadElementString());
                        }
                        paramsRead[4] = true;
                    }
                    else if (!paramsRead[5] && (object)Reader.LocalName == (object)id9_ModelClosedCorrectly && (object)Reader.NamespaceURI == (object)id2_Item)
                    {
                        {
                            o.ModelClosedCorrectly = System.Xml.XmlConvert.ToBoolean(Reader.ReadElementString());
                        }
                        paramsRead[5] = true;
                    }
                    else
                    {
                        // Elements with an unexpected name or namespace, or a repeat of one
                        // already read, are handed to UnknownNode together with the list of
                        // expected names.
                        UnknownNode((object)o, @"http://www.melnono.de/CACHE_SETTINGS:CacheThresholdLow, http://www.melnono.de/CACHE_SETTINGS:CacheThresholdHigh, http://www.melnono.de/CACHE_SETTINGS:CurrentCachePath, http://www.melnono.de/CACHE_SETTINGS:DefaultCachePath, http://www.melnono.de/CACHE_SETTINGS:UseDefaultCachePath, http://www.melnono.de/CACHE_SETTINGS:ModelClosedCorrectly");
                    }
                }
                else
                {
                    // Text and other non-element content left after MoveToContent is handled the
                    // same way.
                    UnknownNode((object)o, @"http://www.melnono.de/CACHE_SETTINGS:CacheThresholdLow, http://www.melnono.de/CACHE_SETTINGS:CacheThresholdHigh, http://www.melnono.de/CACHE_SETTINGS:CurrentCachePath, http://www.melnono.de/CACHE_SETTINGS:DefaultCachePath, http://www.melnono.de/CACHE_SETTINGS:UseDefaultCachePath, http://www.melnono.de/CACHE_SETTINGS:ModelClosedCorrectly");
                }
                Reader.MoveToContent();
                // Checks that the reader has moved on since the last pass, so the loop cannot keep
                // spinning on the same node.
                CheckReaderCount(ref whileIterations0, ref readerCount0);
            }
            // Consumes the closing CacheSettings tag.
            ReadEndElement();
            return o;
        }

        #region XmlSerializer Init

        /// <summary/>
        protected override void InitCallbacks()
        {
        }

        string id4_CacheThresholdLow;
        string id1_CacheSettings;
        string id5_CacheThresholdHigh;
        string id9_ModelClosedCorrectly;
        string id2_Item;
        string id8_UseDefaultCachePath;
        string id3_Item;
        string id7_DefaultCachePath;
        string id6_CurrentCachePath;

        /// <summary/>
        protected override void InitIDs()
        {
            // Each Add returns the single instance the name table keeps for that string, which the
            // reference comparisons in the reader rely on.
            id4_CacheThresholdLow = Reader.NameTable.Add(@"CacheThresholdLow");
            id1_CacheSettings = Reader.NameTable.Add(@"CacheSettings");
            id5_CacheThresholdHigh = Reader.NameTable.Add(@"CacheThresholdHigh");
            id9_ModelClosedCorrectly = Reader.NameTable.Add(@"ModelClosedCorrectly");
            id2_Item = Reader.NameTable.Add(@"http://www.melnono.de/CACHE_SETTINGS");
            id8_UseDefaultCachePath = Reader.NameTable.Add(@"UseDefaultCachePath");
            id3_Item = Reader.NameTable.Add(@"");
            id7_DefaultCachePath = Reader.NameTable.Add(@"DefaultCachePath");
            id6_CurrentCachePath = Reader.NameTable.Add(@"CurrentCachePath");
        }

        #endregion
    }


    /// <summary>
    /// Base class, which defines the System.Xml.Serialization methods to be overwritten.
    /// You should not create a copy or use it on its own!
    /// </summary>
    public abstract class XmlSerializer1 : System.Xml.Serialization.XmlSerializer
    {
        /// <summary/>
        protected override System.Xml.Serialization.XmlSerializationReader CreateReader()
        {
            // Each call returns a new reader or writer, so no parsing state is shared between
            // calls.
            return new XmlSerializationReaderCacheSettings();
        }

        /// <summary/>
        protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter()
        {
            return new XmlSerializationWriterCacheSettings();
        }
    }

    /// <summary>
    /// You should not create a copy or use it on its own!
    /// </summary>
    public sealed class CacheSettingsSerializer : XmlSerializer1
    {
        /// <summary/>
        public override Boolean CanDeserialize(System.Xml.XmlReader xmlReader)
        {
            // Only checks that the reader is positioned on a CacheSettings start element in the
            // settings namespace; the children are not examined.
            return xmlReader.IsStartElement(@"CacheSettings", @"http://www.melnono.de/CACHE_SETTINGS");
        }

        /// <summary/>
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer)
        {
            ((XmlSerializationWriterCacheSettings)writer).Write3_CacheSettings(objectToSerialize);
        }

        /// <summary/>
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader)
        {
            // Returns null when the input has no root element, as Read3_CacheSettings shows.
            return ((XmlSerializationReaderCacheSettings)reader).Read3_CacheSettings();

        }
    }

    /// <summary>
    /// You should not create a copy or use it on its own!
    /// </summary>
    public class XmlSerializerContract : System.Xml.Serialization.XmlSerializerImplementation
    {
        /// <summary>
        /// Lazily built maps keyed by the same string, made of the type name, the namespace and a
        /// False flag, that give the read method name, the write method name and a serializer
        /// instance.
        /// </summary>
        private System.Collections.Hashtable readMethods;
        private System.Collections.Hashtable writeMethods;
        private System.Collections.Hashtable typedSerializers;

        /// <summary/>
        public override System.Xml.Serialization.XmlSerializationReader Reader { get { return new XmlSerializationReaderCacheSettings(); } }

        /// <summary/>
        public override System.Xml.Serialization.XmlSerializationWriter Writer { get { return new XmlSerializationWriterCacheSettings(); } }

        /// <summary/>
        public override System.Collections.Hashtable ReadMethods
        {
            get
            {
                // The table is filled in a local variable and stored only afterwards, so the field
                // never holds a partly filled table.
                if (readMethods == null)
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    _tmp[@"MelnoNo.BasicRuntime.XML.CacheSettings:http://www.melnono.de/CACHE_SETTINGS::False:"] = @"Read3_CacheSettings";
                    if (readMethods == null) readMethods = _tmp;
                }
                return readMethods;
            }
        }

        /// <summary/>
        public override System.Collections.Hashtable WriteMethods
        {
            get
            {
                if (writeMethods == null)
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    _tmp[@"MelnoNo.BasicRuntime.XML.CacheSettings:http://www.melnono.de/CACHE_SETTINGS::False:"] = @"Write3_CacheSettings";
                    if (writeMethods == null) writeMethods = _tmp;
                }
                return writeMethods;
            }
        }

        /// <summary/>
        public override System.Collections.Hashtable TypedSerializers
        {
            get
            {
                if (typedSerializers == null)
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    // Add throws on a duplicate key, unlike the indexer used for the other two
                    // maps, but a fresh table holds none.
                    _tmp.Add(@"MelnoNo.BasicRuntime.XML.CacheSettings:http://www.melnono.de/CACHE_SETTINGS::False:", new CacheSettingsSerializer());
                    if (typedSerializers == null) typedSerializers = _tmp;
                }
                return typedSerializers;
            }
        }


        /// <summary/>
        public override Boolean CanSerialize(System.Type type)
        {
            // Only the exact CacheSettings type is served; any other type gives false here and
            // null from GetSerializer.
            if (type == typeof(CacheSettings)) return true;
            return false;
        }

        /// <summary/>
        public override System.Xml.Serialization.XmlSerializer GetSerializer(System.Type type)
        {
            if (type == typeof(CacheSettings)) return new CacheSettingsSerializer();
            return null;
        }
    }
}
