/*
 * Lighting material holding four XNA colors plus specular power and alpha. Its public
 * System.Drawing color properties convert to and from those colors, copying only R, G and B.
 * Equality compares all six stored values. Serialize writes four RGBA colors in ambient, diffuse,
 * emissive, specular order, then alpha and specular power as floats, and Deserialize reads them
 * back in that order.
 */
using System;
using System.Drawing;

namespace MelnoNo.BasicRuntime.Overlays
{
    public class OverlayMaterial : ICloneable
    {
        #region Members

        internal Microsoft.Xna.Framework.Graphics.Color AmbientMaterial { get; set; }

        internal Microsoft.Xna.Framework.Graphics.Color DiffuseMaterial { get; set; }

        internal Microsoft.Xna.Framework.Graphics.Color SpecularMaterial { get; set; }

        internal Microsoft.Xna.Framework.Graphics.Color EmissiveMaterial { get; set; }

        /// <summary>
        /// Stored as given; the constructors with a color set it to 0.
        /// </summary>
        public float SpecularPower { get; set; }

        /// <summary>
        /// Kept apart from the color channels: color alpha from System.Drawing is never copied into
        /// it.
        /// </summary>
        public float Alpha { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// The getter returns an opaque System.Drawing color from R, G and B only. The setter drops
        /// value.A, so setting ARGB (128,10,20,30) stores R 10, G 20, B 30 and reading gives alpha
        /// 255.
        /// </summary>
        public Color AmbientColor
        {
            get
            {
                return Color.FromArgb(AmbientMaterial.R, AmbientMaterial.G, AmbientMaterial.B);
            }
            set
            {
                AmbientMaterial = new Microsoft.Xna.Framework.Graphics.Color(value.R, value.G, value.B);
            }
        }

        public Color DiffuseColor
        {
            get
            {
                return Color.FromArgb(DiffuseMaterial.R, DiffuseMaterial.G, DiffuseMaterial.B);
            }
            set
            {
                DiffuseMaterial = new Microsoft.Xna.Framework.Graphics.Color(value.R, value.G, value.B);
            }
        }

        public Color SpecularColor
        {
            get
            {
                return Color.FromArgb(SpecularMaterial.R, SpecularMaterial.G, SpecularMaterial.B);
            }
            set
            {
                SpecularMaterial = new Microsoft.Xna.Framework.Graphics.Color(value.R, value.G, value.B);
            }
        }

        public Color EmissiveColor
        {
            get
            {
                return Color.FromArgb(EmissiveMaterial.R, EmissiveMaterial.G, EmissiveMaterial.B);
            }
            set
            {
                EmissiveMaterial = new Microsoft.Xna.Framework.Graphics.Color(value.R, value.G, value.B);
            }
        }

        #endregion

        #region Constructors

        public OverlayMaterial(Color color)
            : this(color, 1) { }

        /// <summary>
        /// Ambient, diffuse and specular all take the same color; emissive is black. Transparency
        /// comes only from the alpha argument, not from color.A.
        /// </summary>
        public OverlayMaterial(Color color, float alpha)
        {
            Alpha = alpha;
            AmbientColor = color;
            DiffuseColor = color;
            SpecularColor = color;
            EmissiveColor = Color.Black;
            SpecularPower = 0;
        }

        /// <summary>
        /// All four colors are black and alpha is 1.
        /// </summary>
        public OverlayMaterial()
        {
            Alpha = 1;
            AmbientColor = Color.Black;
            DiffuseColor = Color.Black;
            SpecularColor = Color.Black;
            EmissiveColor = Color.Black;
            SpecularPower = 0;
        }

        /// <summary>
        /// Copies the stored XNA colors directly, including their A channels, and replaces only the
        /// alpha.
        /// </summary>
        public OverlayMaterial(OverlayMaterial clone, float alpha)
        {
            Alpha = alpha;
            AmbientMaterial = clone.AmbientMaterial;
            DiffuseMaterial = clone.DiffuseMaterial;
            SpecularMaterial = clone.SpecularMaterial;
            EmissiveMaterial = clone.EmissiveMaterial;
            SpecularPower = clone.SpecularPower;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Member-wise copy. XNA colors are structs, so the clone shares no color state with the
        /// source.
        /// </summary>
        public object Clone()
        {
            return new OverlayMaterial
            {
                Alpha = Alpha,
                AmbientMaterial = AmbientMaterial,
                DiffuseMaterial = DiffuseMaterial,
                EmissiveMaterial = EmissiveMaterial,
                SpecularMaterial = SpecularMaterial,
                SpecularPower = SpecularPower
            };
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Product of the six member hashes. The colors enter as RGB-only System.Drawing values.
        /// Equal materials have equal stored colors, hence equal RGB and an equal hash, which keeps
        /// this in line with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Alpha.GetHashCode() *
                   AmbientColor.GetHashCode() *
                   DiffuseColor.GetHashCode() *
                   SpecularColor.GetHashCode() *
                   EmissiveColor.GetHashCode() *
                   SpecularPower.GetHashCode();
        }

        /// <summary>
        /// Null or any other type gives false. Otherwise the six stored values must match exactly,
        /// including each XNA color's A channel.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OverlayMaterial)
            {
                if (Alpha != ((OverlayMaterial)obj).Alpha)
                    return false;
                if (AmbientMaterial != ((OverlayMaterial)obj).AmbientMaterial)
                    return false;
                if (DiffuseMaterial != ((OverlayMaterial)obj).DiffuseMaterial)
                    return false;
                if (SpecularMaterial != ((OverlayMaterial)obj).SpecularMaterial)
                    return false;
                if (EmissiveMaterial != ((OverlayMaterial)obj).EmissiveMaterial)
                    return false;
                if (SpecularPower != ((OverlayMaterial)obj).SpecularPower)
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes four bytes in R, G, B, A order.
        /// </summary>
        static void SerializeColor(Microsoft.Xna.Framework.Graphics.Color c, System.IO.BinaryWriter w)
        {
            w.Write(c.R);
            w.Write(c.G);
            w.Write(c.B);
            w.Write(c.A);
        }

        /// <summary>
        /// Reads the four bytes back in the order SerializeColor wrote them.
        /// </summary>
        static Microsoft.Xna.Framework.Graphics.Color DeserializeColor(System.IO.BinaryReader r)
        {
            Microsoft.Xna.Framework.Graphics.Color ret = new Microsoft.Xna.Framework.Graphics.Color();
            ret.R = r.ReadByte();
            ret.G = r.ReadByte();
            ret.B = r.ReadByte();
            ret.A = r.ReadByte();
            return ret;
        }

        /// <summary>
        /// Writes 24 bytes: four colors of 4 bytes each, then two 4-byte floats. Emissive is
        /// written before specular.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter w)
        {
            SerializeColor(AmbientMaterial, w);
            SerializeColor(DiffuseMaterial, w);
            SerializeColor(EmissiveMaterial, w);
            SerializeColor(SpecularMaterial, w);
            w.Write((float)Alpha);
            w.Write((float)SpecularPower);
        }

        /// <summary>
        /// Must read in exactly the order Serialize writes; swapping any two reads would assign
        /// bytes to the wrong member.
        /// </summary>
        public void Deserialize(System.IO.BinaryReader w)
        {
            AmbientMaterial = DeserializeColor(w);
            DiffuseMaterial = DeserializeColor(w);
            EmissiveMaterial = DeserializeColor(w);
            SpecularMaterial = DeserializeColor(w);
            Alpha = w.ReadSingle();
            SpecularPower = w.ReadSingle();
        }

        #endregion
    }
}
