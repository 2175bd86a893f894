using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Assembly
{
    /// <summary>
    /// An identifier of this machine and user, built from values that stay the same across runs;
    /// network addresses, graphics and disks are left out, as the name says.
    /// </summary>
    public static class Fingerprint
    {
        public static string ValueWithoutMacVideoDisk()
        {
            string strSource = Environment.MachineName + "|" + Environment.UserName + "|" + Environment.ProcessorCount + "|"
                               + Environment.OSVersion.Platform + "|" + Environment.Is64BitOperatingSystem;
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(strSource)));
            }
        }
    }
}
