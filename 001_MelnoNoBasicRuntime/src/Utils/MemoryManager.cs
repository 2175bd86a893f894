using System;
using System.Diagnostics;

namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// Tells how much memory the process uses against the limits of the viewer: the 32-bit process
    /// that the runtime was made for has about 2 GB of address space, so the limits are set below it.
    /// </summary>
    public static class MemoryManager
    {
        private const long LowBytes = 1200L * 1024 * 1024;
        private const long CriticalBytes = 1500L * 1024 * 1024;
        private const long PhysicalLowBytes = 256L * 1024 * 1024;

        private static long UsedBytes
        {
            get
            {
                using (Process p = Process.GetCurrentProcess())
                    return Math.Max(p.PrivateMemorySize64, GC.GetTotalMemory(false));
            }
        }

        /// <summary>More memory is used than leaves room for new textures of other blocks.</summary>
        public static bool MemoryLow { get { return UsedBytes > LowBytes; } }

        /// <summary>So much memory is used that loaded data must be freed.</summary>
        public static bool MemoryCritical { get { return UsedBytes > CriticalBytes; } }

        /// <summary>The machine has little free physical memory left.</summary>
        public static bool PhysicalMemoryLow
        {
            get
            {
                try
                {
                    return new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory < (ulong)PhysicalLowBytes;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
