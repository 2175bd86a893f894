/*
 * Loads per-material lighting colors from a bitmap into parallel arrays. Row 0 of the image holds
 * labels, and each later row is one material with five pixels: diffuse, ambient, emissive and
 * specular colors, then a pixel that the base-class EncodeColorToFloat turns into a specular
 * power. Init fills the color arrays, the base arrays m_ColorsSpecularPower and m_NullColors, and
 * MaterialCount, all indexed by row minus one, then sets m_bInitiated.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Shared.CCF3;

namespace Shared.Xna.CCF3
{
    /// <summary>
    /// XNA-specific material store that converts bitmap pixels to XNA Color values.
    /// </summary>
    public class MaterialManagerXna : MaterialManager
    {
        // -------------------------------------------------------------- Constructor
        protected MaterialManagerXna(string path) : base(path)
        {
        }

        // ------------------------------------------------------------------------ Constructor
        protected MaterialManagerXna()
        {
        }

        #region Properties (TCP)

        /// <summary>
        /// One entry per material; index 0 comes from bitmap row 1.
        /// </summary>
        public Color[] m_ColorsAmbient { get; protected set; }

        public Color[] m_ColorsDiffuse { get; protected set; }
        public Color[] m_ColorsEmissive { get; protected set; }
        public Color[] m_ColorsSpecular { get; protected set; }

        #endregion

        protected override void Init()
        {
            if (File.Exists(m_Path))
            {
                using (var _BitmapColor = new System.Drawing.Bitmap(m_Path))
                {
                    // A 4-row image gives 3 materials, read from rows 1 to 3 into indices 0 to 2.
                    var iMaterialCount = _BitmapColor.Height - 1;

                    // If Height = 1 then still Colorimage = Labels so nothing to do
                    if (iMaterialCount == 0)
                    {
                        // Returning here skips setting m_bInitiated and leaves every array as it
                        // was.
                        return;
                    }

                    // The width is only checked once there is at least one material row, so a
                    // labels-only image of any width is accepted.
                    if (_BitmapColor.Width != 5)
                        throw new Exception("Material has unexpected dimension");

                    m_ColorsDiffuse = new Color[iMaterialCount];
                    m_ColorsAmbient = new Color[iMaterialCount];
                    m_ColorsEmissive = new Color[iMaterialCount];
                    m_ColorsSpecular = new Color[iMaterialCount];
                    m_ColorsSpecularPower = new float[iMaterialCount];
                    m_NullColors = new bool[iMaterialCount];

                    // Starts at 1 to skip the label row and runs through iMaterialCount inclusive,
                    // the last row.
                    for (var i = 1; i < iMaterialCount + 1; i++)
                    {
                        var DiffusePixel = _BitmapColor.GetPixel(0, i);
                        var AmbientPixel = _BitmapColor.GetPixel(1, i);
                        var EmissivePixel = _BitmapColor.GetPixel(2, i);
                        var SpecularPixel = _BitmapColor.GetPixel(3, i);
                        var SpecularPower = EncodeColorToFloat(_BitmapColor.GetPixel(4, i));

                        var iCounter = i - 1;
                        // Only R, G and B are copied, so the pixel's alpha is dropped and the XNA
                        // color is opaque.
                        m_ColorsDiffuse[iCounter] = new Color(DiffusePixel.R, DiffusePixel.G, DiffusePixel.B);
                        m_ColorsAmbient[iCounter] = new Color(AmbientPixel.R, AmbientPixel.G, AmbientPixel.B);
                        m_ColorsEmissive[iCounter] = new Color(EmissivePixel.R, EmissivePixel.G, EmissivePixel.B);
                        m_ColorsSpecular[iCounter] = new Color(SpecularPixel.R, SpecularPixel.G, SpecularPixel.B);
                        m_ColorsSpecularPower[iCounter] = SpecularPower;
                        // IsDefault gets the raw pixels and the decoded power; its result marks
                        // the material in m_NullColors.
                        m_NullColors[iCounter] = IsDefault(DiffusePixel,
                            AmbientPixel,
                            EmissivePixel,
                            SpecularPixel,
                            SpecularPower);
                    }

                    // Set only after every row is parsed, so an exception earlier leaves the
                    // previous count.
                    MaterialCount = iMaterialCount;
                }
            }

            // Also reached when the file does not exist, in which case the arrays and
            // MaterialCount are not assigned.
            m_bInitiated = true;


            // Reads the same file again; every array is reallocated and refilled, so the values
            // from this pass are the ones kept.
            if (File.Exists(m_Path))
            {
                using (var _BitmapColor = new System.Drawing.Bitmap(m_Path))
                {
                    var iMaterialCount = _BitmapColor.Height - 1;

                    // If Height = 1 then still Colorimage = Labels so nothing to do
                    if (iMaterialCount == 0)
                    {
                        // As in the first pass, a labels-only image returns before the second
                        // m_bInitiated assignment.
                        return;
                    }

                    if (_BitmapColor.Width != 5)
                        throw new Exception("Material has unexpected dimension");

                    m_ColorsDiffuse = new Color[iMaterialCount];
                    m_ColorsAmbient = new Color[iMaterialCount];
                    m_ColorsEmissive = new Color[iMaterialCount];
                    m_ColorsSpecular = new Color[iMaterialCount];
                    m_ColorsSpecularPower = new float[iMaterialCount];
                    m_NullColors = new bool[iMaterialCount];

                    for (var i = 1; i < iMaterialCount + 1; i++)
                    {
                        var DiffusePixel = _BitmapColor.GetPixel(0, i);
                        var AmbientPixel = _BitmapColor.GetPixel(1, i);
                        var EmissivePixel = _BitmapColor.GetPixel(2, i);
                        var SpecularPixel = _BitmapColor.GetPixel(3, i);
                        var SpecularPower = EncodeColorToFloat(_BitmapColor.GetPixel(4, i));

                        var iCounter = i - 1;
                        m_ColorsDiffuse[iCounter] = new Color(DiffusePixel.R, DiffusePixel.G, DiffusePixel.B);
                        m_ColorsAmbient[iCounter] = new Color(AmbientPixel.R, AmbientPixel.G, AmbientPixel.B);
                        m_ColorsEmissive[iCounter] = new Color(EmissivePixel.R, EmissivePixel.G, EmissivePixel.B);
                        m_ColorsSpecular[iCounter] = new Color(SpecularPixel.R, SpecularPixel.G, SpecularPixel.B);
                        m_ColorsSpecularPower[iCounter] = SpecularPower;
                        m_NullColors[iCounter] = IsDefault(DiffusePixel,
                            AmbientPixel,
                            EmissivePixel,
                            SpecularPixel,
                            SpecularPower);
                    }

                    // Overwrites the count from the first pass with the same row-based value.
                    MaterialCount = iMaterialCount;
                }
            }

            m_bInitiated = true;
        }
    }
}
