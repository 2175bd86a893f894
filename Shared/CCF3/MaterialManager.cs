using System.Drawing;

namespace Shared.CCF3
{
    /// <summary>
    /// The materials of a model part, read by a derived class (Init) from the colour table image
    /// at m_Path (materials.bmp in the model folder). A row whose colours are all black and whose
    /// specular power is 0 is an unset material.
    /// </summary>
    public abstract class MaterialManager
    {
        protected string m_Path;
        protected bool m_bInitiated;

        public int MaterialCount { get; protected set; }

        public float[] m_ColorsSpecularPower { get; protected set; }

        public bool[] m_NullColors { get; protected set; }

        protected MaterialManager()
        {
        }

        protected MaterialManager(string path)
        {
            m_Path = path;
            Init();
        }

        protected abstract void Init();

        /// <summary>
        /// True when index names a material that the table sets.
        /// </summary>
        public bool IsMaterialValid(int index)
        {
            return m_bInitiated && index >= 0 && index < MaterialCount && m_NullColors != null && !m_NullColors[index];
        }

        /// <summary>
        /// A float stored in a colour: R is the whole part, G and B the fraction (in 1/256 and
        /// 1/65536).
        /// </summary>
        protected static float EncodeColorToFloat(Color color)
        {
            return color.R + color.G / 256f + color.B / 65536f;
        }

        protected static bool IsDefault(Color diffuse, Color ambient, Color emissive, Color specular, float specularPower)
        {
            return IsBlack(diffuse) && IsBlack(ambient) && IsBlack(emissive) && IsBlack(specular) && specularPower == 0f;
        }

        private static bool IsBlack(Color c)
        {
            return c.R == 0 && c.G == 0 && c.B == 0;
        }
    }
}
