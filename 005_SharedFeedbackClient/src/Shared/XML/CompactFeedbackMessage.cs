/*
 * Holds one feedback report as a property bag: product id, version and build, sender name and
 * mail, a tagline, a description and system information. The attributes on the class map it to an
 * XML root element in its own namespace.
 */
using System;
using System.Xml.Serialization;

namespace Shared.XML
{
	/// <summary>
	/// Compact feedback for error messages and change requests.
	/// </summary>
	[Serializable()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vendor.example/COMPACT_FEEDBACK_MESSAGE")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vendor.example/COMPACT_FEEDBACK_MESSAGE", IsNullable=false)]
	public class CompactFeedbackMessage
	{
		/// <summary>
		/// The Type property below holds a short, not this enum, so the class itself never checks a
		/// value against these members.
		/// </summary>
		public enum ReportType
		{
			Error,
			ChangeRequest,
			Misc
		}

		/// <summary>
		/// These backing fields are protected, so derived classes can reach them directly. Each
		/// property below passes values through unchanged, with no validation or null checks.
		/// </summary>
		protected Shared.FeedbackClient.XML.SystemInformation m_SystemInformation;
		protected short m_sBuild;
		protected short m_sType;
		protected string m_strDescription;
		protected string m_strMail;
		protected string m_strName;
		protected string m_strProductId;
		protected string m_strProductVersion;
		protected string m_strTagline;
		protected string m_strVersion;

		/// <summary>
		/// Constructor
		/// </summary>
		public CompactFeedbackMessage()
		{
			// The constructor sets the format version to "1.0" and creates the SystemInformation
			// object. A fresh message therefore has neither of them null until a setter replaces
			// it.
			m_SystemInformation = new Shared.FeedbackClient.XML.SystemInformation();
			m_strVersion = "1.0";
		}

		/// <summary>
		/// 'Version' property
		/// </summary>
		public string Version
		{
			get
			{
				return m_strVersion;
			}
			set
			{
				m_strVersion = value;
			}
		}

		/// <summary>
		/// 'Type' property
		/// </summary>
		public short Type
		{
			get
			{
				return m_sType;
			}
			set
			{
				m_sType = value;
			}
		}

		/// <summary>
		/// 'ProductId' property
		/// </summary>
		public string ProductId
		{
			get
			{
				return m_strProductId;
			}
			set
			{
				m_strProductId = value;
			}
		}

		/// <summary>
		/// 'ProductVersion' property
		/// </summary>
		public string ProductVersion
		{
			get
			{
				return m_strProductVersion;
			}
			set
			{
				m_strProductVersion = value;
			}
		}

		/// <summary>
		/// 'ProductBuild' property
		/// </summary>
		public short ProductBuild
		{
			// The build is stored as a short, so only values up to 32767 fit. Callers converting
			// from an int must stay in that range.
			get
			{
				return m_sBuild;
			}
			set
			{
				m_sBuild = value;
			}
		}

		/// <summary>
		/// 'Name' property
		/// </summary>
		public string SenderName
		{
			// The XML element for this value follows the property name SenderName, not the "Name"
			// used in its summary.
			get
			{
				return m_strName;
			}
			set
			{
				m_strName = value;
			}
		}

		/// <summary>
		/// 'Mail' property
		/// </summary>
		public string SenderMail
		{
			get
			{
				return m_strMail;
			}
			set
			{
				m_strMail = value;
			}
		}

		/// <summary>
		/// 'Tagline' property
		/// </summary>
		public string Tagline
		{
			get
			{
				return m_strTagline;
			}
			set
			{
				m_strTagline = value;
			}
		}

		/// <summary>
		/// 'Description' property
		/// </summary>
		public string Description
		{
			get
			{
				return m_strDescription;
			}
			set
			{
				m_strDescription = value;
			}
		}

		/// <summary>
		/// 'SystemInformation' property
		/// </summary>
		public Shared.FeedbackClient.XML.SystemInformation SystemInformation
		{
			get
			{
				return m_SystemInformation;
			}
			set
			{
				m_SystemInformation = value;
			}
		}
	}
}
