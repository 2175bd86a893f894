/*
 * Represents one block: its BlockIdx, the model URLs it holds, the blocks it overlaps, a camera
 * distance and an axis-aligned box. The block serves as its own IModelBox. Immediate loadability
 * is kept sparsely per URL: only true flags are stored, in a dictionary created on first use.
 */
using System.Collections.Generic;
using Shared.Interfaces;
using SlimMath;
using Shared;
using Microsoft.Xna.Framework.Graphics;
using Shared.CCF3;
using Microsoft.Xna.Framework;
using Shared.CCF3.CCG;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using Shared.MemoryMapping;

namespace MelnoNo.BasicRuntime.Loader {
    class IModelBlock : IBlock, IModelBox {
        public IModelBlock() {

        }
        public override string ToString() {
            return BlockIdx + " " + (_Urls != null ? _Urls.Count.ToString() : "0");
        }

        public List<BlockIdx> Overlaps { get; set; }

        Dictionary<ModelUrl, bool> _dicIsImmediatlyLoadable = null;
        /// <summary>
        /// Only true is stored. Passing false returns without removing an earlier true, so once a
        /// flag is set it stays set.
        /// </summary>
        public void SetIsImmediatlyLoadable(ModelUrl url, bool bIsImmediatlyLoadable) {
            if (!bIsImmediatlyLoadable) {
                return;
            }
            if (_dicIsImmediatlyLoadable == null) {
                _dicIsImmediatlyLoadable = new Dictionary<ModelUrl, bool>(1);
            }
            _dicIsImmediatlyLoadable[url] = true;
        }
        /// <summary>
        /// Returns false before any flag is set and for URLs never flagged.
        /// </summary>
        public bool IsImmediatlyLoadable(ModelUrl url) {
            if (_dicIsImmediatlyLoadable == null) {
                return false;
            }
            bool bIsImmediatlyLoadable;
            _dicIsImmediatlyLoadable.TryGetValue(url, out bIsImmediatlyLoadable);
            return bIsImmediatlyLoadable;
        }
        #region Urls

        /// <summary>
        /// Starts empty with capacity 0; the setter may replace it with null, which ToString
        /// reports as a count of 0.
        /// </summary>
        List<ModelUrl> _Urls = new List<ModelUrl>(0);
        public List<ModelUrl> Urls {
            get {
                return _Urls;
            }
            set {
                _Urls = value;
            }
        }

        #endregion
        #region Position in Segmentfile_Blocks

        public BlockIdx BlockIdx { get; set; }

        #endregion

        public float CameraDistance { get; set; }

        #region IModelBox

        /// <summary>
        /// The getter returns this block; the setter copies only the two corners from the given
        /// box.
        /// </summary>
        public IModelBox Box {
            get {
                return this;
            }
            set {
                LowerLeft = value.LowerLeft;
                UpperRight = value.UpperRight;
            }
        }

        /// <summary>
        /// Minimum Vector of this CityPart's AABox
        /// </summary>
        public SlimMath.Vector3 LowerLeft { get; set; }

        /// <summary>
        /// Maximum Vector of this CityPart's AABox
        /// </summary>
        public SlimMath.Vector3 UpperRight { get; set; }

        #endregion
    }
}
