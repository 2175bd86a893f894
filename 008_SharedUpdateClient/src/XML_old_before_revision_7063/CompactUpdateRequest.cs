/*
 * Defines the same request and response shapes as the XML folder, in their own namespace and bound
 * to a different XML namespace URI. A document from one namespace therefore does not match these
 * classes' roots. The request implements XML.ICompactUpdateRequest, so code working through that
 * interface can take either request class. Property names, types and defaults mirror the other
 * definitions: a fixed default product id, an int build, and plain get/set properties with no
 * validation.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;


namespace Shared.UpdateClient.XML_old_before_revision_7063 {

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.melnono.de/SOFTWARE_UPDATE_SERVICE")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.melnono.de/SOFTWARE_UPDATE_SERVICE", IsNullable=false)]
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompactUpdateRequest : XML.ICompactUpdateRequest
    {
        /// <summary>
        /// Every new request starts with the same fixed product id until ProductId is set.
        /// </summary>
        private String m_strProductId = "CityViewer";

        /// <summary>
        /// An Int32 field behind the int ProductBuild property; it defaults to 0.
        /// </summary>
        private Int32 m_siProductBuild;

        private String m_strProductVersion;

        /// <summary>
        /// Null until assigned.
        /// </summary>
        private String m_strUUID;

        public String UUID
        {
            get { return m_strUUID; }
            set { m_strUUID = value; }
        }

        public String ProductId
        {
            get { return m_strProductId; }
            set { m_strProductId = value; }
        }

        /// <remarks/>
        public string ProductVersion
        {
            get { return this.m_strProductVersion; }
            set { this.m_strProductVersion = value; }
        }
        
        /// <remarks/>
        public int ProductBuild
        {
            get { return this.m_siProductBuild; }
            set { this.m_siProductBuild = value; }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.melnono.de/SOFTWARE_UPDATE_SERVICE")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.melnono.de/SOFTWARE_UPDATE_SERVICE", IsNullable=false)]
    [System.Serializable()]
    public class CompactUpdateResponse {

        /// <summary>
        /// Null until DownloadLink is assigned.
        /// </summary>
        private string m_strDownloadLink;
        
        private int m_siBuild;
        
        private string m_strVersion;
        
        /// <summary>
        /// Defaults to DateTime.MinValue until ReleaseDate is assigned.
        /// </summary>
        private System.DateTime m_dtRelease;

        /// <remarks/>
        public string ProductVersion {
            get {
                return this.m_strVersion;
            }
            set {
                this.m_strVersion = value;
            }
        }
        
        /// <remarks/>
        public int ProductBuild {
            get {
                return this.m_siBuild;
            }
            set {
                this.m_siBuild = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ReleaseDate {
            get {
                return this.m_dtRelease;
            }
            set {
                this.m_dtRelease = value;
            }
        }
        
        /// <remarks/>
        public string DownloadLink {
            get {
                return this.m_strDownloadLink;
            }
            set {
                this.m_strDownloadLink = value;
            }
        }
    }
}
