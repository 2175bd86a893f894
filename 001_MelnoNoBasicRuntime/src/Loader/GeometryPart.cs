/*
 * Describes one drawable range of a raster's index data, with its primitive type and vertex range,
 * together with the texture it draws with. One of the Init methods fills the geometry fields from
 * a source record. LoadTexture then hashes the texture's bytes in the file and either borrows an
 * already loaded CachedTexture with that hash from the ITextureCache or loads a new one, counting
 * references, while DisposeTexture gives a reference back. UpdateLoadedMipChain reloads an
 * attached texture at a different size and swaps it in place. Texture fields are guarded by a
 * monitor on LockObject, which parts sharing a texture end up sharing.
 */
using log4net;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Utils;
using Shared;
using Shared.Auth;
using Shared.CCF3;
using Shared.Classes;
using Shared.MemoryMapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using BasicRuntime = MelnoNo.BasicRuntime.BasicRuntime;

namespace MelnoNo.BasicRuntime.Loader {
	internal class GeometryPart {
		/// <summary>
		/// The purpose a part's texture lock was taken for. LockTexture and TryGetLockedTexture
		/// store it in LockedReason, and ReleaseTextureLock resets it to NotLocked.
		/// </summary>
		public enum LockReason {
			NotLocked,
			Rendering,
			Loading,
			Loading2,
			Disposing,
			MIP1,
			MIP2,
			VariantSwitch,
			// a part locked for no recorded reason; the renderer waits for it like a MIP lock
			Undefined,
		}
		public readonly AbstractRaster Parent;
		#region Static-Part

		/// <summary>
		/// Counter that gives each new part, clones included, its own _iInstance number.
		/// </summary>
		static int NextInstance = 0;
		int _iInstance;

		/// <summary>
		/// Sentinel for a part without a texture; Init_3 sets it when texture coordinates are
		/// absent.
		/// </summary>
		internal static int NoTextureIndex = -1;
		/// <summary>
		/// Sentinel used when the source record has no material index.
		/// </summary>
		internal static int NoMaterialIndex = -1;

		#endregion
		#region Properties
		float _alpha;


		public Shared.Classes.Tools.Enum<ObjectTypeBits> ObjectTypeBits { get; private set; }
		public Shared.Classes.Tools.Enum<PrimitiveBitMask> PrimitiveBits { get; private set; }
		public PrimitiveType PrimitiveType { get; private set; }

		public int FaceCount { get; private set; }
		public int MinIndex { get; private set; }
		public int NumVertices { get; private set; }

		public int StartIndex { get; internal set; }

		public int TextureIndex { get; private set; }
		public int MaterialIndex { get; set; }
		public float Alpha { get { return _alpha; } internal set { _alpha = value; } }

		/// <summary>
		/// Byte offset and length of this part's texture within the texture file; a size of 0 makes
		/// LoadTexture return false without loading.
		/// </summary>
		int TextureOffset { get; set; }
		int TextureSize { get; set; }
		/// <summary>
		/// MD5 of the texture's bytes as a string, the key under which the texture cache stores
		/// shared CachedTexture instances; null makes LoadTexture compute it again.
		/// </summary>
		string TextureHash { get; set; }
		public bool Textured { get; set; }
		public bool TexturedHasAlpha { get; set; }
		public bool TexturedOnlyAlphaTest { get; set; }
		/// <summary>
		/// Shared with every part that loaded the same hash; its RefCount counts those parts,
		/// filtered sub-parts included.
		/// </summary>
		CachedTexture Texture;
		/// <summary>
		/// Full size, either reported by DDSUtil or taken from the decoded texture, compared with
		/// the loaded size to decide whether a shared texture is reloaded.
		/// </summary>
		int TextureWidthFull, TextureHeightFull;
		/// <summary>
		/// Size of the texture actually created by the last load.
		/// </summary>
		int TextureWidthLoaded, TextureHeightLoaded;
		/// <summary>
		/// Parent.MaxTextureDimension at the last load; a different current value makes
		/// UpdateLoadedMipChain reload.
		/// </summary>
		int TextureLastMaxDimension = 0;
		/// <summary>
		/// Resolved path the texture was read from: the raster's texture file or the target of its
		/// .lnk shortcut. Null makes the next load resolve it again.
		/// </summary>
		string TextureLoadingPath = null;

		public bool TextureLoaded { get { return Texture != null; } }

		public int Variant { get { return Parent.Variant; } }
		/// <summary>
		/// Monitor guarding the texture fields. It starts as this part, a clone shares it, and
		/// LoadTexture replaces it with the owning part's monitor when it borrows a cached texture.
		/// </summary>
		object LockObject = null;



		/// <summary>
		/// Parts that draw with this part's texture, each holding the same CachedTexture and one
		/// reference in it.
		/// </summary>
		List<GeometryPart> FilteredSubParts { get; set; }

		/// <summary>
		/// Starts with no texture, no material, full opacity and an empty index range; LockObject
		/// is this part until it is shared.
		/// </summary>
		internal GeometryPart(AbstractRaster parent) {
			LockObject = this;
			Parent = parent;
			NumVertices = 0; FaceCount = 0; StartIndex = 0;
			TextureIndex = NoTextureIndex;
			MaterialIndex = NoMaterialIndex;
			Alpha = 1.0f;
			_iInstance = NextInstance++;
		}

		public LockReason LockedReason { get; private set; }
		/// <summary>
		/// Copies every geometry and texture field. The copy shares LockObject and the
		/// CachedTexture reference without adding to RefCount, and it gets deep copies of the
		/// sub-parts. LoadTexture stores such a copy as a cached texture's owner, so later
		/// borrowers lock the same monitor as this part.
		/// </summary>
		internal GeometryPart Clone() {
			GeometryPart result = new GeometryPart(Parent);
			result.LockObject = LockObject;
			result.ObjectTypeBits = new Shared.Classes.Tools.Enum<ObjectTypeBits>(ObjectTypeBits);
			result.PrimitiveBits = new Shared.Classes.Tools.Enum<PrimitiveBitMask>(PrimitiveBits);
			result.PrimitiveType = PrimitiveType;

			result.FaceCount = FaceCount;
			result.MinIndex = MinIndex;
			result.NumVertices = NumVertices;
			result.StartIndex = StartIndex;

			result.TextureIndex = TextureIndex;
			result.MaterialIndex = MaterialIndex;
			result.Alpha = Alpha;
			result.TextureWidthFull = TextureWidthFull;
			result.TextureHeightFull = TextureHeightFull;
			result.TextureLastMaxDimension = TextureLastMaxDimension;
			result.TextureLoadingPath = TextureLoadingPath;

			result.TextureOffset = TextureOffset;
			result.TextureSize = TextureSize;
			result.Texture = Texture;
			result.TextureHash = TextureHash;
			result.Textured = Textured;
			result.TexturedHasAlpha = TexturedHasAlpha;
			result.TexturedOnlyAlphaTest = TexturedOnlyAlphaTest;
			if (FilteredSubParts != null) {
				result.FilteredSubParts = new List<GeometryPart>(FilteredSubParts.Count);
				foreach (var child in FilteredSubParts) {
					result.FilteredSubParts.Add(child.Clone());
				}
			}

			return result;
		}
		/// <summary>
		/// Concatenates the parent's variant and the texture's variant; nothing is appended when no
		/// texture is attached.
		/// </summary>
		public override string ToString() {
			return Parent.TextureVariant.ToString() + (Texture != null ? Texture.TextureVariant.ToString() : "");
		}
		/// <summary>
		/// Fills the fields from an XML part record: vertices and bone weights are always set,
		/// texture coordinates and index only when the record is textured, and the type is always a
		/// triangle list.
		/// </summary>
		internal void Init_2(Shared.XML.CCGGeometryPart part) {
			ObjectTypeBits = new Shared.Classes.Tools.Enum<ObjectTypeBits>();
			ObjectTypeBits.Add(Shared.CCF3.ObjectTypeBits.LayerNoColorsS);
			PrimitiveBits = new Shared.Classes.Tools.Enum<PrimitiveBitMask>();
			PrimitiveBits.Add(PrimitiveBitMask.Vertices);
			if (part.Textured == true) {
				PrimitiveBits.Add(PrimitiveBitMask.TextureCoords);
				PrimitiveBits.Add(PrimitiveBitMask.TextureIndex);
				Textured = true;
			}
			PrimitiveBits.Add(PrimitiveBitMask.BoneIndezesAndWeights1);
			PrimitiveType = PrimitiveType.TriangleList;
			if (Textured == true) {
				// checked makes an offset or size beyond the int range throw OverflowException
				// instead of wrapping.
				TextureOffset = checked((int)part.TextureOffset);
				TextureSize = checked((int)part.TextureSize);
			}
			TextureIndex = NoTextureIndex;
			StartIndex = part.StartIndex;
			FaceCount = part.FaceCount;
			MinIndex = part.MinIndex;
			NumVertices = part.NumVertices;
		}

		/// <summary>
		/// Fills the fields from a primitive list element, taking its bit mask as it is.
		/// </summary>
		internal void Init_3(Shared.CCF3.CCG.SegmentListElement.PrimitiveListElement part) {
			ObjectTypeBits = new Shared.Classes.Tools.Enum<ObjectTypeBits>(part.PrimitiveType);
			ObjectTypeBits.Add(Shared.CCF3.ObjectTypeBits.LayerNoColorsS);
			PrimitiveBits = part.PrimitiveBitMask;

			// The first matching bit in this order decides the type. For example, a mask with both
			// TriangleStrip and Line set gives TriangleStrip, and a mask with no primitive bit
			// throws.
			if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.Triangle)) {
				PrimitiveType = PrimitiveType.TriangleList;
			} else if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.Triangle)) {
				PrimitiveType = PrimitiveType.TriangleList;
			} else if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.TriangleStrip)) {
				PrimitiveType = PrimitiveType.TriangleStrip;
			} else if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.TriangleFan)) {
				PrimitiveType = PrimitiveType.TriangleFan;
			} else if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.LineStrip)) {
				PrimitiveType = PrimitiveType.LineStrip;
			} else if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.Line)) {
				PrimitiveType = PrimitiveType.LineList;
			} else if (PrimitiveBits.IsTypeSet(PrimitiveBitMask.Point)) {
				PrimitiveType = PrimitiveType.PointList;
			} else {
				throw new Exception("No PrimitiveType is set");
			}


			Textured = PrimitiveBits.IsTypeSet(PrimitiveBitMask.TextureCoords);
			if (Textured) {
				// Reading .Value throws InvalidOperationException when a textured element has no
				// texture index.
				TextureIndex = part.TextureIndex.Value;
				TexturedHasAlpha = PrimitiveBits.IsTypeSet(PrimitiveBitMask.TextureHasTransparentParts);
				TexturedOnlyAlphaTest = PrimitiveBits.IsTypeSet(PrimitiveBitMask.TextureOnlyAlphaTest);
			} else {
				TextureIndex = NoTextureIndex;
			}
			// A missing material index falls back to NoMaterialIndex, and a missing opacity to
			// fully opaque.
			MaterialIndex = part.MaterialIndex.HasValue ? part.MaterialIndex.Value : NoMaterialIndex;
			Alpha = part.Opacity.HasValue ? part.Opacity.Value : 1.0f;
			StartIndex = part.StartIndex;
			FaceCount = part.PrimitiveCount;
			MinIndex = part.MinIndex;
			NumVertices = part.NumVertices;
		}
		/// <summary>
		/// Fills the fields for a tile element: always a textured triangle list whose texture comes
		/// from the tile, with TextureIndex 0.
		/// </summary>
		internal void Init_3(Shared.CCF3.CCG.TileListElement part) {
			ObjectTypeBits = new Shared.Classes.Tools.Enum<ObjectTypeBits>();
			ObjectTypeBits.Add(Shared.CCF3.ObjectTypeBits.Polygon | Shared.CCF3.ObjectTypeBits.Surface);
			PrimitiveBits = new Shared.Classes.Tools.Enum<PrimitiveBitMask>();
			PrimitiveBits.Add(PrimitiveBitMask.TextureCoords);
			PrimitiveBits.Add(PrimitiveBitMask.TextureFromTile);
			PrimitiveType = PrimitiveType.TriangleList;
			PrimitiveBits.Add(PrimitiveBitMask.Vertices);
			PrimitiveBits.Add(PrimitiveBitMask.BoneIndezesAndWeights1);
			Textured = PrimitiveBits.IsTypeSet(PrimitiveBitMask.TextureCoords);
			TextureIndex = 0;
			StartIndex = part.StartIndex;
			FaceCount = part.PrimitiveCount;
			MinIndex = part.MinIndex;
			NumVertices = part.NumVertices;
		}

		#endregion

		#region TextureStuff
		/// <summary>
		/// Points the part at a new byte range under a VariantSwitch lock and clears the resolved
		/// path; the attached texture and hash stay as they are. UpdateLoadedMipChain compares
		/// offset and size before and after its load, so a change here during a reload makes it
		/// drop the new texture.
		/// </summary>
		public void SetTexturePositionInFile(int offset, int size, ITextureCache textureCache) {
			object lockObject = null;
			try {
				lockObject = LockTexture(LockReason.VariantSwitch);

				TextureLoadingPath = null;
				TextureOffset = offset;
				TextureSize = size;
			} finally {
				if (lockObject != null) {
					ReleaseTextureLock(lockObject);
				}
			}
		}


		/// <summary>
		/// Gives back this part's reference and disposes the texture when that was the last one.
		/// </summary>
		internal void DisposeTexture(ITextureCache textureCache) {
			DisposeTexture(textureCache, false, false);
		}
		/// <summary>
		/// Takes the cache lock before the part lock, the same order as LoadTexture and
		/// UpdateLoadedMipChain.
		/// </summary>
		internal void DisposeTexture(ITextureCache textureCache, bool bKeepZeroReferencedTexturesAlive, bool bClearTextureHash = false) {
			lock (textureCache.TextureCacheLockObj) {
				object lockObject = LockTexture(LockReason.Disposing);
				try {
					if (Texture != null) {
						var texture = Texture;
						// The part is detached first; the cache entry is then found by hash rather
						// than through the detached reference.
						Texture = null;
						CachedTexture tileTexture;
						if (textureCache.TryGetLoadedTextureByHash(TextureHash, out tileTexture)) {
							// Example: a texture shared by three parts reaches 0 only on the third
							// call, and only then is it freed or kept alive.
							if (--tileTexture.RefCount <= 0) {
								if (!bKeepZeroReferencedTexturesAlive) {
									if (texture.Texture2D != null) {
										// UpdateLoadedMipChain also disposes textures while
										// locking them, and the IsDisposed check avoids a second
										// dispose.
										lock (texture.Texture2D) {
											if (!texture.Texture2D.IsDisposed) {
												texture.Texture2D.Dispose();
											}
										}
										texture.Texture2D = null;
									}
									textureCache.RemoveLoadedTextureByHash(TextureHash);
								} else {
									// With keep-alive set, the entry stays in the cache with a
									// count of zero and its hash is recorded under the parent's
									// block.
									textureCache.AddZeroTextureHashToBlock(Parent.BlockIdx, TextureHash);
								}
							}

						}
					}
					// Clearing the hash makes the next LoadTexture hash the file bytes again.
					if (bClearTextureHash) {
						this.TextureHash = null;
					}
				} finally {
					ReleaseTextureLock(lockObject);
				}
			}
		}
		/// <summary>
		/// Blocks until the part's monitor is held and returns the object actually locked, which
		/// the caller must pass to ReleaseTextureLock. If LoadTexture replaced LockObject while
		/// this thread waited, the stale monitor is left and the new one is locked instead.
		/// </summary>
		private object LockTexture(LockReason reason) {
			var tmpLockObject = LockObject;
			Monitor.Enter(tmpLockObject);
			this.LockedReason = reason;
			if (tmpLockObject != LockObject) {
				Monitor.Exit(tmpLockObject);
				return LockTexture(reason);
			}
			return tmpLockObject;
		}
		/// <summary>
		/// Non-blocking form: returns null, with a null texture, when another thread holds the
		/// lock. Otherwise the caller owns the returned lock object and gets the Texture2D, or null
		/// when no texture is attached or it was already disposed.
		/// </summary>
		internal object TryGetLockedTexture(out Texture texture, LockReason reason) {
			var tmpLockObject = LockObject;
			if (Monitor.TryEnter(tmpLockObject)) {
				this.LockedReason = reason;
				if (tmpLockObject != LockObject) {
					Monitor.Exit(tmpLockObject);
					return TryGetLockedTexture(out texture, reason);
				}
				if (Texture != null) {
					if (Texture.Texture2D.IsDisposed) {
						texture = null;
					} else {
						texture = Texture.Texture2D;
					}
				} else {
					texture = null;
				}
				return tmpLockObject;
			} else {
				texture = null;
				return null;
			}
		}
		/// <summary>
		/// Must be given the object returned by the lock call, not LockObject, since LockObject may
		/// have changed meanwhile; LockedReason is cleared before the monitor is left.
		/// </summary>
		internal void ReleaseTextureLock(object objectToLock) {
			try {
				var reason = LockedReason;
				this.LockedReason = LockReason.NotLocked;
				Monitor.Exit(objectToLock);
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Returns true only when a new texture was loaded and swapped in. A reload happens when
		/// Parent.MaxTextureDimension changed since the last load, or when the texture is shared
		/// and both loaded sides differ from the full size.
		/// </summary>
		internal bool UpdateLoadedMipChain(GraphicsDevice dxDevice, ITextureCache textureCache, float textureScaleFactor) {
			var tileTexture = Texture;
			try {

				if (tileTexture == null) {
					return false;
				}
				var originalSQTexture = tileTexture.Texture2D;
				int maxDimension = Parent.MaxTextureDimension;
				int fullSize = Math.Max(TextureHeightFull, TextureWidthFull);
				if (TextureLastMaxDimension != maxDimension
					|| (tileTexture.RefCount > 1 && TextureWidthFull != TextureWidthLoaded && TextureHeightFull != TextureHeightLoaded)) {

					TextureLastMaxDimension = maxDimension;

					if (TextureLoadingPath == null) {
						GetTextureLoadingPath();
					}

					// The file is read without the part lock held. Only a snapshot of offset, size
					// and hash is taken under the lock, and that snapshot is checked again before
					// the swap.
					using (Stream imageStream = FileStreamFactory.GetNewFileStream(TextureLoadingPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
						// These locals shadow the properties of the same names; this. reads the
						// live values.
						Int32 TextureOffset, TextureSize;
						String TextureHash;
						object lockObject = LockTexture(LockReason.MIP1);
						try {
							TextureOffset = this.TextureOffset;
							TextureSize = this.TextureSize;
							TextureHash = this.TextureHash;
						} finally {
							ReleaseTextureLock(lockObject);
						}
						imageStream.Position = TextureOffset;
						if (tileTexture.RefCount > 1) { // entweder wird der Filter gewechselt (dann RefCount==1) oder es gibt mehr als einen Verweis auf die Textur. Dann kann ich die MipLevel nur ändern, wenn ich eine höhere Auflösung als die ursprüngliche lade. 
							// Example: a full size of 2048 and a maximum of 512 give 2048, so a
							// shared texture is loaded with a maximum no smaller than its full
							// size.
							maxDimension = (int)Math.Max(fullSize, maxDimension);
						}

						Texture2D texture = null;
							Stream tmpImageSream = imageStream;
							long origPos = imageStream.Position;
							int length = TextureSize;
						// DDSUtil.GetTexture is tried first and sets the full dimensions. When it
						// returns null, the fallback reads the DDS header for the mip count and
						// decodes through BasicRuntime.FromFile.
						texture = DDSUtil.GetTexture(
							imageStream, 
							ref length, 
							0, 
							maxDimension, 
							dxDevice, 
							out TextureWidthFull, out TextureHeightFull, textureScaleFactor);
						if (texture == null) {
							var ddsHeader = DDSUtil.GetHeader(tmpImageSream);
							var creationParameters = TextureCreationParameters.Default;
							if(ddsHeader != null) {
								creationParameters.MipLevels = ddsHeader.Value.dwMipMapCount;
							}
							texture = BasicRuntime.FromFile(dxDevice, tmpImageSream, length, creationParameters);


							if (tmpImageSream == imageStream) {
								// Wegen LOD-Beschleunigung jetzt hier im ImageStream abspeichern. BoundingBox aber trotzdem immer aus der original Texture holen. Diese ist in der MainMap.CCF gespeichert.
								TextureWidthFull = texture.Width;
								TextureHeightFull = texture.Height;
							}
						}
						TextureWidthLoaded = texture.Width;
						TextureHeightLoaded = texture.Height;



						bool bNeedToRestoreDevice = false;
						// The cache lock is taken before the part lock, as in LoadTexture and
						// DisposeTexture.
						Monitor.Enter(textureCache.TextureCacheLockObj);
						lockObject = LockTexture(LockReason.MIP2);
						try {

							// Each check below drops the new texture and returns false: the
							// texture was detached during the load, the file range or hash
							// changed, or the part belongs to a TIN tile whose variant is no
							// longer the cache's selected one. In that last case the part's
							// texture is released too and its hash cleared.
							if (Texture == null) {
								lock (texture) {
									texture.Dispose();
								}
								return false;
							}
							if (TextureOffset != this.TextureOffset
								|| TextureSize != this.TextureSize
								|| TextureHash != this.TextureHash) {
								lock (texture) {
									texture.Dispose();
								}
								return false;
							}
							if (Texture.TextureVariant != textureCache.SelectedTexture && Texture.GeometryPart.Parent is TINTile) {
								lock (texture) {
									texture.Dispose();
								}

								DisposeTexture(textureCache, false, true);
								return false;
							}
							// If device texture slot 0 still holds the old texture, the parent's
							// texture lock is taken and the slot cleared before the old texture is
							// disposed, and the new texture is bound there afterwards.
							var oldTexture = tileTexture.Texture2D;
							if (oldTexture != null) {
								lock (BasicRuntime.ResetDeviceLock) {
									if (dxDevice.Textures[0] == oldTexture) {
										bNeedToRestoreDevice = Parent.GetTextureLock();
										if (dxDevice.Textures[0] == oldTexture) {
											dxDevice.Textures[0] = null;
										} else {
											bNeedToRestoreDevice = Parent.ReleaseTextureLock();
										}
									}
								}
							}

							// Assigning on the shared CachedTexture swaps the texture for every
							// part that shares it.
							Texture.Texture2D = texture;
							if (oldTexture != null) {
								lock (oldTexture) {
									if (!oldTexture.IsDisposed) {
										oldTexture.Dispose();
									}
								}
							}
							if (bNeedToRestoreDevice) {
								lock (BasicRuntime.ResetDeviceLock) {
									dxDevice.Textures[0] = texture;
								}
							}
						} finally {
							if (bNeedToRestoreDevice) {
								Parent.ReleaseTextureLock();
							}
							ReleaseTextureLock(lockObject);
							Monitor.Exit(textureCache.TextureCacheLockObj);
						}
					}
					return true;
				}
			} catch (OutOfMemoryException) {
				throw;
			}
			return false;
		}

		/// <summary>
		/// Leaves TextureLoadingPath unchanged when neither the file nor a .lnk shortcut next to it
		/// resolves.
		/// </summary>
		private void GetTextureLoadingPath() {
			if (File.Exists(Parent.TextureFilename)) {
				TextureLoadingPath = Parent.TextureFilename;
			} else {
				string path = Shared.Classes.ShellLink.ResolveLink(Parent.TextureFilename + ".lnk");
				if (path != null) {
					TextureLoadingPath = path;
				}
			}
		}

		/// <summary>
		/// Returns false when a texture is already attached or the part has no texture bytes, and
		/// true after attaching one; bFromCache tells whether an already loaded texture was reused.
		/// </summary>
		internal bool LoadTexture(GraphicsDevice dxDevice, ITextureCache textureCache, float textureScaleFactor, float tileSize, float segmentSize, out bool bFromCache) {
			bFromCache = false;
			lock (textureCache.TextureCacheLockObj) {
				object lockObject = LockTexture(LockReason.Loading);
				try {
					var url = Parent.Url;
					if (Texture != null) {
						return false;
					}


					if (this.TextureSize == 0) {
						return false;
					}

					Stream imageStream = null;
					try {
						string path = TextureLoadingPath ?? Parent.TextureFilename;

						// The hash is looked up by (path, offset, size) first, so the file is
						// opened and hashed only once per byte range; after hashing, the stream is
						// rewound to the offset for the load below.
						if (this.TextureHash == null) {
							var triple = new Triple<string, long, long>(path, TextureOffset, TextureSize);

							string textureHash;
							if (!textureCache.TryGetCachedHash(triple, out textureHash)) {

								if (File.Exists(path)) {
									imageStream = FileStreamFactory.GetNewFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
								} else {
									string resolvedFile = Shared.Classes.ShellLink.ResolveLink(path + ".lnk");
									if (resolvedFile != null) {
										imageStream = FileStreamFactory.GetNewFileStream(resolvedFile, FileMode.Open, FileAccess.Read, FileShare.Read);
									} else {
										throw new FileNotFoundException(path + ".lnk");
									}
								}
								if (imageStream != null) {
									imageStream.Position = TextureOffset;
									textureHash = Shared.Classes.Tools.GetMD5HashAsString(new Shared.Classes.StreamPartOfStream(imageStream, this.TextureSize));
									textureCache.AddHashToCache(triple, textureHash);
									imageStream.Position = TextureOffset;
								}
							}
							this.TextureHash = textureHash;
						}

						CachedTexture tileTexture;
						// Reuses a loaded texture: the owning part is locked while its size, path
						// and file range are copied and the count is raised.
						if (textureCache.TryGetLoadedTextureByHash(this.TextureHash, out tileTexture)) {
							var oldPart = tileTexture.GeometryPart;
							object oldTileLockObject = null;
							try {
								oldTileLockObject = oldPart.LockTexture(LockReason.VariantSwitch);
								this.Texture = tileTexture;
								tileTexture.RefCount++;
								this.TextureWidthFull = oldPart.TextureWidthFull;
								this.TextureHeightFull = oldPart.TextureHeightFull;
								this.TextureLastMaxDimension = oldPart.TextureLastMaxDimension;
								this.TextureLoadingPath = oldPart.TextureLoadingPath;
								this.TextureOffset = oldPart.TextureOffset;
								this.TextureSize = oldPart.TextureSize;
								bFromCache = true;
							} finally {
								if (oldTileLockObject != null) {
									oldPart.ReleaseTextureLock(oldTileLockObject);
								}
							}
							if (bFromCache) {
								// ... und die Tile-Größe davon desöfteren zu laden...
								if (tileTexture.RefCount > 1) { // das MipChain komplett neu berechnen, falls mehrere Segmente dieselbe TileTexture haben, denn dann ist unklar welche Auflösung die beste ist. Unklar ist das ganze deshalb, da jede Segmenttexture nur als Einzelstück geladen wird...
									this.UpdateLoadedMipChain(dxDevice, textureCache, textureScaleFactor);
								}
								try {
								} finally {
									// Switching to the owner's monitor makes every part sharing
									// this texture lock the same object. The current lock is
									// released before the switch and the new one taken, so
									// lockObject still names a held monitor for the outer finally.
									if (LockObject != oldPart.LockObject) {
										ReleaseTextureLock(lockObject);
										LockObject = oldPart.LockObject;
										lockObject = LockTexture(LockReason.Loading2);
									}
								}
							}
						}
						// Fresh load at Parent.MaxTextureDimension with the same fallback as
						// UpdateLoadedMipChain. The result is cached under the hash with a count
						// of 1 and a clone of this part as owner.
						if (!bFromCache) {
							long origPos = this.TextureOffset;
							int length = this.TextureSize;
							int maxDimension = Parent.MaxTextureDimension;
							TextureLastMaxDimension = maxDimension;

							TextureLoadingPath = path;
							if (imageStream == null) {
								if (File.Exists(path)) {
									imageStream = FileStreamFactory.GetNewFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
								} else {
									string resolvedPath = Shared.Classes.ShellLink.ResolveLink(path + ".lnk");
									if (resolvedPath != null) {
										imageStream = FileStreamFactory.GetNewFileStream(resolvedPath, FileMode.Open, FileAccess.Read, FileShare.Read);
									} else {
										throw new FileNotFoundException(path + ".lnk");
									}
								}
								if (imageStream != null) {
									imageStream.Position = origPos;
								}
							}
							Stream stream4IO = imageStream;
							Texture2D texture = null;
							// The primary load holds BasicRuntime.ResetDeviceLock, the same lock
							// taken when the device's texture slot is changed.
							lock (BasicRuntime.ResetDeviceLock) {
								texture = DDSUtil.GetTexture(imageStream, ref length, 0, maxDimension, dxDevice, out TextureWidthFull, out TextureHeightFull, textureScaleFactor);
							}
							if (texture == null) {
								var ddsHeader = DDSUtil.GetHeader(stream4IO);
								var creationParameters = TextureCreationParameters.Default;
								if (ddsHeader != null) {
									creationParameters.MipLevels = ddsHeader.Value.dwMipMapCount;
								}
								texture = BasicRuntime.FromFile(dxDevice, stream4IO, length, creationParameters);

								if (stream4IO == imageStream) {
									// Wegen LOD-Beschleunigung jetzt hier im ImageStream abspeichern. Bounding-Box aber allgemein immer aus der original Texture holen.
									TextureWidthFull = texture.Width;
									TextureHeightFull = texture.Height;
								}
							}
							tileTexture = new CachedTexture(texture, 1, this.Clone());
							textureCache.AddLoadedTextureByHash(TextureHash, tileTexture);


							Texture = tileTexture;
						}
						// Sub-parts added before the load receive the texture here, one reference
						// each; AddFilteredSubPart covers those added later.
						if (FilteredSubParts != null) {
							foreach (var child in FilteredSubParts) {
								child.Texture = tileTexture;
								child.TextureHash = TextureHash;
								tileTexture.RefCount++;
							}
						}
					} finally {
						// The stream is disposed on every path, including when loading throws.
						if (imageStream != null) {
							imageStream.Dispose();
						}
					}


					return true;
				} finally {
					ReleaseTextureLock(lockObject);
				}
			}
		}
		#endregion
		#region FilteredSubParts
		/// <summary>
		/// Gives back one usage for each sub-part that holds a texture, then drops the list; the
		/// sub-parts' own Texture fields stay set.
		/// </summary>
		public void ResetFilteredSubParts(ITextureCache textureCache) {
			lock (textureCache.TextureCacheLockObj)
			lock (this) {
				if (FilteredSubParts != null) {
					lock (textureCache.TextureCacheLockObj) {
						foreach (var child in FilteredSubParts) {
							if (child.Texture != null) {
								textureCache.UpdateTextureUsage(child.TextureHash, -1);

							}
						}
					}
				}
				FilteredSubParts = null;
			}
		}
		/// <summary>
		/// A sub-part added after its parent's texture loaded shares it at once and adds one usage;
		/// otherwise LoadTexture hands it the texture later.
		/// </summary>
		public void AddFilteredSubPart(GeometryPart child, ITextureCache textureCache) {
			lock (textureCache.TextureCacheLockObj)
			lock (this) {
				if (FilteredSubParts == null) {
					FilteredSubParts = new List<GeometryPart>();
				}
				FilteredSubParts.Add(child);
				if (Texture != null) {
					lock (textureCache.TextureCacheLockObj) {
						child.Texture = Texture;
						child.TextureHash = TextureHash;
						textureCache.UpdateTextureUsage(TextureHash, 1);
					}
				}
			}
		}


		#endregion
	}
}
