/*
 * Holds one terrain tile as a single GeometryPart built from a tile list element. Its box spans
 * the block manager's tile footprint and the tile's own minimum-to-maximum height. A texture
 * change to a different variant clears _listUnloadedParts after the base texture update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Shared.CCF3.CCG;
using MelnoNo.BasicRuntime.Domain;
using SlimMath;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.CCF;
using Shared.Classes;
using MelnoNo.BasicRuntime.Geometry;

using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Loader
{
	/// <summary>
	/// Holds vertex and index data for a model part.
	/// </summary>
	internal class TINTile : AbstractRaster<LocalTileIdx, GlobalTileIdx>
	{
	    public BlockTileIdx BlockTileIdx { get; private set; }
	    private BoundingBox3D _GeometryBox;

        /// <summary>
        /// Tiles provide no material-sorted parts, and callers receive null.
        /// </summary>
        internal override IEnumerable<GeometryPart> GetPartsByMaterial()
        {
            return null;
        }

	    public override BoundingBox3D GeometryBox { get { return _GeometryBox; } }
		public TINTile(ModelUrl url, int iVariant, BlockTileIdx blockIdx, GlobalTileIdx globalIdx, BlockGeometry parent) : base(url, iVariant, blockIdx.LocalIdx, globalIdx, parent)
		{
            BlockTileIdx = blockIdx;
		}

        internal void Init_3(TileListElement ccgTile, BlockIdx blockIdx, BlockManager blockManager)
        {
            TextureFilename = null;

            VertexCount = 0;

            GeometryPart geom = new GeometryPart(this);
            geom.Init_3(ccgTile);
            FaceCount += geom.FaceCount;
            VertexCount += geom.NumVertices;
            // A tile always holds exactly this one main part.
            GeometryPartsMain = new List<GeometryPart>(1) { geom };


            Vector3 llf;
            Vector3 ruh;
            blockManager.GetTileRegion(IdxGlobal, out llf, out ruh);
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                // The box height uses the tile's stored heights. For example, heights 12 and 47
                // give a Y range of 12..47 when Y is up.
                llf.Y = ccgTile.MinHeight;
                ruh.Y = ccgTile.MaxHeight;
            }
            else
            {
                llf.Z = ccgTile.MinHeight;
                ruh.Z = ccgTile.MaxHeight;
            }

            _GeometryBox = new BoundingBox3D(llf, ruh);
        }


	    internal override bool SetTextureData(ModelUrl textureUrl, string strPathTexture, ITextureCache textureCache, bool bIsCCF3)
	    {
	        // Compared before the base call, so the check uses the variant that was in place
	        // beforehand.
	        bool bResetSubLists = TextureVariant != textureCache.SelectedTexture;

	        bool bRetVal = base.SetTextureData(textureUrl, strPathTexture, textureCache, bIsCCF3);
	        if (bResetSubLists)
	            _listUnloadedParts = null;
            
            return bRetVal;
	    }

        internal override IObjectId GetIObjectIdInstance(int iIndex, Location pos1, Location pos2, Location pos3)
        {
            // Builds a triangle ID with this tile's variant, URL and global index.
            return new TINTriangleId(iIndex, Variant, pos1, pos2, pos3, Url, IdxGlobal);
        }
	}
}
