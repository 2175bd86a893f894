/*
 * Holds the colors, shininess, alpha, texture name and texture offset and scale read for one
 * material, and gives it value equality so that materials with the same settings compare and hash
 * alike. Equals compares every numeric field and color channel first and then the texture,
 * treating a null texture and an empty one as the same. GetHashCode packs the same numeric fields
 * into a byte array and hashes it with MD5.
 */
using System;
using System.Text;

namespace MelnoNo.DesktopRuntime.Overlays.Import
{
    class ReaderMaterial : IEquatable<ReaderMaterial>
    {
        internal ReaderColor Ambient;
        internal ReaderColor Diffuse;
        internal ReaderColor Specular;
        internal float Shininess;
        internal float Alpha;

        internal string Texture;
        internal float OffsetU;
        internal float OffsetV;
        internal float ScaleU;
        internal float ScaleV;

        /// <summary>
        /// Diffuse starts white and ambient and specular start black. Shininess, alpha, the offsets
        /// and the scales keep the float default of 0, and the texture stays null.
        /// </summary>
        internal ReaderMaterial()
        {
            Ambient = new ReaderColor(0, 0, 0);
            Diffuse = new ReaderColor(255, 255, 255);
            Specular = new ReaderColor(0, 0, 0);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is ReaderMaterial && Equals((ReaderMaterial)obj);
        }

        public override int GetHashCode()
        {
            // The 33 base bytes hold nine color channels plus six floats of four bytes each (9 + 6
            // × 4 = 33). A texture only widens the array with zero bytes, so it affects the hash
            // through its length alone. Null and empty textures both add nothing, which matches
            // how Equals treats them.
            int arraysize = 33;
            if (!string.IsNullOrEmpty(Texture))
            {
                arraysize += Texture.Length;
            }
            byte[] hashArray = new byte[arraysize];

            int i = 0;
            hashArray[i++] = Diffuse.Red;
            hashArray[i++] = Diffuse.Green;
            hashArray[i++] = Diffuse.Blue;
            hashArray[i++] = Ambient.Red;
            hashArray[i++] = Ambient.Green;
            hashArray[i++] = Ambient.Blue;
            hashArray[i++] = Specular.Red;
            hashArray[i++] = Specular.Green;
            hashArray[i++] = Specular.Blue;
            byte[] tArr = BitConverter.GetBytes(Shininess);
            for (int j = 0; j < tArr.Length; j++)
            {
                hashArray[i++] = tArr[j];
            }
            tArr = BitConverter.GetBytes(Alpha);
            for (int j = 0; j < tArr.Length; j++)
            {
                hashArray[i++] = tArr[j];
            }
            tArr = BitConverter.GetBytes(OffsetU);
            for (int j = 0; j < tArr.Length; j++)
            {
                hashArray[i++] = tArr[j];
            }
            tArr = BitConverter.GetBytes(OffsetV);
            for (int j = 0; j < tArr.Length; j++)
            {
                hashArray[i++] = tArr[j];
            }
            tArr = BitConverter.GetBytes(ScaleU);
            for (int j = 0; j < tArr.Length; j++)
            {
                hashArray[i++] = tArr[j];
            }
            tArr = BitConverter.GetBytes(ScaleV);
            for (int j = 0; j < tArr.Length; j++)
            {
                hashArray[i++] = tArr[j];
            }
            // The MD5 digest comes back as a string, and the string's own hash turns it into the
            // int result.
            string hashVal = Shared.Classes.Tools.MD5Hash.ComputeHash(hashArray);
            return hashVal.GetHashCode();
        }

        public bool Equals(ReaderMaterial other)
        {
            bool equals = Alpha == other.Alpha
                && Shininess == other.Shininess
                && OffsetU == other.OffsetU
                && OffsetV == other.OffsetV
                && ScaleU == other.ScaleU
                && ScaleV == other.ScaleV
                && Ambient.Red == other.Ambient.Red
                && Ambient.Green == other.Ambient.Green
                && Ambient.Blue == other.Ambient.Blue
                && Diffuse.Red == other.Diffuse.Red
                && Diffuse.Green == other.Diffuse.Green
                && Diffuse.Blue == other.Diffuse.Blue
                && Specular.Red == other.Specular.Red
                && Specular.Green == other.Specular.Green
                && Specular.Blue == other.Specular.Blue;

            if (equals)
            {
                // notNull is true when both textures are set, and isNull is true when both are
                // null or empty. When neither holds, exactly one side has a texture, so the
                // materials differ.
                bool notNull = !(string.IsNullOrEmpty(Texture) || string.IsNullOrEmpty(other.Texture));
                bool isNull = string.IsNullOrEmpty(Texture) && string.IsNullOrEmpty(other.Texture);
                if (!notNull && !isNull)
                {
                    return false;
                }
                else
                {
                    if (isNull)
                    {
                        return equals;
                    }
                }
                // Both textures are set at this point, so they must match exactly, case included.
                equals = Texture == other.Texture;
            }
            return equals;
        }
    }
}
