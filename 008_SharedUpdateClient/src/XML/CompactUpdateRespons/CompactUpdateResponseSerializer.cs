/*
 * Converts CompactUpdateResponse to and from XML in the update service namespace. The writer emits
 * ProductVersion, ProductBuild, ReleaseDate and DownloadLink under a CompactUpdateResponse root.
 * The reader takes the same children in any order, each at most once, and hands unknown content to
 * UnknownNode. CompactUpdateResponseSerializer and XmlSerializerContract both obtain a reader and
 * writer from this file, and InitIDs fills the reader's name fields before any comparison.
 */
namespace Shared.UpdateClient.XML.CompactUpdateRespons {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    public class XmlSerializationWriterCompactUpdateResponse : System.Xml.Serialization.XmlSerializationWriter {
        
        /// <summary>
        /// Top-level write entry. It starts the document, writes an empty root tag for a null
        /// response, and otherwise writes the response as a non-nullable element without an
        /// xsi:type.
        /// </summary>
        public void Write3_CompactUpdateResponse(object o) {
            this.WriteStartDocument();
            if ((o == null)) {
                this.WriteEmptyTag("CompactUpdateResponse", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
                return;
            }
            this.TopLevelElement();
            this.Write2_CompactUpdateResponse("CompactUpdateResponse", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((CompactUpdateResponse)(o)), false, false);
        }
        
        /// <summary>
        /// Writes one response element. A null object writes nothing unless isNullable is true, and
        /// when needType is false a subclass of CompactUpdateResponse throws instead of being
        /// written.
        /// </summary>
        private void Write2_CompactUpdateResponse(string n, string ns, CompactUpdateResponse o, bool isNullable, bool needType) {
            if ((o == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(n, ns);
                }
                return;
            }
            if ((needType == false)) {
                System.Type t = o.GetType();
                if ((t != typeof(CompactUpdateResponse))) {
                    throw this.CreateUnknownTypeException(o);
                }
            }
            this.WriteStartElement(n, ns, o, false, null);
            if (needType) {
                this.WriteXsiType(null, "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
            }
            this.WriteElementString("ProductVersion", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((string)(o.ProductVersion)));
            // The build is cast to short and read back with ToInt16, so only values between -32768
            // and 32767 survive a round trip.
            this.WriteElementStringRaw("ProductBuild", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", System.Xml.XmlConvert.ToString(((short)(o.ProductBuild))));
            // FromDateTime produces the XML schema dateTime text that ToDateTime in the reader
            // parses back into ReleaseDate.
            this.WriteElementStringRaw("ReleaseDate", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", FromDateTime(o.ReleaseDate));
            this.WriteElementString("DownloadLink", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", ((string)(o.DownloadLink)));
            this.WriteEndElement(o);
        }
        
        protected override void InitCallbacks() {
        }
    }
    
    /// <remarks/>
    public class XmlSerializationReaderCompactUpdateResponse : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Top-level read entry. It reads a response only from a CompactUpdateResponse element in
        /// the service namespace. Any other element throws, and a non-element top node goes to
        /// UnknownNode, leaving the result null.
        /// </summary>
        public object Read3_CompactUpdateResponse() {
            object o = null;
            this.Reader.MoveToContent();
            if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                if (((this.Reader.LocalName == id1_CompactUpdateResponse) 
                            && (this.Reader.NamespaceURI == id2_Item))) {
                    o = this.Read2_CompactUpdateResponse(false, true);
                }
                else {
                    throw this.CreateUnknownNodeException();
                }
            }
            else {
                this.UnknownNode(null, "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:CompactUpdateResponse");
            }
            return o;
        }
        
        /// <summary>
        /// Reads one response element. A present xsi:type must match the anonymous type in the
        /// service namespace when checkType is true. An xsi:nil element returns null only when
        /// isNullable is true. An empty element yields a response with default values: null
        /// strings, build 0 and ReleaseDate DateTime.MinValue.
        /// </summary>
        private CompactUpdateResponse Read2_CompactUpdateResponse(bool isNullable, bool checkType) {
            System.Xml.XmlQualifiedName xsiType = checkType ? this.GetXsiType() : null;
            bool isNull = false;
            if (isNullable) {
                isNull = this.ReadNull();
            }
            if ((checkType && (xsiType != null))) {
                if (((xsiType.Name != id3_Item) 
                            || (xsiType.Namespace != id2_Item))) {
                    throw this.CreateUnknownTypeException(xsiType);
                }
            }
            if (isNull) {
                return null;
            }
            CompactUpdateResponse o17 = new CompactUpdateResponse();
            // Flags for ProductVersion, ProductBuild, ReleaseDate and DownloadLink. A second
            // element with an already read name is treated as unknown rather than overwriting the
            // value.
            bool[] paramsRead = new bool[4];
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(Reader.Name)) {
                    this.UnknownNode(((object)(o17)));
                }
            }
            this.Reader.MoveToElement();
            // An empty element has no children to read, so it is skipped and the defaults are
            // returned.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o17;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // Counters for CheckReaderCount, which stops the loop from repeating when a pass does
            // not advance the reader.
            int whileIterations24 = 0;
            int readerCount24 = this.ReaderCount;
            while (((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement) 
                        && (this.Reader.NodeType != System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((!paramsRead[0] 
                                && (this.Reader.LocalName == id4_ProductVersion)) 
                                && (this.Reader.NamespaceURI == id2_Item))) {
                        o17.ProductVersion = this.Reader.ReadElementString();
                        paramsRead[0] = true;
                    }
                    else if (((!paramsRead[1] 
                                && (this.Reader.LocalName == id5_ProductBuild)) 
                                && (this.Reader.NamespaceURI == id2_Item))) {
                        // Text that is not a 16-bit integer, such as 70000, makes ToInt16 throw
                        // and aborts the read.
                        o17.ProductBuild = System.Xml.XmlConvert.ToInt16(this.Reader.ReadElementString());
                        paramsRead[1] = true;
                    }
                    else if (((!paramsRead[2] 
                                && (this.Reader.LocalName == id6_ReleaseDate)) 
                                && (this.Reader.NamespaceURI == id2_Item))) {
                        // ToDateTime throws on text that is not an XML schema dateTime, which also
                        // aborts the read.
                        o17.ReleaseDate = ToDateTime(this.Reader.ReadElementString());
                        paramsRead[2] = true;
                    }
                    else if (((!paramsRead[3] 
                                && (this.Reader.LocalName == id7_DownloadLink)) 
                                && (this.Reader.NamespaceURI == id2_Item))) {
                        o17.DownloadLink = this.Reader.ReadElementString();
                        paramsRead[3] = true;
                    }
                    else {
                        // Unexpected or repeated child elements are reported with the four
                        // expected names and skipped.
                        this.UnknownNode(((object)(o17)), "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:ProductVersion, http://www.renrodor.de" +
                                "/SOFTWARE_UPDATE_SERVICE:ProductBuild, http://www.renrodor.de/SOFTWARE_UPDATE_SER" +
                                "VICE:ReleaseDate, http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:DownloadLink");
                    }
                }
                else {
                    // Non-element nodes between the children are passed to UnknownNode as well.
                    this.UnknownNode(((object)(o17)), "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:ProductVersion, http://www.renrodor.de" +
                            "/SOFTWARE_UPDATE_SERVICE:ProductBuild, http://www.renrodor.de/SOFTWARE_UPDATE_SER" +
                            "VICE:ReleaseDate, http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE:DownloadLink");
                }
                this.Reader.MoveToContent();
                this.CheckReaderCount(ref whileIterations24, ref readerCount24);
            }
            // Consumes the closing tag so the reader ends after the response element.
            this.ReadEndElement();
            return o17;
        }
        
        protected override void InitCallbacks() {
        }
        
        /// <summary>
        /// Adds the compared names to the reader's name table and keeps the returned strings. The
        /// id fields are null until this runs, so no element can match before it.
        /// </summary>
        protected override void InitIDs() {
            id4_ProductVersion = this.Reader.NameTable.Add("ProductVersion");
            id6_ReleaseDate = this.Reader.NameTable.Add("ReleaseDate");
            id1_CompactUpdateResponse = this.Reader.NameTable.Add("CompactUpdateResponse");
            id5_ProductBuild = this.Reader.NameTable.Add("ProductBuild");
            id3_Item = this.Reader.NameTable.Add("");
            id7_DownloadLink = this.Reader.NameTable.Add("DownloadLink");
            id2_Item = this.Reader.NameTable.Add("http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
        }
        
        string id4_ProductVersion;
        
        string id6_ReleaseDate;
        
        string id1_CompactUpdateResponse;
        
        string id5_ProductBuild;
        
        string id3_Item;
        
        string id7_DownloadLink;
        
        string id2_Item;
    }
    
    /// <remarks/>
    public abstract class XmlSerializer1 : System.Xml.Serialization.XmlSerializer {
        
        /// <summary>
        /// Each serialize or deserialize call gets its own new reader or writer for the response
        /// type.
        /// </summary>
        protected override System.Xml.Serialization.XmlSerializationReader CreateReader() {
            return new XmlSerializationReaderCompactUpdateResponse();
        }
        
        protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter() {
            return new XmlSerializationWriterCompactUpdateResponse();
        }
    }
    
    /// <remarks/>
    public sealed class CompactUpdateResponseSerializer : XmlSerializer1 {
        
        /// <summary>
        /// True only when the reader is at, or moves on to, a CompactUpdateResponse start element
        /// in the service namespace.
        /// </summary>
        public override System.Boolean CanDeserialize(System.Xml.XmlReader xmlReader) {
            return xmlReader.IsStartElement("CompactUpdateResponse", "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE");
        }
        
        /// <summary>
        /// The cast depends on CreateWriter returning XmlSerializationWriterCompactUpdateResponse;
        /// any other writer would raise InvalidCastException.
        /// </summary>
        protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((XmlSerializationWriterCompactUpdateResponse)(writer)).Write3_CompactUpdateResponse(objectToSerialize);
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((XmlSerializationReaderCompactUpdateResponse)(reader)).Read3_CompactUpdateResponse();
        }
    }

    /// <remarks/>
    public class XmlSerializerContract : System.Xml.Serialization.XmlSerializerImplementation {
        /// <summary>
        /// These tables are created lazily on first read of their property. The inner null check
        /// keeps a table that was already stored instead of replacing it.
        /// </summary>
        private System.Collections.Hashtable readMethods = null;

        private System.Collections.Hashtable writeMethods = null;

        private System.Collections.Hashtable typedSerializers = null;

        /// <remarks/>
        public override System.Xml.Serialization.XmlSerializationReader Reader {
            get {
                // A new reader per access keeps separate reads from sharing state.
                return new XmlSerializationReaderCompactUpdateResponse();
            }
        }

        /// <remarks/>
        public override System.Xml.Serialization.XmlSerializationWriter Writer {
            get {
                return new XmlSerializationWriterCompactUpdateResponse();
            }
        }

        /// <remarks/>
        public override System.Collections.Hashtable ReadMethods {
            get {
                if ((readMethods == null)) {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    // Links the response type's key to the top-level read method above.
                    _tmp["Shared.UpdateClient.XML.CompactUpdateResponse:http://www.renrodor.de/SOFTWARE" +
                        "_UPDATE_SERVICE::False:"] = "Read3_CompactUpdateResponse";
                    if ((readMethods == null)) {
                        readMethods = _tmp;
                    }
                }
                return readMethods;
            }
        }

        /// <remarks/>
        public override System.Collections.Hashtable WriteMethods {
            get {
                if ((writeMethods == null)) {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    _tmp["Shared.UpdateClient.XML.CompactUpdateResponse:http://www.renrodor.de/SOFTWARE" +
                        "_UPDATE_SERVICE::False:"] = "Write3_CompactUpdateResponse";
                    if ((writeMethods == null)) {
                        writeMethods = _tmp;
                    }
                }
                return writeMethods;
            }
        }

        /// <remarks/>
        public override System.Collections.Hashtable TypedSerializers {
            get {
                if ((typedSerializers == null)) {
                    System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                    // Add would throw on a duplicate key, but the table here is always newly
                    // created and empty.
                    _tmp.Add("Shared.UpdateClient.XML.CompactUpdateResponse:http://www.renrodor.de/SOFTWARE" +
                            "_UPDATE_SERVICE::False:", new Shared.UpdateClient.XML.CompactUpdateRespons.CompactUpdateResponseSerializer());
                    if ((typedSerializers == null)) {
                        typedSerializers = _tmp;
                    }
                }
                return typedSerializers;
            }
        }

        /// <remarks/>
        public override System.Boolean CanSerialize(System.Type type) {
            // Only the exact CompactUpdateResponse type returns true.
            if ((type == typeof(CompactUpdateResponse))) {
                return true;
            }
            return false;
        }

        /// <remarks/>
        public override System.Xml.Serialization.XmlSerializer GetSerializer(System.Type type) {
            // Any other type gets null, so callers must check the result.
            if ((type == typeof(CompactUpdateResponse))) {
                return new Shared.UpdateClient.XML.CompactUpdateRespons.CompactUpdateResponseSerializer();
            }
            return null;
        }
    }
}
