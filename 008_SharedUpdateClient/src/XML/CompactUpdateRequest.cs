/*
 * Data classes for the update service exchange, mapped to XML in the service namespace: the
 * request carries the client's UUID, product id, version and build, and the response carries the
 * latest version, build, release date and download link. Both are anonymous XML types with
 * non-nullable roots, and the serializers in the CompactUpdateReques and CompactUpdateRespons
 * namespaces read and write exactly these properties. The request also implements
 * ICompactUpdateRequest.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;


namespace Shared.UpdateClient.XML
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", IsNullable = false)]
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompactUpdateRequest : ICompactUpdateRequest
    {
        /// <summary>
        /// Every new request starts with a fixed product id. Deserialization replaces it only when
        /// a ProductId element is present.
        /// </summary>
        private String m_strProductId = "CityViewer";

        /// <summary>
        /// Holds a full Int32, while the XML serializers write and read ProductBuild as a 16-bit
        /// value.
        /// </summary>
        private Int32 m_siProductBuild;

        private String m_strProductVersion;

        /// <summary>
        /// Stays null until set; the request serializer then writes no UUID value.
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE", IsNullable = false)]
    [System.Serializable()]
    public class CompactUpdateResponse
    {

        /// <summary>
        /// Null when the response XML has no DownloadLink element, since the reader assigns only
        /// the properties it finds.
        /// </summary>
        private string m_strDownloadLink;

        private int m_siBuild;

        private string m_strVersion;

        /// <summary>
        /// Keeps DateTime.MinValue when the response has no ReleaseDate element.
        /// </summary>
        private System.DateTime m_dtRelease;

        /// <remarks/>
        public string ProductVersion
        {
            get
            {
                return this.m_strVersion;
            }
            set
            {
                this.m_strVersion = value;
            }
        }

        /// <remarks/>
        public int ProductBuild
        {
            get
            {
                return this.m_siBuild;
            }
            set
            {
                this.m_siBuild = value;
            }
        }

        /// <remarks/>
        public System.DateTime ReleaseDate
        {
            get
            {
                return this.m_dtRelease;
            }
            set
            {
                this.m_dtRelease = value;
            }
        }

        /// <remarks/>
        public string DownloadLink
        {
            get
            {
                return this.m_strDownloadLink;
            }
            set
            {
                this.m_strDownloadLink = value;
            }
        }
    }
}
