using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Shared.Classes;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Utils;

using System.IO;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Properties;

namespace MelnoNo.BasicRuntime.Overlays.Import
{
	/// <summary>
	/// Base for file readers. Read checks the extension against SupportedExtensions, records device
	/// texture limits, then delegates to the subclass.
	/// </summary>
	public abstract class AbstractReader : IDisposable
	{
		/// <summary>
		/// The result of this reader's ImportGeoreferenced parameter setting
		/// </summary>
		public virtual bool FoundOffset { get; protected set; }
		/// <summary>
		/// If any, and if found, the offset data that has been processed to a Vector3 data format
		/// </summary>
		public virtual Location Offset { get; protected set; }

		protected bool RequiresPower2;
		protected bool RequiresSquareOnly;
		protected IOverlayFactory _overlayFactory;

		protected AbstractReader(MelnoNo.BasicRuntime.CCF.CityModel model, BasicRuntime runtime)
		{
			this._overlayFactory = model.OverlayManager;
		}
		
		/// <summary>
		/// If true, the model will respect any georeferencing present during the loading process, otherwise any location/offset data is ignored completely
		/// </summary>
		public bool ImportGeoreferenced { get; set; }

		/// <summary>
		/// If true, any entries inside a group are going to be imported as local geometry. Textures will be loaded from the same directory.
		/// </summary>
		public bool ExplodeGroups { get; set; }

		/// <summary>
		/// Pixeldistance indicating the resolution of the resulting texture(s). Lower is higher, adjust if texture too blurry.
		/// </summary>
		public float TextureResolution = 10;

		/// <summary>
		/// Calls correct import functions depending on supported extensions
		/// </summary>
		/// <remarks>Implementors of this method should check if the specified extension is supported
		/// Throws exception, if the extension currently used is not supported</remarks>
		/// <param name="strExt">The file extention as string, includes '.'</param>
		/// <returns>true, if this extension / file type is supported by this class, and thus handled
		/// else false</returns>
		internal bool SupportsExtension(string strExt)
		{
			if (SupportedExtensions != null)
			{
				foreach (string s in SupportedExtensions)
				{
					// The match ignores case, so ".OBJ" and ".obj" select the same reader. The
					// extension must include the dot, as Path.GetExtension returns it.
					if (s.Equals(strExt, StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Extensions supported by this overlayreader; should return an empty atom RO collection when not supporting any extensions
		/// </summary>
		internal protected abstract ReadOnlyCollection<string> SupportedExtensions { get; }

		public abstract void Dispose();

		internal OverlayImportInfo Read(GraphicsDevice dxDevice, string strFilename)
		{
			OverlayImportInfo info = new OverlayImportInfo();

			info.Reader = this;

			// These must be set before the subclass Read, because LoadTextures relies on them when
			// sizing textures.
			this.RequiresPower2 = dxDevice.GraphicsDeviceCapabilities.TextureCapabilities.RequiresPower2;
			this.RequiresSquareOnly = dxDevice.GraphicsDeviceCapabilities.TextureCapabilities.RequiresSquareOnly;

			string strExt = Path.GetExtension(strFilename);
			// open right reader, or throw exception if no reader fits
			if (this.SupportsExtension(strExt))
			{
				Read(dxDevice, strFilename, info);
			}
			else
			{
				throw new Exception(Resources.strUnsupportedExtension + " " + strExt);
			}

			return info; 
		}
		protected abstract void Read(GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info);

		#region textures
		protected void LoadTextures(OverlayPrototype proto, bool strTextureIsTemporaryFile, FuncIn<object> errorCallBack) 
		{
			// prepopulated by texture scaling
			var queueParams = new TextureCreationParameters?[proto.TexturePool.LoadedTextures.Count];

			#region texture resolution
			// A zero or negative TextureResolution skips all scaling, so every texture is queued
			// with default parameters.
			if (TextureResolution > 0)
			{
				// sort geometry by texture
				var textureParts = new List<OverlayGeometryPart>[proto.TexturePool.LoadedTextures.Count];
				foreach (KeyValuePair<OverlayPrototype.IdxBuf, List<OverlayGeometryPart>> kvp in proto.Parts)
				{
					List<OverlayGeometryPart> parts = kvp.Value;

					foreach (OverlayGeometryPart p in parts)
					{
						if (p.TextureIndex > -1)
						{
							if (textureParts[p.TextureIndex] == null)
							{
								textureParts[p.TextureIndex] = new List<OverlayGeometryPart>();
							}
							textureParts[p.TextureIndex].Add(p);
						}
					}
				}
				// sorted, now package some hint stuff for each group of parts per texture
				foreach (List<OverlayGeometryPart> parts in textureParts)
				{
					if (parts == null) continue;
					// Every list holds parts of one texture, so the first part's index stands for
					// the group.
					var index = parts[0].TextureIndex;
					var loadedTex = proto.TexturePool.GetTextureInfo(index);

					if (loadedTex == null) 
					{
						continue;
					}

					// new Texturescaling calc -- pure texture has 0 dimensions in this case.
					var texHeight = loadedTex.Height;
					var texWidth = loadedTex.Width;

					// default => PointSprite
					queueParams[index] = TextureCreationParameters.Default;

					// do nothing if there is no texture
					// also ignore this one if its only used for alphatest
					if (texHeight > 0 && texWidth > 0 && !loadedTex.HasTextureOnlyAlphaTest)
					{
						var textureScaleHint = new TextureScaleHint();
						textureScaleHint.MaxResolution = float.MinValue;
						textureScaleHint.MinResolution = float.MaxValue;
						foreach (OverlayGeometryPart part in parts)
						{
							if (part.Type == PrimitiveType.TriangleList)
							{
								Pair<float> xrange, yrange;
								// quads filter, texturesheight/texturecolumns
								// calculate resolution
								part.CalculateTextureResolution(texWidth, texHeight, out xrange, out yrange);
								// A negative resolution marks a part whose texture coordinates
								// wrap. Its ranges feed WrapCount, and the absolute value is used
								// as its resolution.
								if (part.TextureResolution < 0)
								{
									// wrapping: interval in pixels = q[x2/y2] - q[x1/y1]
									var q_x1 = xrange.value1;
									var q_y1 = xrange.value2;
									var q_x2 = yrange.value1;
									var q_y2 = yrange.value2;

									float surfaceWrappings = 0;

									float widthWrap = 1;
									float heightWrap = 1;

									// Only spans beyond one texture width count. For example, a u
									// span of 3.5 gives widthWrap 3.5; with a v span of 1 the part
									// adds 3.5 wraps.
									if (q_x2 - q_x1 > 1)
									{
										widthWrap += (q_x2 - q_x1 - 1);
									}
									if (q_y2 - q_y1 > 1)
									{
										heightWrap += (q_y2 - q_y1 - 1);
									}

									// if there is any windowing going on update surfaceWrappings
									if (widthWrap != 1 || heightWrap != 1)
									{
										surfaceWrappings += widthWrap * heightWrap;
									}

									textureScaleHint.WrapCount += surfaceWrappings;
								}

								float resolution = Math.Abs(part.TextureResolution);
								if (resolution > textureScaleHint.MaxResolution)
								{
									textureScaleHint.MaxResolution = resolution;
								}
								if (resolution < textureScaleHint.MinResolution)
								{
									textureScaleHint.MinResolution = resolution;
								}
								textureScaleHint.SumAreaQCM += part.Area_qcm;
							}
						}
						// average of the resolution, weighted by contained geometry's area multiplied by their resolutions, sum it up
						foreach (OverlayGeometryPart part in parts)
						{
							if (part.Type == PrimitiveType.TriangleList)
							{
								// If every triangle part has zero area, SumAreaQCM is zero and the
								// weight is not a finite number.
								double weight = (part.Area_qcm) / textureScaleHint.SumAreaQCM;
								textureScaleHint.AvgResolution += Math.Abs((float)(weight * part.TextureResolution));
							}
						}
						// clamp the resolutions if all setup correctly to geom area
						// new texture calc. aim_resolution has different meaning now
						// (desired resolution in pixels as single return value)
						if (textureScaleHint.AvgResolution != 0)
						{
							float aimResolution = TextureScaleHelper.GetAimResolutionFromScaleHint(TextureResolution, textureScaleHint);

							int iWidth, iHeight;
							TextureScaleHelper.GetResolutionDimensions(textureScaleHint.AvgResolution, aimResolution, texWidth, texHeight, out iWidth, out iHeight);

							// new texture calc. resolution now tells us how smooth the texture is 
							TextureCreationParameters p = TextureCreationParameters.Default;
							// trim high res surrounding that is not used because NPOT ensure
							if (iWidth != texWidth && iHeight != texHeight) 
							{
								// special case resolution only toggles texture padding mode to border
								if (iWidth < texWidth)
								{
									p.Width = iWidth;
								}
								else
								{
									// A zero width or height is kept in the parameters when the
									// computed size is not smaller than the source.
									p.Width = 0;
								}
								if (iHeight < texHeight)
								{
									p.Height = iHeight;
								}
								else
								{
									p.Height = 0;
								}

								// backfire for wrongly chosen 0 = auto aim (or rather missing otherwise
								if (RequiresSquareOnly)
								{
									// Square-only devices get the larger of the two sizes on both
									// axes.
									p.Height = p.Width = Math.Max(p.Height, p.Width);
								}
								else if (RequiresPower2)
								{
									// snap w/h to enforce power2 in order for mipmaps to work
									if (p.Height != 0 && p.Height != iHeight || p.Width != 0 && p.Width != iWidth)
									{
										// balanced
										sbyte mode = 0;
										// Mode 0 rounds to the nearer power of two. A size of 0
										// becomes 1 here.
										p.Height = TextureScaleHelper.FindPowerOfTwo(p.Height, mode);
										p.Width = TextureScaleHelper.FindPowerOfTwo(p.Width, mode);
									}
								}
							}
							queueParams[index] = p;
						}
					}
				}
			}
			#endregion
			// send 'em to queue
			foreach (var kvp in proto.TexturePool.LoadedTextures)
			{
				if (kvp == null) continue;

				// Textures skipped above, or without usable size, load with default parameters.
				TextureCreationParameters p = queueParams[kvp.Index] ?? TextureCreationParameters.Default;
				OverlayTexturePool.QueueLoadTexture(
						proto, kvp, 
						p, 
						strTextureIsTemporaryFile, 
						new Pair<FuncIn<object>,object>(errorCallBack, kvp.TextureFile), 
						true);
			}
		}
		#endregion

		protected OverlayPrototype CreatePrototype(
			string strName, Overlay.OverlayRenderType textured, params OverlayGeometryBuffer[] overlayGeometryBuffers)
		{
			// The prototype is always created as Textured, whatever the textured argument says.
			OverlayPrototype proto = new OverlayPrototype(strName, Overlay.OverlayRenderType.Textured);
			foreach (OverlayGeometryBuffer buf in overlayGeometryBuffers)
			{
				// Buffer ids must be unique; a duplicate id makes the dictionary Add throw.
				proto.Buffers.Add(buf.Id, buf);
			}
			return proto;
		}


		#region texture scaling
		private class TextureScaleHint
		{
			/// <summary>
			/// maximum observed resolution
			/// </summary>
			public float MaxResolution;
			/// <summary>
			/// minimum observed resolution
			/// </summary>
			public float MinResolution;
			/// <summary>
			/// optimal resolution as calculated by aggregating the resolution of each single non-zero resolution part,
			/// weighted by the part's surface area.
			/// </summary>
			public float AvgResolution;
			/// <summary>
			/// quad meter quad centimeter
			/// </summary>
			public float SumAreaQCM;
			/// <summary>
			/// how often is the texture referenced?
			/// </summary>
			public int SurfaceReferenceCount;
			/// <summary>
			/// how often is this texture referenced by buildingpart?
			/// </summary>
			public int BuildingReferenceCount;
			/// <summary>
			/// how often do the referencing surfaces wrap this texture?
			/// </summary>
			public float WrapCount;
		}

		/// <summary>
		/// these functions shouldn't have made it out of temp
		/// </summary>
		private static class TextureScaleHelper
		{
			/// <summary>
			/// Fudges the requested resolution at runtime based on important information stored in the hint instance
			/// </summary>
			/// <param name="old_aimResolution"></param>
			/// <param name="textureScaleHint"></param>
			/// <returns></returns>
			public static float GetAimResolutionFromScaleHint(float old_aimResolution, TextureScaleHint textureScaleHint)
			{
				float aimResolution = old_aimResolution;

				if (textureScaleHint == null)
				{
					return aimResolution;
				}

				if (textureScaleHint.WrapCount > 2)
				{
					// very messy function used to adjust for surface wrapping and the like
					double logWrap;
					// Above 100 wraps the divisor is capped at 5, so the aim can drop at most to a
					// fifth of the original.
					if (textureScaleHint.WrapCount > 100)
					{
						// avoid diminishing floats
						logWrap = 5;
					}
					else
					{
						logWrap = Math.Sqrt(textureScaleHint.WrapCount);
					}
					double scaledAimResolution = (aimResolution / logWrap);
					// The aim may shrink with wrapping but never below min(0.1, original). For
					// example, 10 with 16 wraps becomes 10 / 4 = 2.5.
					aimResolution = (float)Math.Max(Math.Min(0.1, aimResolution), scaledAimResolution);
				}

				return aimResolution;
			}

			public static float GetResolutionDimensions(float textureRes, float aimResolution, int width, int height, out int iWidth, out int iHeight)
			{
				float x = GetResolutionDimensions_helper(textureRes, aimResolution, width, out iWidth);
				float y = GetResolutionDimensions_helper(textureRes, aimResolution, height, out iHeight);

				return (x + y) / 2;
			}
			/// <summary>
			/// Calculates desired resolution for textures in pixels, and also out parameter is the adjusted pixel value for the dimension
			/// </summary>
			/// <param name="textureRes">resolution of the texture in pixels</param>
			/// <param name="aimResolution">resolution after initial calculation in pixels, roughly the same as textureRes</param>
			/// <param name="pixels">Original size of the texture in this dimension</param>
			/// <param name="iPixels">adjusted size</param>
			/// <returns>returns aim resolution in pixels</returns>
			static float GetResolutionDimensions_helper(float textureRes, float aimResolution, int pixels, out int iPixels)
			{
				// Nearest power of two, used only when textureRes is zero.
				int bottomRes = FindPowerOfTwo(pixels, 0);

				// bail out if emptyarse texture or somesuch -- doesn't really matter, but lets dodge div by zero
				if (textureRes == 0)
				{
					iPixels = bottomRes;
					return 0;
				}

				// bound to the next power of two
				int lower = FindPowerOfTwo(pixels, 1);

				// on texturesize change, the resolution of each single pixel changes as well
				// first get the multiplicator for the new texture size based on its power of two -ness
				double lowScale = (double)lower / (double)pixels;

				// now get the new resolution for the texture size
				double lowRes = (textureRes / lowScale);

				// now, starting with the lower texture size, see if each texture tiles'ey
				// resolution is stronger than aim for the texture in question
				// if it is, lower the texture size one step, and if that ones *even better*,
				// then use that one instead until it isn't better anymore, but still better than
				// the minimum of 0.1

				int searchEnd = lower;
				double searchResult = lowRes;

				int result = lower;
				double resultRes = searchResult;

				double distance = Math.Abs(aimResolution - searchResult);

				// Each halving of the size doubles the per-pixel resolution. The nearest result to
				// the aim is kept, and the search stops once it reaches the aim.
				while (searchResult < aimResolution)
				{
					// 8 is the minimum res for pow2 textures, any less than that and it's not pow2 anymore
					if (result < 8) break;
					// possible result
					searchEnd /= 2;
					searchResult *= 2;

					double currentDistance = Math.Abs(aimResolution - searchResult);
					if (currentDistance < distance)
					{
						result = searchEnd;
						resultRes = searchResult;
						distance = currentDistance;
					}
				}

				iPixels = result;
				return (float)resultRes;
			}

			/// <summary>
			///	nValue: The value to choose the next power of two from<br/>
			///	mode: more, less, nearest
			/// </summary>
			/// <param name="nValue"></param>
			/// <param name="mode"></param>
			/// <returns></returns>
			internal static int FindPowerOfTwo(int nValue, sbyte mode)
			{
				if (nValue == 0) return 1;

				int p = 1;
				int temp = nValue;

				// Ends with p at twice the highest set bit. For example, 300 gives p 512, and 256
				// gives p 512.
				while (nValue > 0)
				{
					nValue >>= 1;
					p <<= 1;
				}

				// might be exact match anyways
				if (temp * 2 == p) return temp;

				switch (mode)
				{
					case 1:
						return p;
					case -1:
						return p >> 1;
					case 0:
						// balanced
						int less = p >> 1;
						// Ties go to the larger power. For example, 384 is 128 from both 256 and
						// 512, so it returns 512.
						if ((temp - less) < (p - temp))
						{
							return less;
						}
						else return p;
				}

				// possible, but unusual case
				return 0;
			}
		}
		#endregion

	}
}
