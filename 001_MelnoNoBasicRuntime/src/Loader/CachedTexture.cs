/*
 * Holds one shared texture together with its reference count and the geometry part that loaded it,
 * all kept in a single Triple. Equality, hashing and the text form all come from that triple.
 */
using System;
using Shared.Classes;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Loader;

namespace MelnoNo.BasicRuntime.Loader {
	class CachedTexture {


		readonly Triple<Texture2D, int, GeometryPart> trip;

		public CachedTexture(Texture2D t, int a, GeometryPart o) { trip = new Triple<Texture2D, int, GeometryPart>(t, a, o); }
		public override string ToString() { return trip.ToString(); }

		public override bool Equals(Object obj) { return Object.Equals(obj as CachedTexture == null ? null : ((CachedTexture)obj).trip, trip); }
		public override int GetHashCode() { return trip.GetHashCode(); }

		public Texture2D Texture2D {
			get { return trip.value1 as Texture2D; }
			set { trip.value1 = value; }
		}
		public Int32 RefCount {
			// Falls back to 0 when the stored value is not an Int32.
			get { return trip.value2 as Int32? ?? 0; }
			set { trip.value2 = value; }
		}
		public GeometryPart GeometryPart {
			get { return trip.value3 as GeometryPart; }
		}
		/// <summary>
		/// Returns int.MinValue when no part is attached, and otherwise the variant of the part's
		/// raster.
		/// </summary>
		public int TextureVariant {
			get {
				if(GeometryPart == null) {
					return int.MinValue;
				}
				return GeometryPart.Parent.TextureVariant;
			}
		}
	}
}
