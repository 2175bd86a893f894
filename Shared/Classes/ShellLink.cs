using System;
using System.IO;
using System.Text;

namespace Shared.Classes
{
    /// <summary>
    /// Reads the target of a Windows shortcut file (.lnk, Shell Link binary format): the local
    /// base path of its link info.
    /// </summary>
    public static class ShellLink
    {
        private const int HasLinkTargetIdList = 0x1;
        private const int HasLinkInfo = 0x2;

        /// <summary>
        /// Writes a shortcut to the target (a Shell Link with link info holding the target as
        /// local base path), which <see cref="ResolveLink"/> reads back.
        /// </summary>
        public static void SaveLink(string strLinkFile, string strTarget)
        {
            byte[] path = Encoding.Default.GetBytes(strTarget + "\0");
            const int linkInfoHeaderSize = 0x1C;
            const int volumeIdSize = 0x11;
            int localBasePathOffset = linkInfoHeaderSize + volumeIdSize;
            int commonPathSuffixOffset = localBasePathOffset + path.Length;
            int linkInfoSize = commonPathSuffixOffset + 1;

            using (BinaryWriter bw = new BinaryWriter(new FileStream(strLinkFile, FileMode.Create, FileAccess.Write, FileShare.None)))
            {
                // header
                bw.Write(0x4C);
                bw.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                bw.Write(HasLinkInfo);
                bw.Write(new byte[0x4C - 0x18]);
                // link info
                bw.Write(linkInfoSize);
                bw.Write(linkInfoHeaderSize);
                bw.Write(0x1); // VolumeIDAndLocalBasePath
                bw.Write(linkInfoHeaderSize); // VolumeIDOffset
                bw.Write(localBasePathOffset);
                bw.Write(0); // CommonNetworkRelativeLinkOffset
                bw.Write(commonPathSuffixOffset);
                // volume id: size, drive type (fixed), serial, label offset, empty label
                bw.Write(volumeIdSize);
                bw.Write(3);
                bw.Write(0);
                bw.Write(0x10);
                bw.Write((byte)0);
                bw.Write(path);
                bw.Write((byte)0);
                // terminal block
                bw.Write(0);
            }
        }

        /// <summary>The target path of the shortcut, or null if there is no readable shortcut.</summary>
        public static string ResolveLink(string strLinkFile)
        {
            try
            {
                if (!File.Exists(strLinkFile))
                    return null;
                using (BinaryReader br = new BinaryReader(new FileStream(strLinkFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    if (br.ReadInt32() != 0x4C)
                        return null;
                    br.BaseStream.Position = 0x14;
                    int flags = br.ReadInt32();
                    br.BaseStream.Position = 0x4C;
                    if ((flags & HasLinkTargetIdList) != 0)
                    {
                        ushort idListSize = br.ReadUInt16();
                        br.BaseStream.Position += idListSize;
                    }
                    if ((flags & HasLinkInfo) == 0)
                        return null;
                    long linkInfoStart = br.BaseStream.Position;
                    br.ReadInt32(); // LinkInfoSize
                    br.ReadInt32(); // LinkInfoHeaderSize
                    int linkInfoFlags = br.ReadInt32();
                    br.ReadInt32(); // VolumeIDOffset
                    int localBasePathOffset = br.ReadInt32();
                    if ((linkInfoFlags & 0x1) == 0)
                        return null;
                    br.BaseStream.Position = linkInfoStart + localBasePathOffset;
                    StringBuilder sb = new StringBuilder();
                    byte b;
                    while ((b = br.ReadByte()) != 0)
                        sb.Append((char)b);
                    return sb.Length == 0 ? null : sb.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
