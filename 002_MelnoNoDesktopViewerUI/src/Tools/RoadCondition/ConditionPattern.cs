/*
 * Stores a named, reusable set of condition inputs taken from a Condition, together with a
 * street-surface string and an optional comment. Each pattern is written to its own XML file in a
 * directory, named after the pattern. Load reads a file back and takes the pattern's name from the
 * file name. Compare sorts patterns by name only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [Serializable()]
    [XmlRoot(Namespace = "http://www.renrodor.de/ROADCONDITION_CONFIGURATION", IsNullable = false)]
    [XmlType(AnonymousType = true,Namespace = "http://www.renrodor.de/ROADCONDITION_CONFIGURATION")]
    [ComVisible(false)]
    public class ConditionPattern : IComparer<ConditionPattern>
    {
        /// <summary>
        /// The parameterless constructor leaves Name null and all four percent values at their -1
        /// initial values.
        /// </summary>
        protected ConditionPattern()
        {
            
        }

        /// <summary>
        /// Only ZWAUN, the four percent values and ZWOBS_Ausbrueche are copied. The raw ZWSPT,
        /// ZWRIS, ZWFLI and ZWOBS scores, Renovated and any override are dropped. An empty comment
        /// leaves Comment null.
        /// </summary>
        public ConditionPattern(string name, string comment, Condition c, string correctStreetSurface)
        {
            Name = name;            
            ZWAUN = c.ZWAUN;
            this.ZWSPT_percent = c.ZWSPT_percent;
            this.ZWRIS_percent = c.ZWRIS_percent;
            this.ZWFLI_percent = c.ZWFLI_percent;
            this.ZWOBS_Ausbrueche = c.ZWOBS_Ausbrueche;
            this.ZWOBS_percent = c.ZWOBS_percent;
            CorrectStreetSurface = correctStreetSurface;
            if (!String.IsNullOrEmpty(comment)) Comment = comment; 
        }

        public string Name { get; set; }

        public string CorrectStreetSurface { get; set; }

        public double ZWAUN { get; set; }

        private double _zwsptPercent = -1;
        public double ZWSPT_percent { get { return _zwsptPercent; } set { _zwsptPercent = value; } }

        private double _zwrisPercent = -1;
        public double ZWRIS_percent { get { return _zwrisPercent; } set { _zwrisPercent = value; } }

        private double _zwfliPercent = -1;
        public double ZWFLI_percent { get { return _zwfliPercent; } set { _zwfliPercent = value; } }

        public bool ZWOBS_Ausbrueche { get; set; }

        private double _zwobsPercent = -1;
        public double ZWOBS_percent { get { return _zwobsPercent; } set { _zwobsPercent = value; } }       

        public string Comment { get; set; }

        /// <summary>
        /// Uses the default string comparer, which is culture-sensitive, and ignores every other
        /// field. A null Name sorts before any non-null one.
        /// </summary>
        public int Compare(ConditionPattern x, ConditionPattern y)
        {
            return Comparer<string>.Default.Compare(x.Name, y.Name);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Name becomes the file name, so it must be a valid file name. FileMode.Create overwrites
        /// an existing pattern with the same name.
        /// </summary>
        public void Save(string strDirectory)
        {
            if (!Directory.Exists(strDirectory))
            {
                Directory.CreateDirectory(strDirectory);
            }

            using (
                var fswriter = new FileStream(Path.Combine(strDirectory, Name + ".xml"),
                    FileMode.Create))
            {
                var ser = new XmlSerializer(typeof(ConditionPattern));
                ser.Serialize(fswriter, this);
            }
        }

        /// <summary>
        /// Any failure, such as a missing file, a locked file or invalid XML, is swallowed and the
        /// method returns null, so callers must check for null.
        /// </summary>
        public static ConditionPattern Load(string strPath)
        {
            try
            {
                ConditionPattern result;
                // Document type declarations are rejected and no external resources are resolved
                // while reading.
                using (var fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
               {
                    var xs = new XmlSerializer(typeof(ConditionPattern));
                    result = (ConditionPattern) xs.Deserialize(reader);
                }

                // The file name wins over any Name stored inside the XML. For example, "Ruts.xml"
                // loads with the name "Ruts".
                result.Name = System.IO.Path.GetFileNameWithoutExtension(strPath);                
                return result;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
