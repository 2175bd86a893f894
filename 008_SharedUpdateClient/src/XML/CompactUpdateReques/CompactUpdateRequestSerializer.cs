/*
 * Converts CompactUpdateRequest to and from XML in the update service namespace. The writer emits
 * a root element with UUID, ProductId, ProductVersion and ProductBuild children. The reader
 * accepts those children in any order, each at most once, and passes anything else to UnknownNode.
 * CompactUpdateRequestSerializer connects both to XmlSerializer through XmlSerializer1's
 * CreateReader and CreateWriter, and XmlSerializerContract exposes the same pair as an
 * XmlSerializerImplementation for the request type. The reader's id fields are filled by InitIDs,
 * so they must be set before any Read method compares names against them.
 */
namespace Shared.UpdateClient.XML.CompactUpdateReques {
    using System.Xml.Serialization;


    /// <remarks/>
    public class XmlSerializationWriterCompactUpdateRequest : System.Xml.Serialization.XmlSerializationWriter
    {

        /// <summary>
        /// Top-level write entry. It starts the document and writes an empty root tag for a null
        /// object. Otherwise it marks the top-level element and writes the request as a
        /// non-nullable element without an xsi:type.
        /// </summary>
        public void Write3_CompactUpdateRequest(object o)
        {
            this.WriteStartDocument();
            if ((o == null))
            {
                this.WriteEmptyTag("CompactUpdateRequest", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
                return;
            }
            this.TopLevelElement();
            this.Write2_CompactUpdateRequest("CompactUpdateRequest", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((CompactUpdateRequest)(o)), false, false);
        }

        /// <summary>
        /// Writes one request element, with n and ns giving its name and namespace. When isNullable
        /// is false a null object writes nothing. When needType is false any subclass is rejected
        /// with an unknown-type exception, so only the exact CompactUpdateRequest type is written.
        /// </summary>
        private void Write2_CompactUpdateRequest(string n, string ns, CompactUpdateRequest o, bool isNullable, bool needType)
        {
            if ((o == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false))
            {
                System.Type t = o.GetType();
                if ((t != typeof(CompactUpdateRequest)))
                {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType)
            {
                this.WriteXsiType(null, "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
            }
            // Children are written in a fixed order (UUID, ProductId, ProductVersion,
            // ProductBuild), but the reader below does not depend on that order.
            this.WriteElementString("UUID", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((string)(o.UUID)));
            this.WriteElementString("ProductId", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((string)(o.ProductId)));
            this.WriteElementString("ProductVersion", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((string)(o.ProductVersion)));
            // ProductBuild is an int that is cast to short before formatting, and the reader
            // parses it back with ToInt16. Only builds from -32768 to 32767 round-trip; for
            // example, 1234 is written as the text 1234.
            this.WriteElementStringRaw("ProductBuild", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", System.Xml.XmlConvert.ToString(((short)(o.ProductBuild))));
            this.WriteEndElement(o);
        }

        protected override void InitCallbacks()
        {
        }
    }

    /// <remarks/>
    public class XmlSerializationReaderCompactUpdateRequest : System.Xml.Serialization.XmlSerializationReader
    {

        /// <summary>
        /// Top-level read entry. It moves to the first content node and reads a request only if
        /// that node is a CompactUpdateRequest element in the service namespace. Any other element
        /// throws. A non-element node goes to UnknownNode and null is returned.
        /// </summary>
        public object Read3_CompactUpdateRequest()
        {
            object o = null;
            this.Reader.MoveToContent();
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element))
            {
                if (((this.Reader.LocalName == id1_CompactUpdateRequest)
                        && (this.Reader.NamespaceURI == id2_Item)))
                {
                    o = this.Read2_CompactUpdateRequest(false, true);
                }
                else
                {
                    throw this.CreateUnknownNodeException();
                }
            }
            else
            {
                this.UnknownNode(null, "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:CompactUpdateRequest");
            }
            return o;
        }

        /// <summary>
        /// Reads one request element. When checkType is true, an xsi:type, if present, must match
        /// the anonymous type in the service namespace, or an exception is thrown. When isNullable
        /// is true, an xsi:nil element yields null. An empty element returns a request that has
        /// only its field initializers, such as the default ProductId.
        /// </summary>
        private CompactUpdateRequest Read2_CompactUpdateRequest(bool isNullable, bool checkType)
        {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable)
            {
                isNull = this.ReadNull();
            }
            if ((checkType && (xsiType != null)))
            {
                if (((xsiType.Name != id3_Item)
                            || (xsiType.Namespace != id2_Item)))
                {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull)
            {
                return null;
            }
            CompactUpdateRequest o17 = new CompactUpdateRequest();
            // One flag per child, in the order UUID, ProductId, ProductVersion, ProductBuild. Once
            // a flag is set, a repeated element with that name falls through to UnknownNode
            // instead of overwriting the value already read.
            bool[] paramsRead = new bool[4];
            // Every attribute except xmlns declarations is reported to UnknownNode; none of them
            // sets a property.
            while (this.Reader.MoveToNextAttribute())
            {
                if (!this.IsXmlnsAttribute(Reader.Name))
                {
                    this.UnknownNode(((object)(o17)));
                }
            }
            // Returns from the attributes to the element itself so that IsEmptyElement and
            // ReadStartElement act on the element.
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement)
            {
                this.Reader.Skip();
                return o17;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // These counters feed CheckReaderCount at the end of each pass, which guards the loop
            // against a pass that leaves the reader where it was.
            int whileIterations24 = 0;
            int readerCount24 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None)))
            {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element))
                {
                    if (((!paramsRead[0]
                                && (this.Reader.LocalName == id4_UUID))
                                && (this.Reader.NamespaceURI == id2_Item)))
                    {
                        o17.UUID = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((!paramsRead[1]
                                && (this.Reader.LocalName == id5_ProductId))
                                && (this.Reader.NamespaceURI == id2_Item)))
                    {
                        o17.ProductId = this.Reader.ReadElementString();
                        paramsRead[1] = true;
                    }
                    else if (((!paramsRead[2]
                                && (this.Reader.LocalName == id6_ProductVersion))
                                && (this.Reader.NamespaceURI == id2_Item)))
                    {
                        o17.ProductVersion = this.Reader.ReadElementString();
                        paramsRead[2] = true;
                    }
                    else if (((!paramsRead[3]
                                && (this.Reader.LocalName == id7_ProductBuild))
                                && (this.Reader.NamespaceURI == id2_Item)))
                    {
                        // ToInt16 throws on text that is not numeric or is outside the 16-bit
                        // range, so for example <ProductBuild>40000</ProductBuild> fails the whole
                        // read.
                        o17.ProductBuild = System.Xml.XmlConvert.ToInt16(this.Reader.ReadElementString());
                        paramsRead[3] = true;
                    }
                    else
                    {
                        // An unexpected or repeated child element is reported with the list of
                        // expected names, so extra elements do not stop the read.
                        this.UnknownNode(((object)(o17)), "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:UUID, http://www.renrodor.de/SOFTWARE_UPDATE_SE" +
                                "RVICE:ProductId, http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:ProductVersion, htt" +
                                "p://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:ProductBuild");
                    }
                }
                else
                {
                    // Non-element nodes between the children, such as stray text, are handed to
                    // UnknownNode in the same way.
                    this.UnknownNode(((object)(o17)), "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:UUID, http://www.renrodor.de/SOFTWARE_UPDATE_SE" +
                            "RVICE:ProductId, http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:ProductVersion, htt" +
                            "p://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:ProductBuild");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations24, ref readerCount24);
            }
            // Consumes the request's closing tag so the reader is positioned after the element.
            this.ReadEndElement();
            return o17;
        }

        protected override void InitCallbacks()
        {
        }

        /// <summary>
        /// Adds each name that the Read methods compare against to the reader's name table and
        /// keeps the returned strings. Until this runs the id fields are null and no name
        /// comparison can match.
        /// </summary>
        protected override void InitIDs()
        {
            id6_ProductVersion = this.Reader.NameTable.Add("ProductVersion");
            id7_ProductBuild = this.Reader.NameTable.Add("ProductBuild");
            id4_UUID = this.Reader.NameTable.Add("UUID");
            id3_Item = this.Reader.NameTable.Add("");
            id5_ProductId = this.Reader.NameTable.Add("ProductId");
            id1_CompactUpdateRequest = this.Reader.NameTable.Add("CompactUpdateRequest");
            id2_Item = this.Reader.NameTable.Add("http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
        }

        string id6_ProductVersion;

        string id7_ProductBuild;

        string id4_UUID;

        string id3_Item;

        string id5_ProductId;

        string id1_CompactUpdateRequest;

        string id2_Item;
    }

    /// <remarks/>
    public abstract class XmlSerializer1 : System.Xml.Serialization.XmlSerializer
    {

        /// <summary>
        /// Supplies the request reader and writer to XmlSerializer's Serialize and Deserialize
        /// pipeline, creating a new instance on each call.
        /// </summary>
        protected override System.Xml.Serialization.XmlSerializationReader CreateReader()
        {
            return new XmlSerializationReaderCompactUpdateRequest();
        }

        protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter()
        {
            return new XmlSerializationWriterCompactUpdateRequest();
        }
    }

    /// <remarks/>
    public sealed class CompactUpdateRequestSerializer : XmlSerializer1
    {

        /// <summary>
        /// True only when the XmlReader is at, or moves on to, a CompactUpdateRequest start element
        /// in the service namespace.
        /// </summary>
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader)
        {
            return xmlReader.IsStartElement("CompactUpdateRequest", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
        }

        /// <summary>
        /// The cast relies on CreateWriter above returning
        /// XmlSerializationWriterCompactUpdateRequest; a writer of another type would raise
        /// InvalidCastException.
        /// </summary>
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer)
        {
            ((XmlSerializationWriterCompactUpdateRequest)(writer)).Write3_CompactUpdateRequest(objectToSerialize);
        }

        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader)
        {
            // The cast relies on CreateReader above; the result is null when the top node is not
            // an element.
            return ((XmlSerializationReaderCompactUpdateRequest)(reader)).Read3_CompactUpdateRequest();
        }
    }

    /// <remarks/>
    public class XmlSerializerContract : System.Xml.Serialization.XmlSerializerImplementation
    {
        /// <summary>
        /// The three tables are built on the first read of their property and then reused. The
        /// second null check inside each getter keeps a table that was stored in the meantime
        /// rather than replacing it.
        /// </summary>
        private System.Collections.Hashtable readMethods = null;

        private System.Collections.Hashtable writeMethods = null;

        private System.Collections.Hashtable typedSerializers = null;

        /// <remarks/>
        public override System.Xml.Serialization.XmlSerializationReader Reader
        {
            get
            {
                // Each access returns a new reader, so no two reads share reader state.
                return new XmlSerializationReaderCompactUpdateRequest();
            }
        }

        /// <remarks/>
        public override System.Xml.Serialization.XmlSerializationWriter Writer
        {
            get
            {
                return new XmlSerializationWriterCompactUpdateRequest();
            }
        }

        /// <remarks/>
        public override System.Collections.Hashtable ReadMethods
        {
            get
            {
                if ((readMethods == null))
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    // Maps the request type's key to the name of the top-level read method defined
                    // above.
                    _tmp["Shared.UpdateClient.XML.CompactUpdateRequest:http://www.renrodor.de/SOFTWARE_UPDATE_SE" +
                        "RVICE::False:"] = "Read3_CompactUpdateRequest";
                    if ((readMethods == null))
                    {
                        readMethods = _tmp;
                    }
                }
                return readMethods;
            }
        }

        /// <remarks/>
        public override System.Collections.Hashtable WriteMethods
        {
            get
            {
                if ((writeMethods == null))
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    // Maps the same key to the name of the top-level write method.
                    _tmp["Shared.UpdateClient.XML.CompactUpdateRequest:http://www.renrodor.de/SOFTWARE_UPDATE_SE" +
                        "RVICE::False:"] = "Write3_CompactUpdateRequest";
                    if ((writeMethods == null))
                    {
                        writeMethods = _tmp;
                    }
                }
                return writeMethods;
            }
        }

        /// <remarks/>
        public override System.Collections.Hashtable TypedSerializers
        {
            get
            {
                if ((typedSerializers == null))
                {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    // Add would throw on a duplicate key, but it runs only on a freshly created
                    // table, which has no entries yet.
                    _tmp.Add("Shared.UpdateClient.XML.CompactUpdateRequest:http://www.renrodor.de/SOFTWARE_UPDATE_SE" +
                            "RVICE::False:", new Shared.UpdateClient.XML.CompactUpdateReques.CompactUpdateRequestSerializer());
                    if ((typedSerializers == null))
                    {
                        typedSerializers = _tmp;
                    }
                }
                return typedSerializers;
            }
        }

        /// <remarks/>
        public override System.Boolean CanSerialize(System.Type type)
        {
            // Only the exact CompactUpdateRequest type is accepted; subclasses and every other
            // type return false.
            if ((type == typeof(CompactUpdateRequest)))
            {
                return true;
            }
            return false;
        }

        /// <remarks/>
        public override System.Xml.Serialization.XmlSerializer GetSerializer(System.Type type)
        {
            // Returns null for any type CanSerialize rejects, so callers must check the result.
            if ((type == typeof(CompactUpdateRequest)))
            {
                return new Shared.UpdateClient.XML.CompactUpdateReques.CompactUpdateRequestSerializer();
            }
            return null;
        }
    }
}
