using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Shared.Assembly
{
    /// <summary>
    /// Folders of the product (settings and temp files, one folder per product) and the assembly
    /// attributes that the programs show. TemplateMessageBox calls GetAssemblyVersion,
    /// GetAssemblyProduct and GetAssemblyRevision by reflection.
    /// </summary>
    public static class Paths
    {
        private static System.Reflection.Assembly ProductAssembly
        {
            get { return System.Reflection.Assembly.GetEntryAssembly() ?? typeof(Paths).Assembly; }
        }

        private static string ProductFolder
        {
            get
            {
                var asm = ProductAssembly;
                return Path.Combine(GetAssemblyCompany(asm), GetAssemblyProduct(asm));
            }
        }

        /// <summary>The user's settings folder of the product, ending with a separator; created on first use.</summary>
        public static string UserSettingsPath
        {
            get { return Folder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)); }
        }

        /// <summary>The settings folder shared by all users, ending with a separator.</summary>
        public static string GlobalSettingsPath
        {
            get { return Folder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)); }
        }

        /// <summary>The product's temp folder, ending with a separator (not created here).</summary>
        public static string ProductTempPath
        {
            get { return Path.Combine(Path.GetTempPath(), GetAssemblyProduct(ProductAssembly)) + Path.DirectorySeparatorChar; }
        }

        private static string Folder(string strRoot)
        {
            string strPath = Path.Combine(strRoot, ProductFolder) + Path.DirectorySeparatorChar;
            try
            {
                Directory.CreateDirectory(strPath);
            }
            catch (Exception)
            {
            }
            return strPath;
        }

        /// <summary>Version as major.minor.build, or all four parts when bWithRevision is set.</summary>
        public static string GetAssemblyVersion(System.Reflection.Assembly assembly, bool bWithRevision)
        {
            Version version = assembly.GetName().Version;
            return version.ToString(bWithRevision ? 4 : 3);
        }

        public static int GetAssemblyRevision(System.Reflection.Assembly assembly)
        {
            return assembly.GetName().Version.Revision;
        }

        /// <summary>The product attribute, or the assembly's name when it has none.</summary>
        public static string GetAssemblyProduct(System.Reflection.Assembly assembly)
        {
            var attr = Attribute<System.Reflection.AssemblyProductAttribute>(assembly);
            return attr != null && !string.IsNullOrEmpty(attr.Product) ? attr.Product : assembly.GetName().Name;
        }

        public static string GetAssemblyCompany(System.Reflection.Assembly assembly)
        {
            var attr = Attribute<System.Reflection.AssemblyCompanyAttribute>(assembly);
            return attr != null ? attr.Company : string.Empty;
        }

        public static string GetAssemblyDescription(System.Reflection.Assembly assembly)
        {
            var attr = Attribute<System.Reflection.AssemblyDescriptionAttribute>(assembly);
            return attr != null ? attr.Description : string.Empty;
        }

        public static string GetAssemblyCopyright(System.Reflection.Assembly assembly)
        {
            var attr = Attribute<System.Reflection.AssemblyCopyrightAttribute>(assembly);
            return attr != null ? attr.Copyright : string.Empty;
        }

        private static T Attribute<T>(System.Reflection.Assembly assembly) where T : System.Attribute
        {
            return assembly.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }

        /// <summary>Lets every user read and write the file.</summary>
        public static void SetFullFilePermissions(string strFilename)
        {
            SetMode(strFilename, 0x1B6); // rw-rw-rw-
        }

        /// <summary>Lets only the file's owner read and write it.</summary>
        public static void SetOwnerFilePermissions(string strFilename)
        {
            SetMode(strFilename, 0x180); // rw-------
        }

        /// <summary>Lets every user read, write and enter the folder.</summary>
        public static void SetFullDirectoryPermissions(string strDirectory)
        {
            SetMode(strDirectory, 0x1FF); // rwxrwxrwx
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);

        private static void SetMode(string strPath, uint mode)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix || !(File.Exists(strPath) || Directory.Exists(strPath)))
                return;
            try
            {
                chmod(strPath, mode);
            }
            catch (Exception)
            {
            }
        }
    }
}
