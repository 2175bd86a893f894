/*
 * Keeps each distinct material once and hands out stable integer indices. A material's key is an
 * MD5 string over its color RGB bytes and two floats, so adding an equivalent material returns the
 * index already assigned. The indexer and GetMaterial return materials by index. Clear empties the
 * list and the index map but keeps the hash cache. Dispose drops both collections, after which the
 * indexer throws, the count is 0 and enumeration yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using static Shared.Classes.Tools;

namespace MelnoNo.BasicRuntime.Overlays
{
    public class OverlayMaterialPool : IDisposable, IEnumerable<OverlayMaterial>
    {
        /// <summary>
        /// Caches each material's hash string, keyed by the material itself through its Equals and
        /// GetHashCode. Neither Clear nor Dispose empties it.
        /// </summary>
        private readonly Dictionary<OverlayMaterial, string> _dicCachedHashes = new Dictionary<OverlayMaterial, string>();

        /// <summary>
        /// Maps a hash string to the material's position in _listMaterials.
        /// </summary>
        private IDictionary<string, int> _dicMaterialIndices;
        private IList<OverlayMaterial> _listMaterials;


        #region private helpers

        private static string CalcHashCode(OverlayMaterial material)
        {
            // Alpha is passed in the fPower slot and SpecularPower in the fAlpha slot, so Alpha
            // fills bytes 12–15 and SpecularPower bytes 16–19 for every material hashed.
            return CalcHashCode(material.DiffuseMaterial, material.AmbientMaterial, material.SpecularMaterial, material.EmissiveMaterial,material.Alpha, material.SpecularPower);
        }

        private static string CalcHashCode(Microsoft.Xna.Framework.Graphics.Color colDiffuse,
            Microsoft.Xna.Framework.Graphics.Color colAmbient,
            Microsoft.Xna.Framework.Graphics.Color colSpecular,
            Microsoft.Xna.Framework.Graphics.Color colEmissive,
            float fPower, float fAlpha)
        {
            // 20 bytes: 12 RGB bytes from the four colors, then two 4-byte floats. The colors' A
            // channels are not included.
            byte[] aData = new byte[20];
            int iChar = 0;
            aData[iChar++] = colDiffuse.R;
            aData[iChar++] = colDiffuse.G;
            aData[iChar++] = colDiffuse.B;
            aData[iChar++] = colAmbient.R;
            aData[iChar++] = colAmbient.G;
            aData[iChar++] = colAmbient.B;
            aData[iChar++] = colSpecular.R;
            aData[iChar++] = colSpecular.G;
            aData[iChar++] = colSpecular.B;
            aData[iChar++] = colEmissive.R;
            aData[iChar++] = colEmissive.G;
            aData[iChar++] = colEmissive.B;

            var aPart = BitConverter.GetBytes(fPower);
            for (int i = 0; i < aPart.Length; i++)
            {
                aData[iChar++] = aPart[i];
            }

            aPart = BitConverter.GetBytes(fAlpha);
            for (int i = 0; i < aPart.Length; i++)
            {
                aData[iChar++] = aPart[i];
            }
            return Shared.Classes.Tools.MD5Hash.ComputeHash(aData);
        }
        #endregion
        #region Properties

        /// <summary>
        /// Throws ObjectDisposedException after Dispose, and IndexOutOfRangeException for a
        /// negative index or one at or above the count.
        /// </summary>
        public OverlayMaterial this[int iIndex]
        {
            get
            {
                if (_listMaterials == null)
                    throw new ObjectDisposedException("Material pool is not initialized");
                if (_listMaterials.Count <= iIndex || iIndex < 0)
                    throw new IndexOutOfRangeException("Requested material index is out of pool range");

                return _listMaterials[iIndex];
            }
        }

        /// <summary>
        /// Reports 0 after Dispose instead of throwing.
        /// </summary>
        public int MaterialCount
        {
            get
            {
                return _listMaterials != null ? _listMaterials.Count : 0;
            }
        }

        #endregion

        #region Constructors

        public OverlayMaterialPool()
        {
            _dicMaterialIndices = new Dictionary<string, int>();
            _listMaterials = new List<OverlayMaterial>();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Adding material A returns 0. Adding a separate but equal B finds A's cached hash,
        /// matches it in the index map and returns 0 again; the list keeps A, not B.
        /// </summary>
        public int AddMaterial(OverlayMaterial material)
        {
            string hash;

            if(!_dicCachedHashes.TryGetValue(material,out hash))
            {
                hash = CalcHashCode(material);
                _dicCachedHashes.Add(material,hash);

            }

            if (_dicMaterialIndices.ContainsKey(hash))
                return _dicMaterialIndices[hash];

            // The new index is the count minus one, so the third distinct material gets index 2.
            _listMaterials.Add(material);
            int iIndex = _listMaterials.Count - 1;
            _dicMaterialIndices.Add(hash, iIndex);

            return iIndex;
        }

        internal OverlayMaterial GetMaterial(int iIndex)
        {
            return this[iIndex];
        }

        /// <summary>
        /// Indices restart from 0 after this, while cached hashes stay.
        /// </summary>
        internal void Clear()
        {
            if (_listMaterials != null)
                _listMaterials.Clear();

            if (_dicMaterialIndices != null)
                _dicMaterialIndices.Clear();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The collections are set to null, which the indexer, MaterialCount and the enumerator all
        /// check for.
        /// </summary>
        public void Dispose()
        {
            if (_listMaterials != null)
            {
                _listMaterials.Clear();
                _listMaterials = null;
            }

            if (_dicMaterialIndices != null)
            {
                _dicMaterialIndices.Clear();
                _dicMaterialIndices = null;
            }
        }

        #endregion

        #region IEnumerable<OverlayMaterial> Members

        /// <summary>
        /// After Dispose this returns an empty enumerator instead of throwing.
        /// </summary>
        public IEnumerator<OverlayMaterial> GetEnumerator()
        {
            if (_listMaterials != null)
                return _listMaterials.GetEnumerator();
            return new List<OverlayMaterial>().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
