/*
 * Holds per-picture panorama metadata and loads a panorama image into GPU textures. PictureMeta
 * carries file, position and orientation data and links neighbours within a route, and
 * SortByDateComparer orders pictures by date, then by index. PanoramaPicture.Activate cuts the
 * image into bitmaps no larger than the maximum texture size, applying gamma, brightness and
 * contrast. It then hands them to a background thread that turns them into textures and, for
 * non-full spheres, requests separate tile files through the manager. Each arriving tile replaces
 * its texture slot on a thread-pool thread, while Deactivate and Dispose clear the activated flag,
 * join the loader and free textures.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelnoNo.BasicRuntime.Lines;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.CCF3;
using Shared.Classes;
using Shared.MemoryMapping;
using Location=Shared.Classes.Location;
using Image=System.Drawing.Image;
using Bitmap=System.Drawing.Bitmap;
using Vector3=SlimMath.Vector3;
using Path = System.IO.Path;
using File = System.IO.File;
using SphereType = MelnoNo.BasicRuntime.Panorama.PanoramaMetaData.SphereType;
using MemoryMode = MelnoNo.BasicRuntime.Utils.MemoryUsageMode;

namespace MelnoNo.BasicRuntime.Panorama
{
	/// <summary>
	/// Timestamp and RouteNr default to -1, and a neighbour with RouteNr -1 can be linked
	/// regardless of this picture's route.
	/// </summary>
	public class PictureMeta
	{
		public  Int32  Index { get; set; }
		public  Int32  Timestamp = -1;
		public  Int32  RouteNr = -1;

		public  DateTime  Date;
		public  String    FileName;

		public  Double    PositionX;
		public  Double    PositionY;
		public  Double    PositionZ;

		public  Single    Yaw;
		public  Single    Pitch;
		public  Single    Roll;

		/// <summary>
		/// Copies only Index from p and leaves every other field at its default; ShallowCopy
		/// duplicates all fields.
		/// </summary>
		public PictureMeta ( PictureMeta p )
		{
			Index = p.Index;
			Timestamp = -1;
		}
	
		public PictureMeta ( Int32 index )
		{
			Index = index;
			Timestamp = -1;
		}

		/// <summary>
		/// MemberwiseClone also copies the neighbour references, so the copy points at the same
		/// neighbours until they are reset.
		/// </summary>
		public  PictureMeta  ShallowCopy ( Int32 newindex )
		{
			PictureMeta pm = (PictureMeta) MemberwiseClone();
			pm.Index = newindex;
			return pm;
		}
		
		public  PictureMeta  PrevNeighbour { get; set; }
		public  PictureMeta  NextNeighbour { get; set; }

		/// <summary>
		/// Links both ways unless rightNeighbour has a route other than -1 that differs from this
		/// one: routes 3 and 3 link, 3 and -1 link, 3 and 4 do not, and -1 with 4 does not.
		/// </summary>
		public  void  MaintainNeighbourHood ( PictureMeta rightNeighbour )
		{
			if ((rightNeighbour.RouteNr != -1) && (RouteNr != rightNeighbour.RouteNr))
			{
				// Don't link pictures of different routes!
				return;
			}
			NextNeighbour = rightNeighbour;
			NextNeighbour.PrevNeighbour = this;
		}

		/// <summary>
		/// Sets only this picture's links; unlike MaintainNeighbourHood it does not make prev or
		/// next point back.
		/// </summary>
		public  void  SetNeighbour ( PictureMeta prev, PictureMeta next )
		{
			PrevNeighbour = prev;
			NextNeighbour = next;
		}

		public override String  ToString()
		{
			return FileName + " " + Date.ToLongTimeString();
		}
	}

	public class SortByDateComparer : IComparer<PictureMeta>
	{
		#region IComparer<PictureMeta> Members

		public int  Compare(PictureMeta x, PictureMeta y)
		{
			// Equal Date ticks fall back to Index, so pictures taken at the same instant still get
			// a fixed order.
			if(x.Date.Ticks == y.Date.Ticks)
				return Comparer<Int32>.Default.Compare(x.Index, y.Index);
			return Comparer<Int64>.Default.Compare(x.Date.Ticks, y.Date.Ticks);
		}

		#endregion
	}

	internal class LazyPanoramaPicture
	{
		public readonly Int32         _index;
		public readonly PictureMeta   _pic;
		public readonly Location      _pos;
		
		public LazyPanoramaPicture ( Int32 index, Location pos, PictureMeta pic )
		{
			_index = index;
			_pic = pic;
			_pos = pos;
		}
	}

	public class PanoramaPicture
	{
		// ***************************** PUBLIC *****************************

		public  Triple<Single>  TagImageAttributes { get; set; }

		public  Int32  Index { get; private set; }

		public Int32 PanoramaPictureHeight { get; private set; }
		public Int32 PanoramaPictureWidth { get; private set; }

		internal  Overlay  Placemark { get; set; }

		public  Location  Position { get; internal set; }
		/// <summary>
		/// Direction and World are recomputed through UpdateWorld on first use and after
		/// InvalidateWorldMatrix.
		/// </summary>
		public  Vector3   Direction
		{
			get
			{
				if(!_bWorldValid)
				{
					UpdateWorld();
				}
				return _direction;
			}
		}

		public  String  PanoramaPath
		{
			get
			{
				return Path.Combine(_panoramaManager.PanoramaPictureDirectory, PreviewPanoramaFile);
			}
		}

		public  String  PreviewPanoramaFile
		{
			get
			{
				String strPreviewPanoramaFile;
				// For non-full spheres the file sits in a folder named after the file without its
				// extension, e.g. "pano/a.jpg" becomes "pano/a/a.jpg".
				if(_panoramaManager._Metadata._SphereType == SphereType.Full)
				{
					strPreviewPanoramaFile = PanoramaFile;
				}
				else // hemispherical
				{
					strPreviewPanoramaFile = Path.Combine(PanoramaFile.Substring(0,PanoramaFile.Length-Path.GetExtension(PanoramaFile).Length), Path.GetFileName(PanoramaFile));
				}
				return strPreviewPanoramaFile;
			}
		}

		public  String  PanoramaFile
		{
			get
			{
				return _metaPicture.FileName;
			}
		}

		public  DateTime  Date
		{
			get
			{
				return _metaPicture.Date;
			}
		}

		public  Single  Timestamp
		{
			get
			{
				// Metadata timestamp divided by 1000, e.g. 2500 gives 2.5; the default -1 gives
				// -0.001.
				return _metaPicture.Timestamp / 1000.0f;
			}
		}

		internal Texture[] Textures { get; set; }
		internal Matrix World
		{
			get
			{
				if(!_bWorldValid)
				{
					UpdateWorld();
				}
				return _world;
			}
		}

		// ***************************** PRIVATE *****************************
		private readonly PanoramaManager _panoramaManager;
		private readonly PictureMeta _metaPicture;

		internal readonly List<Line> _listLines;
		
		/// <summary>
		/// Maps each requested tile path to its slot in Textures; Activate fills it and
		/// LoadTextureTile_async reads it when the tile arrives.
		/// </summary>
		private readonly Dictionary<string,Int32> _dictionary = new Dictionary<String, Int32>();

		private Boolean _bWorldValid;
		private Matrix _world;
		private Vector3 _direction;

		/// <summary>
		/// Cleared by Deactivate and Dispose; the loader thread and tile callbacks check it so they
		/// drop their work after deactivation.
		/// </summary>
		private Boolean _bActivated;
		/// <summary>
		/// The background texture loader, set by Activate and by the thread itself, and cleared
		/// when loading finishes or fails.
		/// </summary>
		private Thread _threadActivate;
		internal PanoramaPicture ( Int32 index, PanoramaManager manager, PictureMeta pic )
		{
			_listLines = new List<Line>();
			_panoramaManager = manager;
			_metaPicture = pic;
			Index = index;
		}

		internal  void  InvalidateWorldMatrix()
		{
			_bWorldValid = false;
		}

		/// <summary>
		/// Needs Position to be set, since its Model is passed to the metadata's world-matrix
		/// calculation.
		/// </summary>
		private void UpdateWorld()
		{
			_panoramaManager._Metadata.GetWorldMatrix(_metaPicture, Position.Model, out _world, out _direction);
			_bWorldValid = true;
		}

		internal  void  Dispose()
		{
			if(Placemark!=null)
			{
				Placemark.Dispose();
				Placemark = null;
			}

			// The flag is cleared before the join so the loader loop stops at its next check
			// instead of converting every remaining bitmap.
			_bActivated = false;
			Thread t = _threadActivate;
			if(t!=null)
			{
				t.Join();
			}

			if(Textures!=null)
			{
				foreach(Texture texture in Textures)
				{
					texture.Dispose();
				}
				Textures = null;
			}
			
			if(_listLines!=null)
			{
				foreach(Line line in _listLines)
				{
					line.Dispose();
				}
				_listLines.Clear();
			}
		}

		private Boolean NeedsImageAttributes(Single fGamma, Single fBrightness, Single fContrast)
		{
			// Gamma 1, brightness 0 and contrast 1 are the neutral settings; only then can an
			// image be used without redrawing it.
			if(fGamma==1 && fBrightness==0 && fContrast == 1)
				return false;
			return true;
		}

		private System.Drawing.Imaging.ImageAttributes GetImageAttributes(Single fGamma, Single fBrightness, Single fContrast)
		{
			if(!NeedsImageAttributes(fGamma, fBrightness, fContrast))
				return null;
			
			var iattrs = new System.Drawing.Imaging.ImageAttributes();

			if(fGamma!=1)
				iattrs.SetGamma(fGamma);

			if(fBrightness!=0 || fContrast!=1)
			{
				// Below contrast 1 the lost range is added back as brightness so mid-grey stays
				// put: contrast 0.6 adds 0.2, and 0.5 × 0.6 + 0.2 = 0.5.
				if(fContrast < 1)
					fBrightness += 0.5f*(1-fContrast);

				// BrightnessContrast
				Single[][] matrixItems = new float[][]
				{
					new float[]{ fContrast, 0, 0, 0, 0},
					new float[]{ 0, fContrast, 0, 0, 0},
					new float[]{ 0, 0, fContrast, 0, 0},
					new float[]{ 0, 0, 0, 1, 0},
					new float[]{ fBrightness, fBrightness, fBrightness, 1, 1},
				};
				
				// The fifth row holds the translation terms, so brightness is added to each colour
				// channel after it is scaled by contrast.
				System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(matrixItems);
				iattrs.SetColorMatrix(colorMatrix);
			}
			
			return iattrs;
		}
		
		/// <summary>
		/// Runs on the caller's thread and only works when Textures is null. Logs and reports other
		/// failures through onLoadedCallback, logs thread start and state failures without a
		/// callback, and rethrows out-of-memory.
		/// </summary>
		internal void Activate(GraphicsDevice device, Single fGamma, Single fBrightness, Single fContrast, Int32 iTextureHeight, Int32 iTextureWidth, Int32 iMaxTextureHeight, Int32 iMaxTextureWidth, FuncIn<Exception> onLoadedCallback)
		{
			try
			{
				_bActivated = true;
				
				List<String> listTiledPath = new List<string>();
				
				if(Textures == null)
				{
					// resize
					PanoramaPictureHeight = iTextureHeight;
					PanoramaPictureWidth = iTextureWidth;
					
					// A loader still running from an earlier activation is aborted, and it is
					// joined unless the memory mode is Low.
					Thread threadActivate = _threadActivate;
					if(threadActivate!=null)
					{
						_threadActivate = null;
						threadActivate.Abort();
						if(MemoryModeManager.CurrentMemoryMode != MemoryMode.Low)
							threadActivate.Join();
					}
					
					Int32 TextureCount;
					System.Drawing.Bitmap[] bitmaps = null;
					Boolean bBitmapException = false;
					try
					{
						// Tiles per axis is a ceiling division: a height of 5000 with a maximum of
						// 2048 gives 2 + 1 = 3 rows, and a height up to the maximum gives 1.
						Int32 TextureHeight = iTextureHeight <= iMaxTextureHeight ? 1 : iTextureHeight/iMaxTextureHeight + (iTextureHeight%iMaxTextureHeight == 0 ? 0 : 1);
						Int32 TextureWidth = iTextureWidth > iMaxTextureWidth ? iTextureWidth/iMaxTextureWidth + (iTextureWidth%iMaxTextureWidth == 0 ? 0 : 1) : 1;
						TextureCount = TextureHeight*TextureWidth;
						bitmaps = new System.Drawing.Bitmap[TextureCount];

						using(Image bitmap = Image.FromFile(PanoramaPath))
						{
							Int32 i = 0;
							Int32 iTextureRow = 0;
							// Walks the target size in steps of the maximum and shortens edge
							// tiles; in the example above the third row is 5000 - 4096 = 904 high.
							for(Int32 heightCount = 0; heightCount < iTextureHeight; heightCount+=iMaxTextureHeight)
							{
								Int32 iTextureCol=0;
								for(Int32 widthCount = 0; widthCount < iTextureWidth; widthCount+=iMaxTextureWidth)
								{
									Int32 nHeight = iMaxTextureHeight;
									if(heightCount+nHeight > iTextureHeight)
										nHeight -= (heightCount+nHeight - iTextureHeight);

									Int32 nWidth = iMaxTextureWidth;
									if(widthCount+nWidth > iTextureWidth)
										nWidth -= (widthCount+nWidth - iTextureWidth);

									String dir = Path.GetDirectoryName(PanoramaPath);
									// Tile files sit next to the panorama, named 0_row_column plus
									// the panorama's extension.
									String tileName = "0_"+iTextureRow.ToString()+'_'+iTextureCol.ToString()+ Path.GetExtension(PanoramaPath);
									String path = Path.Combine(dir, tileName);
									
									Bitmap tile = null;
									
									Image img = bitmap; // This guy stands in for an Image, freed at the end of this iteration
									Boolean bDisposeCurrentImage = false;
									try
									{
										Int32 nNewWidth = nWidth;
										Int32 nNewHeight = nHeight;
										Int32 nNewWidthCount = widthCount;
										Int32 nNewHeightCount = heightCount;
											
										// An existing tile file is drawn whole from source offset
										// 0; it is redrawn only when its pixel format, the colour
										// settings or its type require it, and otherwise it
										// becomes the tile bitmap directly.
										if(File.Exists(path))
										{
											bDisposeCurrentImage = true;
											Image imgTile = Image.FromFile(path);

											// Had some problems here, sometimes imgTile is not a bitmap object.
											if(imgTile.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb || NeedsImageAttributes(fGamma, fBrightness, fContrast) || !(imgTile is Bitmap))
											{
												// override, since there already is a tile
												img = imgTile;
												nNewWidthCount = nNewHeightCount = 0;
											}
											else
											{
												bDisposeCurrentImage = false;
												tile = (Bitmap) imgTile;
											}
										}
										else
										{
											// With no local tile and a non-full sphere, the tile
											// path under CCF3Helper.PanoramaPath is recorded with
											// slot i, so LoadTexture_async can request it and
											// LoadTextureTile_async can find its slot.
											if(_panoramaManager._Metadata._SphereType != SphereType.Full)
											{
												// Memorize, this will be useful later on
											
												dir = Path.GetDirectoryName(PreviewPanoramaFile);
												if(String.IsNullOrEmpty(dir))
												{
													dir = tileName;
												}
												else
												{
													dir = Path.Combine(dir, tileName);
												}
												dir = Path.Combine(CCF3Helper.PanoramaPath, dir);
												_dictionary[dir] = i;

												listTiledPath.Add(dir);
											}
											
											// Scaling:
											nNewWidth = (Int32)((nWidth/ (Double)iTextureWidth)*img.Width);
											nNewHeight = (Int32)((nHeight/ (Double)iTextureHeight)*img.Height);
											nNewWidthCount = (Int32)((widthCount/ (Double)iTextureWidth)*img.Width);
											nNewHeightCount = (Int32)((heightCount/ (Double)iTextureHeight)*img.Height);
										}
										
										// Tile aus Bitmap holen:
										if(tile==null)
										{
											// The new bitmap has the source region's size, not the
											// target tile size, and is drawn with colour
											// adjustment only when the settings are not neutral.
											tile = new Bitmap(nNewWidth, nNewHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
											tile.SetResolution(img.HorizontalResolution, img.VerticalResolution);
											using(System.Drawing.Graphics resizingGraphics = System.Drawing.Graphics.FromImage(tile))
											{
												System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, nNewWidth, nNewHeight);

												using(var iattr = GetImageAttributes(fGamma, fBrightness, fContrast))
												{
													if(iattr==null)
														resizingGraphics.DrawImage(img, destRect, nNewWidthCount, nNewHeightCount, nNewWidth, nNewHeight, System.Drawing.GraphicsUnit.Pixel);
													else
														resizingGraphics.DrawImage(img, destRect, nNewWidthCount, nNewHeightCount, nNewWidth, nNewHeight, System.Drawing.GraphicsUnit.Pixel, iattr);
												}
											}
										}
									}
									finally
									{
										// Only a loaded tile file that was redrawn is freed here;
										// the panorama image is freed by its using block, and a
										// tile file used directly lives on in bitmaps.
										if(bDisposeCurrentImage)
											img.Dispose();
									}
									bitmaps[i++] = tile;
									iTextureCol++;
								}
								iTextureRow++;
							}
						}

						// Texturen freigeben
						if(Textures!=null)
						{
							foreach(Texture t in Textures)
							{
								if(t!=null)
									t.Dispose();
							}
						}
					}
					catch(Exception)
					{
						// On any failure the partly filled bitmaps are freed before rethrowing,
						// since no loader thread will take them over.
						bBitmapException = true;
						throw;
					}
					finally
					{
						if(bBitmapException && bitmaps!=null)
						{
							foreach(var bitmap in bitmaps)
							{
								if(bitmap!=null)
									bitmap.Dispose();
							}
						}
					}
					
					// The count, bitmaps, device, callback and tile paths travel as one object
					// array, which LoadTexture_async unpacks in the same order.
					_threadActivate = new Thread(LoadTexture_async)
					{
						IsBackground = true,
						Name = "Load PanoramaPicture ("+Thread.CurrentThread.ManagedThreadId+")"
					};
					_threadActivate.Start(new object[]{TextureCount, bitmaps, device, onLoadedCallback, listTiledPath});
				}
			}
			catch(OutOfMemoryException)
			{
				// Low memory !
				throw;
			}
			catch(ThreadStartException exc)
			{
				log4net.LogManager.GetLogger(GetType()).Error("Activate failed", exc);
			}
			catch(ThreadStateException exc)
			{
				log4net.LogManager.GetLogger(GetType()).Error("Activate failed", exc);
			}
			catch(Exception e)
			{
				log4net.LogManager.GetLogger(GetType()).Error("Activate failed", e);
				
				if(onLoadedCallback != null)
					onLoadedCallback.Invoke(e);
			}
		}

		/// <summary>
		/// Callback for the manager's GetTile; the triple is read as the local file to load, the
		/// requested path and an error, and the work moves to the thread pool.
		/// </summary>
		private void LoadTextureTile( object sender, EventArgs<Triple<String, String, Exception>> e )
		{
			ThreadPool.QueueUserWorkItem(LoadTextureTile_async, e);
		}

		private void LoadTextureTile_async(object o)
		{
			try
			{
				EventArgs<Triple<String, String, Exception>> e = (EventArgs<Triple<string, string, Exception>>) o;
				// A tile that came with an error is ignored, and the slot keeps its existing
				// texture.
				if(e.Value.value3!=null)
					return;
				
				var textures = Textures;
				if(textures == null)
					return;
				String strFilenameWithPath = e.Value.value2;
				// A path that is not in the dictionary throws here and ends in the catch below.
				Int32 nPanoramaPictureIndex = _dictionary[strFilenameWithPath];
				
				if(!_bActivated)
					return;
				
				Single fBrightness = 0;
				Single fContrast = 1;
				Single fGamma = 1;
				
				// Colour settings come from TagImageAttributes as gamma, brightness and contrast,
				// and are neutral when it is null.
				if(TagImageAttributes!=null)
				{
					fGamma = TagImageAttributes.value1;
					fBrightness = TagImageAttributes.value2;
					fContrast = TagImageAttributes.value3;
				}

				using (Image image = Image.FromFile(e.Value.value1))
				{
					Bitmap bitmap = null;
					Boolean bDisposeImage = true;
					try
					{
						// Had some problems here, sometimes image is not a bitmap object.
						if(image.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb || NeedsImageAttributes(fGamma, fBrightness, fContrast) || !(image is Bitmap))
						{
							Int32 nWidth = image.Width;
							Int32 nHeight = image.Height;
							
							Int32 srcX = 0;
							Int32 srcY = 0;

							bitmap = new Bitmap(nWidth, nHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
							bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
							using(var graphics = System.Drawing.Graphics.FromImage(bitmap))
							{
								var dest = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
								using(var iattr = GetImageAttributes(fGamma, fBrightness, fContrast))
								{
									if(iattr == null)
										graphics.DrawImage(image, dest, srcX, srcY, nWidth, nHeight, System.Drawing.GraphicsUnit.Pixel);
									else
										graphics.DrawImage(image, dest, srcX, srcY, nWidth, nHeight, System.Drawing.GraphicsUnit.Pixel, iattr);
								}
							}
						}
						else
						{
							bDisposeImage = false;
							bitmap = (Bitmap) image;
						}
						
						// Checked again after the slow decode so that a deactivation in the
						// meantime skips texture creation.
						if(!_bActivated)
						{
							return;
						}
						
						SurfaceFormat format = SurfaceFormat.Color;
						if (!GraphicsAdapter.Adapters[_panoramaManager._runtime.Device.GraphicsDeviceCapabilities.AdapterOrdinalInGroup].CheckDeviceFormat(DeviceType.Hardware, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, TextureUsage.None, QueryUsages.None, ResourceType.Texture2D, format))
						{
							throw new Exception("Unsupported SurfaceFormat: SurfaceFormat." + format);
						}
						Texture2D newTexture = new Texture2D(_panoramaManager._runtime.Device, bitmap.Width, bitmap.Height, 1, TextureUsage.None, format);
						System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
						// The buffer holds Height × Stride bytes copied from the locked bits,
						// which SetData uploads as they are.
						var rgb = new Byte[data.Height * data.Stride];
						System.Runtime.InteropServices.Marshal.Copy(data.Scan0, rgb, 0, rgb.Length);

						newTexture.SetData(rgb);
						bitmap.UnlockBits(data);

						// The new texture takes the slot only while still activated and the slot
						// holds a texture, and the old one is unbound from sampler 0 first if the
						// device still uses it; otherwise the new texture is freed.
						Texture oldTexture = textures[nPanoramaPictureIndex];
						if(Textures != null && oldTexture != null && _bActivated)
						{
							textures[nPanoramaPictureIndex] = newTexture;
							if(_panoramaManager._runtime.Device.Textures[0] == oldTexture)
								_panoramaManager._runtime.Device.Textures[0] = null;
							oldTexture.Dispose();
						}
						else
						{
							newTexture.Dispose();
						}
					}
					finally
					{
						if(bDisposeImage && bitmap != null)
							bitmap.Dispose();
					}
				}
			}
			catch(Exception myE)
			{
				LogManager.GetLogger(GetType()).Error("Error in LoadtextureTile_async", myE);
				Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException(myE);
			}
		}
		
		/// <summary>
		/// Runs on the loader thread. Creates one texture per bitmap, or a single texture read
		/// straight from the panorama file when bitmaps is null, then publishes Textures and
		/// requests tiles if still activated.
		/// </summary>
		private void LoadTexture_async(object o)
		{
			_threadActivate = Thread.CurrentThread;
			
			object[] values = (object[])o;
			
			Int32 TextureCount = (Int32)values[0];
			System.Drawing.Bitmap[] bitmaps = (System.Drawing.Bitmap[])values[1];
			GraphicsDevice device = (GraphicsDevice) values[2];
			FuncIn<Exception> onLoadedCallback = (FuncIn<Exception>) values[3];
			List<String> listTiledPath = (List<String>) values[4];
			
			Texture[] textures = new Texture[TextureCount];
			try
			{
				if(bitmaps == null)
				{
					using(var stream = FileStreamFactory.GetNewFileStream(PanoramaPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
					{
						textures[0] = Texture.FromFile(device, stream);
					}
				}
				else
				{
					// Stops early once deactivated; each bitmap is freed and nulled after upload
					// so the finally block frees only the rest.
					for(Int32 i = 0; (i < bitmaps.Length && _bActivated); ++i)
					{
						System.Drawing.Bitmap bitmap = bitmaps[i];
						
						SurfaceFormat format = SurfaceFormat.Color;
						GraphicsAdapter ga = GraphicsAdapter.Adapters[device.GraphicsDeviceCapabilities.AdapterOrdinalInGroup];
						DeviceType dt = DeviceType.Hardware;
						DisplayMode dm = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
						if(!ga.CheckDeviceFormat(dt, dm.Format, TextureUsage.None, QueryUsages.None, ResourceType.Texture2D, format))
						{
							throw new Exception("Unsupported SurfaceFormat: SurfaceFormat." + format);
						}
						textures[i] = new Texture2D(device, bitmap.Width, bitmap.Height, 1, TextureUsage.None, format);
						System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
						var rgb = new Byte[data.Height * data.Stride];
						System.Runtime.InteropServices.Marshal.Copy(data.Scan0, rgb, 0, rgb.Length);

						(textures[i] as Texture2D).SetData(rgb);
						bitmap.UnlockBits(data);
						
						bitmap.Dispose();
						bitmaps[i] = null;
					}
				}
				
				// Textures is published before tiles are requested, since tile callbacks return
				// early while it is null.
				if(_bActivated)
				{
					Textures = textures;
					
					foreach(var tiledPath in listTiledPath)
					{
						_panoramaManager.GetTile(tiledPath, LoadTextureTile);
					}
				}
				else
				{
					foreach(Texture texture in textures)
					{
						if(texture!=null)
							texture.Dispose();
					}
				}
				
				_threadActivate = null;
				
				if(onLoadedCallback!=null)
					onLoadedCallback(null);
			}
			catch(ThreadAbortException)
			{
				// interrupt!
				foreach(Texture texture in textures)
				{
					if(texture!=null)
						texture.Dispose();
				}
			}
			catch(OutOfMemoryException)
			{
				foreach(Texture texture in textures)
				{
					if(texture!=null)
						texture.Dispose();
				}
				
				_threadActivate = null;
				
				// Lowers the memory usage mode after the partial textures are freed;
				// onLoadedCallback is not invoked in this case.
				MelnoNo.BasicRuntime.Utils.MemoryModeManager.DecrementUsageMode();
			}
			catch(Exception ex)
			{
				LogManager.GetLogger(GetType()).Error("LoadTexture failed", ex);
				
				foreach(Texture texture in textures)
				{
					if(texture!=null)
						texture.Dispose();
				}
				
				_threadActivate = null;
				
				if(onLoadedCallback!=null)
					onLoadedCallback(ex);
			}
			finally
			{
				// Frees every bitmap not yet uploaded, whichever way the loader ended.
				if(bitmaps != null)
				{
					foreach(System.Drawing.Bitmap bitmap in bitmaps)
					{
						if(bitmap!=null) {
							bitmap.Dispose();
						}
					}
				}
			}
		}
		
		internal  void  Deactivate()
		{
			// The flag is cleared before the join so the loader can stop early, and Textures is
			// nulled before its textures are freed so later tile callbacks find no array.
			_bActivated = false;

			Thread t = _threadActivate;
			if(t!=null)
			{
				try
				{
					t.Join();
				}
				catch {}
			}

			Texture[] textures = Textures;
			Textures = null;
			if(textures != null)
			{
				foreach(Texture texture in textures)
				{
					if(texture!=null)
						texture.Dispose();
				}
			}
		}
	}
}
