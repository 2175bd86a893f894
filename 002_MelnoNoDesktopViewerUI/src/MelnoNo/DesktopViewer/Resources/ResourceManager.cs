using Shared.Classes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace MelnoNo.DesktopViewer.EmbeddedResources
{
    /// <summary>
    /// Class for handling/managing the embedded resources.
    /// </summary>
    internal static class ResourceManager 
    {
        /// <summary>
        /// Request a embedded resource as <see cref="Stream"/>.
        /// </summary>
        /// <param name="strName">The name of the resource.</param>
        /// <returns>The <see cref="Stream"/> of the resource.</returns>
        internal static Stream GetBinaryResourceStream(string strName)
        {
            // Manifest names follow the folder path, so "a.bin" resolves to
            // "<namespace>.Binaries.a.bin". Names are case-sensitive.
            string strResourceName = typeof(ResourceManager).Namespace + ".Binaries." + strName;
            Stream objStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);
            // The stream is returned open, and the caller must dispose it.
            if (objStream == null) { throw new Exception("Resource stream not found!"); }

            return objStream;
        }

        /// <summary>
        /// Request the save of an embedded <see cref="Stream"/> to a file.
        /// In this way resources that should be accessible for other processes (or that need a filename) can be saved.
        /// </summary>
        /// <param name="strName">The name of the resource.</param>
        /// <param name="strFilename">The filename where to save the resource.</param>
        internal static void SaveBinaryResource(string strName, string strFilename)
        {
            string strResourceName = typeof(ResourceManager).Namespace + ".Binaries." + strName;

            using (Stream objStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName))
            {
                if (objStream == null) { throw new Exception("Resource stream not found!"); }

                // FileMode.Create overwrites an existing file. If the resource is missing, the
                // exception is thrown before this point, so no empty file is left behind.
                using (Stream objFileStream = new FileStream(strFilename, FileMode.Create, FileAccess.Write))
                {
                    Tools.CopyStream(objStream, objFileStream);
                }
            }
        }

        /// <summary>
        /// Request a localized text resource.
        /// The known languages are English and German. Based on the culture of the current thread, the proper resource file will be chosen.
        /// </summary>
        /// <param name="strName">The name of the resource.</param>
        /// <param name="strExtension">The file extension of the resource.</param>
        /// <returns>The text of the resource.</returns>
        internal static string GetLocalizedTextResource(string strName, string strExtension)
        {
            string strResourceName = typeof(ResourceManager).Namespace + ".Texts.";

            // Any culture whose name starts with "de" (de-DE, de-AT, de-CH) gets the German file;
            // every other culture, including the invariant culture with its empty name, falls back
            // to English. Example: "Help" with "txt" becomes "Texts.Help_de.txt".
            if (System.Threading.Thread.CurrentThread.CurrentCulture.Name.StartsWith("de") == true)
            { strResourceName += strName + "_de." + strExtension; }
            else
            { strResourceName += strName + "_en." + strExtension; }

            string strReturnString = null;
            using (Stream objStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName))
            {
                if (objStream == null) { throw new Exception("Resource stream not found!"); }

                // StreamReader detects a byte order mark, otherwise it reads as UTF-8.
                using (StreamReader objStreamReader = new StreamReader(objStream))
                { strReturnString = objStreamReader.ReadToEnd(); }
            }

            return strReturnString;
        }

        /// <summary>
        /// Request a text resource.
        /// </summary>
        /// <param name="strName">The name of the resource.</param>
        /// <returns>The text of the resource.</returns>
        internal static string GetTextResource(string strName)
        {
            string strResourceName = typeof(ResourceManager).Namespace + ".Texts." + strName;

            string strReturnString = null;
            using (Stream objStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName))
            {
                if (objStream == null) { throw new Exception("Resource stream not found!"); }

                using (StreamReader objStreamReader = new StreamReader(objStream))
                { strReturnString = objStreamReader.ReadToEnd(); }
            }

            return strReturnString;
        }

        /// <summary>
        /// Reads all embedded symbols as list of <see cref="Image"/> and returns them.
        /// </summary>
        /// <returns>The loaded symbols.</returns>
        internal static List<System.Drawing.Image> GetSymbols()
        {
            System.Reflection.Assembly objAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string strResourceBaseName = typeof(ResourceManager).Namespace + ".Symbols.";

            List<System.Drawing.Image> lstImages = new List<System.Drawing.Image>();
            foreach (string strResource in objAssembly.GetManifestResourceNames())
            {
                // Contains rather than StartsWith, so any resource name holding ".Symbols." in
                // this namespace is included. The order follows GetManifestResourceNames, which
                // GetSymbolStream depends on.
                if (strResource.Contains(strResourceBaseName) == true)
                {
                    // Image.FromStream in GDI+ normally needs its source stream to stay open for
                    // the image's lifetime, so the data is copied into a memory stream that stays
                    // with the image.
                    using (Stream objStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResource))
                    {
                        MemoryStream objMemoryStream = new MemoryStream();
                        Tools.CopyStream(objStream, objMemoryStream);
                        objMemoryStream.Position = 0;
                        lstImages.Add(Image.FromStream(objMemoryStream));
                    }
                }
            }

            return lstImages;
        }

        /// <summary>
        /// Reads embedded symbol as <see cref="Stream"/> by a given index and returns it.
        /// </summary>
        /// <param name="iIndex">The index of the symbol.</param>
        /// <returns>The symbol as Stream.</returns>
        internal static System.IO.Stream GetSymbolStream(int iIndex)
        {
            System.Reflection.Assembly objAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string strResourceBaseName = typeof(ResourceManager).Namespace + ".Symbols.";

            // Counts only names that pass the same Contains filter as GetSymbols, so index N here
            // matches the Nth image of that list. Returns null when iIndex is negative or not
            // below the symbol count.
            int iCounter = 0;
            foreach (string strResourcename in objAssembly.GetManifestResourceNames())
            {
                if (strResourcename.Contains(strResourceBaseName) == true)
                {
                    if (iIndex == iCounter)
                    {
                        // The caller owns the returned stream and must dispose it.
                        return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourcename);
                    }
                    iCounter++;
                }
            }

            return null;
        }
    }
}
