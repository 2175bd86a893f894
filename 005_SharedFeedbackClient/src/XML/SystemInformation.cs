/*
 * Defines XML-serializable classes that hold a snapshot of the machine: operating system, memory,
 * processor, graphics and .NET runtime version. Query builds one snapshot by running three WMI
 * queries, on Win32_OperatingSystem, Win32_Processor and Win32_VideoController, adding the runtime
 * version and Environment.ProcessorCount. For the operating system and processor rows, each row
 * overwrites the previous values, so the last row wins. For video controllers, only the first row
 * is read. Each searcher is disposed after its results are read. Every other member is a plain
 * get/set property over a protected field, which XmlSerializer reads and writes.
 */
using System;
using System.Xml.Serialization;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Shared.FeedbackClient.XML
{
	/// <summary>
	/// Groups the five parts of the snapshot; the constructor creates each part, so no property is
	/// null unless a caller sets it to null.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType=true, Namespace="http://www.feedback.example/COMPACT_FEEDBACK_MESSAGE")]
	public class SystemInformation
	{
		protected DotNETRuntime m_DotNETRuntime;
		protected Graphics m_Graphics;
		protected Memory m_Memory;
		protected OperatingSystem m_OperatingSystem;
		protected Processor m_Processor;

		public SystemInformation()
		{
			m_DotNETRuntime = new DotNETRuntime();
			m_Graphics = new Graphics();
			m_Memory = new Memory();
			m_OperatingSystem = new OperatingSystem();
			m_Processor = new Processor();
		}

		public OperatingSystem OperatingSystem
		{
			get { return m_OperatingSystem; }
			set { m_OperatingSystem = value; }
		}

		public Processor Processor
		{
			get { return m_Processor; }
			set { m_Processor = value; }
		}

		public Graphics Graphics
		{
			get { return m_Graphics; }
			set { m_Graphics = value; }
		}

		public Memory Memory
		{
			get { return m_Memory; }
			set { m_Memory = value; }
		}

		public DotNETRuntime DotNETRuntime
		{
			get { return m_DotNETRuntime; }
			set { m_DotNETRuntime = value; }
		}

		/// <summary>
		/// Each WMI section writes only into its own part of ret, so the sections can be reordered
		/// freely. A property that is null, or missing from every row, keeps its default of null or
		/// zero.
		/// </summary>
		public static SystemInformation Query()
		{
			SystemInformation ret = new SystemInformation();

			/*
			 *  OPERATING SYSTEM
			 */
		
			ret.m_DotNETRuntime = new DotNETRuntime();
			ret.m_Graphics = new Graphics();
			ret.m_Memory = new Memory();
			ret.m_OperatingSystem = new OperatingSystem();
			ret.m_Processor = new Processor();

			// Operating-system name, version and service pack share a row with the four memory
			// figures, so one query fills both OperatingSystem and Memory.
			ManagementObjectSearcher oSearchOperatingSystem = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

			foreach (ManagementObject os in oSearchOperatingSystem.Get())
			{
				ret.OperatingSystem.Name = os["Name"].ToString();
				ret.OperatingSystem.Version = os["Version"].ToString();
				ret.OperatingSystem.ServicePack = os["ServicePackMajorVersion"].ToString();
				ret.Memory.TotalVisible = Convert.ToUInt32(os["TotalVisibleMemorySize"]);	// 32 Bit Value, but field is UInt64
				ret.Memory.FreePhysical = Convert.ToUInt32(os["FreePhysicalMemory"]);		// 32 Bit Value, but field is UInt64
				ret.Memory.TotalVirtual = Convert.ToUInt32(os["TotalVirtualMemorySize"]);	// 32 Bit Value, but field is UInt64
				ret.Memory.FreeVirtual = Convert.ToUInt32(os["FreeVirtualMemory"]);			// 32 Bit Value, but field is UInt64
			}

			oSearchOperatingSystem.Dispose();

			/*
			 *  DOTNET RUNTIME
			 */

			ret.DotNETRuntime.Version = RuntimeEnvironment.GetSystemVersion();

			/*
			 *  PROCESSOR
			 */

			ManagementObjectSearcher oSearchProcessor = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");

			// With several processor rows, Name and Speed come from the last row enumerated.
			foreach (ManagementObject oCPU in oSearchProcessor.Get())
			{
				ret.Processor.Name = oCPU["Name"].ToString();
				ret.Processor.Speed = Convert.ToInt16(oCPU["MaxClockSpeed"]);				// 16 Bit Value, but field is UInt32
			}

			oSearchProcessor.Dispose();

			// The count comes from the runtime rather than WMI and is set after the loop, so it is
			// filled even when the query returns no rows.
			ret.Processor.Count =Convert.ToInt16(System.Environment.ProcessorCount);		// 16 Bit Value, but field is UInt32

			/*
			 *  GRAPHICS
			 */

			ManagementObjectSearcher oSearchDisplay = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");

			// Only the first video controller is read, because the loop ends with break; a machine
			// with no controller leaves Graphics at its defaults.
			foreach (ManagementObject oCard in oSearchDisplay.Get())
			{
				ret.Graphics.Name = oCard["Caption"].ToString();

				// These adapter properties are checked for null before conversion; for any that is
				// null, the field keeps zero. Caption is read without such a check.
				if (oCard["AdapterRAM"] != null)
					ret.Graphics.Memory = Convert.ToUInt32(oCard["AdapterRAM"]);			// 32 Bit Value, but field is UInt64

				if (oCard["CurrentVerticalResolution"] != null)
					ret.Graphics.VerticalResolution = Convert.ToInt16(oCard["CurrentVerticalResolution"]);	// 16 Bit Value, but field is UInt32

				if (oCard["CurrentHorizontalResolution"] != null)
					ret.Graphics.HorizontalResolution = Convert.ToInt16(oCard["CurrentHorizontalResolution"].ToString());	// 16 Bit Value, but field is UInt32

				if (oCard["CurrentNumberOfColors"] != null)
					ret.Graphics.Colors = Convert.ToInt64(oCard["CurrentNumberOfColors"].ToString());
				break;
			}

			oSearchDisplay.Dispose();
			return ret;
		}
	}

	/// <summary>
	/// Within this namespace, the name OperatingSystem resolves to this class rather than to
	/// System.OperatingSystem, so any code here that needs the framework type must qualify it.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType=true)]
	public class OperatingSystem
	{
		protected string m_strName;
		protected string m_strServicePack;
		protected string m_strVersion;

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public string Version
		{
			get { return m_strVersion; }
			set { m_strVersion = value; }
		}

		public string ServicePack
		{
			get { return m_strServicePack; }
			set { m_strServicePack = value; }
		}
	}

	[Serializable]
	[XmlType(AnonymousType=true)]
	public class Processor
	{
		protected short m_sCount;
		protected short m_sSpeed;
		protected string m_strName;

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public short Speed
		{
			get { return m_sSpeed; }
			set { m_sSpeed = value; }
		}

		public short Count
		{
			get { return m_sCount; }
			set { m_sCount = value; }
		}
	}

	/// <summary>
	/// Colors is a long, unlike the short and uint fields beside it, so it can hold the full colour
	/// count that Query parses with ToInt64.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType=true)]
	public class Graphics
	{
		protected long m_lColors;
		protected uint m_nMemory;
		protected short m_sHorizontalRes;
		protected short m_sVerticalRes;
		protected string m_strName;

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public short VerticalResolution
		{
			get { return m_sVerticalRes; }
			set { m_sVerticalRes = value; }
		}

		public short HorizontalResolution
		{
			get { return m_sHorizontalRes; }
			set { m_sHorizontalRes = value; }
		}

		public long Colors
		{
			get { return m_lColors; }
			set { m_lColors = value; }
		}

		public uint Memory
		{
			get { return m_nMemory; }
			set { m_nMemory = value; }
		}
	}

	/// <summary>
	/// All four figures are stored exactly as converted from the WMI operating-system row, with no
	/// change of unit.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType=true)]
	public class Memory
	{
		protected uint m_nFreePhyiscal;
		protected uint m_nFreeVirtual;
		protected uint m_nTotalVirtual;
		protected uint m_nTotalVisible;

		public uint TotalVisible
		{
			get { return m_nTotalVisible; }
			set { m_nTotalVisible = value; }
		}

		public uint FreePhysical
		{
			get { return m_nFreePhyiscal; }
			set { m_nFreePhyiscal = value; }
		}

		public uint TotalVirtual
		{
			get { return m_nTotalVirtual; }
			set { m_nTotalVirtual = value; }
		}

		public uint FreeVirtual
		{
			get { return m_nFreeVirtual; }
			set { m_nFreeVirtual = value; }
		}
	}

	/// <summary>
	/// Holds only the string returned by RuntimeEnvironment.GetSystemVersion. It carries the same
	/// XML namespace as SystemInformation, whereas the other part types declare none.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType=true, Namespace="http://www.feedback.example/COMPACT_FEEDBACK_MESSAGE")]
	public class DotNETRuntime
	{
		protected string m_strVersion;

		public string Version
		{
			get { return m_strVersion; }
			set { m_strVersion = value; }
		}
	}
}
