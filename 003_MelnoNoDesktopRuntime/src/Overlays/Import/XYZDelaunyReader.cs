/*
 * Imports .xyz point files in two passes over the file. The first nonempty line is cleaned and
 * used to guess the column delimiter from its most frequent non-alphanumeric character. The second
 * pass cleans every nonempty line, splits it, and parses the first three fields as
 * invariant-culture doubles. Points whose coordinates are all nonzero are kept. With more than two
 * points, a Delaunay polygon overlay is built through the base factory. Any exception is logged
 * and stored in info.Exception instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using MelnoNo.BasicRuntime.CCF;
using Microsoft.Xna.Framework;
using MelnoNo.BasicRuntime.Overlays;
using log4net;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Overlays.Import;
using System.Collections.ObjectModel;

namespace MelnoNo.DesktopRuntime.Overlays.Import
{
    class XYZDelaunyReader:AbstractReader
    {
        #region Private Member Variables
        protected BasicRuntime.BasicRuntime _runtime;
        #endregion

        /// <summary>
        /// Matches runs of two or more spaces.
        /// </summary>
        private readonly Regex regex = new Regex(@"[ ]{2,}", RegexOptions.None);
    
        internal XYZDelaunyReader(CityModel model, BasicRuntime.BasicRuntime runtime )
            : base(model,runtime)
        {
        }

        protected override ReadOnlyCollection<string> SupportedExtensions
        {
            get
            {
                return new ReadOnlyCollection<string>(new List<string>{".xyz"});
            }
        }
       
        /// <summary>
        /// Trims the line and collapses space runs, so space-aligned columns split into one field
        /// each. Example: "  1.5    2.0  3" becomes "1.5 2.0 3".
        /// </summary>
        protected virtual string RepairLine(String line)
        {
            return regex.Replace( line.Trim(),  " ");
        }

        /// <summary>
        /// Blanks ASCII letters, digits, umlauts and ß, then counts the remaining characters except
        /// ? ! " - . _. Only a strictly higher count replaces the best, so ties go to the lowest
        /// character code. With no candidate, ';' is returned. Example: "1.5 2.0 3" yields ' '.
        /// </summary>
        private static char FindDelimiter(String line)
        {
            char[] arr = line.ToCharArray();

            for (int i = 0; i < arr.Length; i++)
            {
                //remove letters and numbers
                if (arr[i] >= 'a' && arr[i] <= 'z')
                {
                    arr[i] = '\0';
                }
                else if (arr[i] >= '0' && arr[i] <= '9')
                {
                    arr[i] = '\0';
                }
                else if (arr[i] >= 'A' && arr[i] <= 'Z')
                {
                    arr[i] = '\0';
                }
                else if (arr[i] == 'ö' || arr[i] == 'ä' || arr[i] == 'ü' || arr[i] == 'Ö' 
                    || arr[i] == 'Ä' || arr[i] == 'Ü' || arr[i] == 'ß')
                {
                    arr[i] = '\0';
                }
            }
            int[] arrCount = new int[65535];
            foreach (char c in arr)
            {
                int val = (int)c;
                if ((val != 0) && c != '?' && c != '!' && c != '"' &&
                    c != '-' && c != '.' && c != '_' )
                    arrCount[val] = arrCount[val] + 1;
            }
            int nMax = 0;
            int nIdx = 0;
            for (int i = 0; i < arrCount.Length; i++)
            {
                if (arrCount[i] > nMax)
                {
                    nMax = arrCount[i];
                    nIdx = i;
                }
            }

            if (nIdx == 0)
                return ';';
            return (char)nIdx;
        }
        
        protected override void Read(GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info)
        {
            try
            {
                // FindDelimiter never returns a letter, so 'a' still being set afterwards means no
                // nonempty line was found.
                char delim = 'a';

                using (StreamReader reader = new StreamReader(strFilename))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            line = RepairLine(line);
                            // Leading '#' characters are stripped, so a commented header line can
                            // still decide the delimiter. In the second pass such lines are parsed
                            // like data.
                            while (line.StartsWith("#"))
                                line = line.Remove(0, 1);

                            // Only the first nonempty line is examined.
                            delim = FindDelimiter(line);
                            break;
                        }
                    }
                }

                if (delim == 'a')
                    return;

                List<Coordinate> coordinates = new List<Coordinate>();

                using (StreamReader reader = new StreamReader(strFilename))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            line = RepairLine(line);
                            while (line.StartsWith("#"))
                                line = line.Remove(0, 1);

                            string[] strSplit = line.Split(new char[] { delim });
                            if (strSplit.Length >= 3)
                            {
                                double x, y, z;
                                // A failed parse leaves 0. A text header such as "x y z" is
                                // therefore dropped by the check below, as is any point with a
                                // coordinate exactly 0.
                                Double.TryParse(strSplit[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                                Double.TryParse(strSplit[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                                Double.TryParse(strSplit[2], NumberStyles.Any, CultureInfo.InvariantCulture, out z);

                                if (x != 0 && y != 0 && z != 0)
                                    coordinates.Add(new NetTopologySuite.Geometries.CoordinateZ(x, y, z));
                            }
                        }
                    }
                }

                // At least three points are needed to triangulate.
                if (coordinates.Count > 2)
                {
                    Overlay poly = _overlayFactory.CreatePolygonDelauny(coordinates, Color.Orange, Overlay.OverlayKind.DELAUNY);
                    info.Overlays = new Overlay[] { poly };
                    info.Prototypes = new OverlayPrototype[] { poly.Prototype };
                }
            }
            catch (Exception ex)
            {
                // The error is logged and recorded in the import info; the caller sees no
                // exception.
                LogManager.GetLogger(GetType()).Error("Overlay import failed", ex);
                info.Exception = ex;
            }
        }

        public override void Dispose()
        {
        }
    }
}
