/*
 * Keeps the textures of one OverlayPrototype in indexed slots, loads them into the graphics
 * device, and records a file path for each slot so it can be serialized later. Slots come from
 * GetNewTextureIndex, which registers a source path, or from SetTextures_1, which rebuilds the
 * pool from a path list; SetTextures_2 must follow it to create the textures. QueueLoadTexture
 * fills one slot either at once or on a shared background thread that drains a static queue. Each
 * finished load, failed ones included, raises ReadyTexturesCount, and when it reaches the slot
 * count the parent's FireAllTexturesLoaded runs. Copies and converted files go to a temp folder
 * shared by all pools, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Overlays
{
  /// <summary>
  /// Enumerating yields the Texture of each non-null slot, which is still null for a slot whose
  /// load has not finished.
  /// </summary>
  public class OverlayTexturePool : IDisposable, IEnumerable<Texture>
  {
    #region Properties

    private readonly OverlayPrototype Parent;

    /// <summary>
    /// Returns 0 once Dispose has nulled the list, so CheckIndex rejects every index after Dispose.
    /// </summary>
    public int TextureCount
    {
      get
      {
        if (_listLoadedTextures == null) return 0;
        return _listLoadedTextures.Count;
      }
    }

    internal IList<LoadedTexture> LoadedTextures
    {
      get { return _listLoadedTextures; }
    }

    /// <summary>
    /// The setter fires FireAllTexturesLoaded on every assignment equal to the slot count.
    /// LoadTexture's increments fire it when the last slot ends, and SetTextures_2 fires it by
    /// assigning the count directly. It runs on whichever thread sets it, which for queued loads is
    /// the loader thread.
    /// </summary>
    internal int ReadyTexturesCount
    {
      get { return _readyTexturesCount; }
      private set
      {
        _readyTexturesCount = value;
        if (_readyTexturesCount == _listLoadedTextures.Count)
        {
          this.Parent.FireAllTexturesLoaded();
        }
      }
    }

    #endregion

    #region Anonymous type LoadedTexture

    /// <summary>
    /// Holds one slot's state. Index is its list position, TextureFile the source path given to
    /// GetNewTextureIndex, PathSerialize the file the slot is stored as, and
    /// PathSerializeIsTemporary tells Dispose to delete that file. Texture is filled by the
    /// loaders, and Parent is read by LoadTexture to count ready textures.
    /// </summary>
    internal class LoadedTexture : Triple<Texture, bool, bool>
    {
      public int Index;
      public OverlayTexturePool Parent;
      public string TextureFile;
      public bool PathSerializeIsTemporary;

      public string PathSerialize;
      public string OriginalFilename;
      public Texture Texture;
      public int Width;
      public int Height;
      public bool HasAlpha;
      public bool HasTextureOnlyAlphaTest;

      #region Constructors

      public LoadedTexture() { }

      #endregion
    }

    #endregion

    #region Variables

    /// <summary>
    /// Maps a source path to its slot index; only non-null paths get an entry.
    /// </summary>
    private IDictionary<string, int> _dicTextureIndex;

    /// <summary>
    /// Filled as a List by GetNewTextureIndex or as a fixed-size array by SetTextures_1; set to
    /// null by Dispose.
    /// </summary>
    private IList<LoadedTexture> _listLoadedTextures;

    /// <summary>
    /// Static, so one temp folder is shared by every pool; it is created lazily through GetTempPath
    /// and deleted and reset by any pool's Dispose.
    /// </summary>
    private static string _tempPath;

    #endregion

    #region Konstruktoren

    internal OverlayTexturePool(OverlayPrototype parent)
    {
      this.Parent = parent;
      this._dicTextureIndex = new System.Collections.Generic.Dictionary<string, int>();
      this._listLoadedTextures = new System.Collections.Generic.List<LoadedTexture>();
      // The instance number names this pool's own folder beside the temp folder, so copies with
      // the same index from different pools do not collide.
      this._iInstance = _iInstanceCounter++;
    }

    #endregion

    #region Methoden

    /// <summary>
    /// Liefert die Indexposition der Textur, an der sie im Array gespeichert würde
    /// Wenn die Textur noch nicht im Pool ist, wird ein neuer Parameter angelegt
    /// der Pool wird jedoch NICHT gefüllt
    /// </summary>
    public int GetNewTextureIndex(string strTexture, int width, int height, bool bHasAlpha, bool bHasOnlyAlphaTest)
    {
      // A path that is already registered returns its existing index and ignores the new size and
      // alpha arguments.
      if (this._dicTextureIndex.ContainsKey(strTexture))
        return this._dicTextureIndex[strTexture];

      // Indices equal the number of entries so far, so they run 0, 1, 2 in registration order and
      // match list positions; the third new path gets 2.
      int iIndex = this._dicTextureIndex.Count;

      this._dicTextureIndex.Add(strTexture, iIndex);
      LoadedTexture newTexture = new LoadedTexture();

      newTexture.Width = width;
      newTexture.Height = height;

      newTexture.HasAlpha = bHasAlpha;
      newTexture.HasTextureOnlyAlphaTest = bHasOnlyAlphaTest;

      newTexture.Index = iIndex;
      newTexture.TextureFile = strTexture;

      // The slot has no Texture and no Parent yet; it must go through QueueLoadTexture, with
      // Parent set, to be filled.
      _listLoadedTextures.Add(newTexture);

      return iIndex;
    }

    #region Fenstererzeugung

    /// <summary>
    /// Per prototype, the objects that ProtoOnDisposed disposes when that prototype raises
    /// Disposed.
    /// </summary>
    static Dictionary<OverlayPrototype, List<IDisposable>> _dicDisposables =
      new Dictionary<OverlayPrototype, List<IDisposable>>();

    #endregion

    /// <summary>
    /// After disposing the list it unsubscribes and removes the entry, so a later Disposed event
    /// from the same prototype finds nothing to do.
    /// </summary>
    private static void ProtoOnDisposed(object sender, EventArgs eventArgs)
    {
      OverlayPrototype proto = (OverlayPrototype)sender;
      List<IDisposable> list;
      if (_dicDisposables.TryGetValue(proto, out list))
      {
        foreach (IDisposable d in list)
        {
          d.Dispose();
        }

        proto.Disposed -= ProtoOnDisposed;

        _dicDisposables.Remove(proto);
      }
    }
    #region async loading

    /// <summary>
    /// Static queue shared by all pools; it also serves as the lock object that guards
    /// _loadTextureThread.
    /// </summary>
    private static readonly Queue<QueueObject> _queueTextures =
      new Queue<QueueObject>();

    /// <summary>
    /// value1 is the slot, value2 an object disposed after a successful load (null from
    /// QueueLoadTexture), and value3 says whether the source counts as a temporary file.
    /// </summary>
    private class QueueObject : Triple<LoadedTexture, IDisposable, bool>
    {
      public Pair<FuncIn<object>, object> errorCallBack;
      public TextureCreationParameters createParam;
      public QueueObject(LoadedTexture value1, IDisposable value2, bool value3, Pair<FuncIn<object>, object> errorCallBack, TextureCreationParameters createParam)
        : base(value1, value2, value3)
      {
        this.errorCallBack = errorCallBack;
        this.createParam = createParam;
      }
    }

    /// <summary>
    /// Non-null while a loader thread is running; the thread resets it itself when it ends.
    /// </summary>
    private static Thread _loadTextureThread;

    /// <summary>
    /// Loads the texture of info: on the loader thread, which starts when the first texture is
    /// queued and ends when the queue is empty, or at once when bAsync is false.
    /// </summary>
    internal static void QueueLoadTexture(OverlayPrototype proto, LoadedTexture info, TextureCreationParameters createParam, bool strTextureIsTemporaryFile, Pair<FuncIn<object>, object> errorCallBack, bool bAsync)
    {
      // The synchronous path loads on the calling thread with the manager's device.
      if (!bAsync)
      {
        LoadTexture(info, OverlayPrototype.s_OverlayManager.Runtime.Device, createParam, strTextureIsTemporaryFile, null, errorCallBack);
        return;
      }
      lock (_queueTextures)
      {
        _queueTextures.Enqueue(new QueueObject(info, null, strTextureIsTemporaryFile, errorCallBack, createParam));
        // The check and start happen under the same lock as the enqueue, so two callers cannot
        // start two loader threads.
        if (_loadTextureThread == null)
        {
          _loadTextureThread = new Thread(LoadTextureLoop) { IsBackground = true, Name = "OverlayTextureLoader" };
          _loadTextureThread.Start();
        }
      }
    }


    private static void LoadTextureLoop()
    {
      try
      {
        // The runtime and device are read once and reused for every queued texture.
        BasicRuntime runtime = OverlayPrototype.s_OverlayManager.Runtime;
        GraphicsDevice dxDevice = OverlayPrototype.s_OverlayManager.Runtime.Device;
        // The loop also stops when the overlay manager is gone, leaving any remaining items in the
        // queue.
        while (OverlayPrototype.s_OverlayManager != null)
        {
          QueueObject data;
          lock (_queueTextures)
          {
            // An empty queue ends the thread; the next QueueLoadTexture starts a new one.
            if (_queueTextures.Count == 0)
              break;

            data = _queueTextures.Dequeue();
          }
          // LoadTexture runs outside the lock, so callers can keep enqueueing while a texture
          // loads.
          LoadTexture(data.value1, dxDevice, data.createParam, data.value3, data.value2, data.errorCallBack);
          // One frame is rendered per loaded texture, on this loader thread.
          runtime.Render();
        }
      }
      catch (ThreadAbortException)
      {
        //no logging necessary
      }
      catch (Exception ex)
      {
        // Any other exception ends the loop; the items still queued wait for the next enqueue to
        // start a new thread.
        if (Debugger.IsAttached)
          Debugger.Break();
        log4net.LogManager.GetLogger(typeof(OverlayTexturePool)).Error("Error in " + Thread.CurrentThread.Name, ex);
      }
      finally
      {
        lock (_queueTextures)
        {
          // Cleared under the lock so that QueueLoadTexture can tell whether it must start a new
          // thread.
          _loadTextureThread = null;
        }
      }
    }

    #endregion

    /// <summary>
    /// Loads straight from the file first; if the device cannot read it, GDI+ redraws it and the
    /// result is loaded as PNG. It then sets PathSerialize either to the source path or to a copy
    /// in the pool's temp folder when the source is temporary or the texture was scaled. Any
    /// exception calls errorCallBack.value1 with errorCallBack.value2, and the finally block counts
    /// the slot as ready either way.
    /// </summary>
    private static void LoadTexture(LoadedTexture info, GraphicsDevice dxDevice, TextureCreationParameters createParam, bool strTextureIsTemporaryFile, IDisposable disposable, Pair<FuncIn<object>, object> errorCallBack)
    {
      string strTexture = info.TextureFile;
      try
      {
        try
        {
          info.Texture = Texture2D.FromFile(dxDevice, strTexture, createParam);
        }
        catch (Exception)
        {
          Image image = null;
          try
          {
            MemoryStream mem = null;
            image = new Bitmap(strTexture);

            // Redrawing onto a new bitmap turns any pixel format GDI+ can read into 32-bit ARGB,
            // or RGB when HasAlpha is false.
            using (Bitmap newBitmap = new Bitmap(image.Width, image.Height,
              info.HasAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb))
            {
              using (System.Drawing.Graphics newGraphics = System.Drawing.Graphics.FromImage(newBitmap))
              {
                newGraphics.DrawImage(image, 0, 0, image.Width, image.Height);
              }
              // The source bitmap is released early, which unlocks the file on disk.
              image.Dispose();
              image = null;
              Bitmap newBitmap2 = newBitmap;

              // Resizing here needs both sizes non-zero. The sizes are then zeroed so the later
              // FromFile does not scale a second time, and the resized image is forced into a
              // temporary file.
              if (createParam.Width != 0 && createParam.Height != 0)
              {
                // Assigning to image lets the finally block dispose the resized bitmap; newBitmap
                // is disposed by its using block.
                image = newBitmap2 = ImageProcessing.ResizeImage(newBitmap2, createParam.Width, createParam.Height);
                createParam.Width = 0;
                createParam.Height = 0;
                strTextureIsTemporaryFile = true;
              }

              if (strTextureIsTemporaryFile)
              {
                // The converted image is written to a new folder inside the pools' temp folder under
                // the same base name with a .png extension, so the source file stays untouched and
                // Dispose removes the copy with that folder.
                if (_tempPath == null)
                  _tempPath = GetTempPath();
                string strConvertDir = Path.Combine(_tempPath, Guid.NewGuid().ToString("N"));
                System.IO.Directory.CreateDirectory(strConvertDir);
                strTexture = Path.Combine(strConvertDir, Path.GetFileNameWithoutExtension(strTexture) + ".png");
                newBitmap2.Save(strTexture, ImageFormat.Png);
                info.Texture = Texture2D.FromFile(dxDevice, strTexture, createParam);
              }
              else
              {
                // Without a temporary file the PNG goes through memory, and PathSerialize stays
                // the source path.
                using (mem = new MemoryStream())
                {
                  newBitmap2.Save(mem, ImageFormat.Png);
                  mem.Position = 0;
                  info.Texture = Texture2D.FromFile(dxDevice, mem, createParam);
                }
              }
            }
          }
          finally
          {
            if (image != null)
              image.Dispose();
          }
        }
        // A texture scaled by the device no longer matches its source file, so it is stored as a
        // temporary copy too; one non-zero size is enough here, unlike the resize check above.
        if (createParam.Height != 0 || createParam.Width != 0)
          strTextureIsTemporaryFile = true;

        if (strTextureIsTemporaryFile)
        {
          if (_tempPath == null)
          {
            _tempPath = GetTempPath();

            System.IO.Directory.CreateDirectory(_tempPath);
          }

          // The folder is the temp path with the pool's instance number appended, not a folder
          // inside it. With temp path ...\OverlayTextureSerializerTemp, instance 2, index 5 and
          // extension .png, the result is ...\OverlayTextureSerializerTemp2\5.png.
          info.PathSerialize = Path.Combine(_tempPath + info.Parent._iInstance + "\\", info.Index + Path.GetExtension(strTexture));
          info.OriginalFilename = Path.GetFileName(strTexture);

          if (!System.IO.Directory.Exists(Path.GetDirectoryName(info.PathSerialize)))
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(info.PathSerialize));

          // The scaled device texture is saved instead of copying the file: JPEG for .jpg or .jpeg
          // sources, PNG for every other extension.
          if (createParam.Height != 0 || createParam.Width != 0)
          {
            ImageFileFormat format = ImageFileFormat.Png;
            switch (Path.GetExtension(strTexture).ToLower())
            {
              case ".jpg":
              case ".jpeg":
                format = ImageFileFormat.Jpg; break;
            }
            info.Texture.Save(info.PathSerialize, format);
          }
          else
          {
            // File.Copy throws if the target already exists, which lands in the catch below and
            // calls errorCallBack.
            System.IO.File.Copy(strTexture, info.PathSerialize);
          }

          info.PathSerializeIsTemporary = true;
        }
        else
        {
          info.PathSerialize = strTexture;
          info.OriginalFilename = Path.GetFileName(strTexture);
          info.PathSerializeIsTemporary = false;
        }
        // Reached only after a successful load; a failure skips this dispose.
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
      catch (Exception)
      {
        if (errorCallBack != null)
          errorCallBack.value1(errorCallBack.value2);
      }
      finally
      {
        // Incremented after failures too, so the all-loaded event still fires once every slot has
        // been tried.
        info.Parent.ReadyTexturesCount++;
      }
    }

    /// <summary>
    /// Does not create the folder; the callers do. If the base folder exists, a random non-negative
    /// number is appended until a name is found that no folder uses.
    /// </summary>
    protected static string GetTempPath()
    {
      string strPathBase = Path.Combine(CityViewer.XML.Tools.RuntimeConstants.ProductTempPath, "OverlayTextureSerializerTemp");

      string strPath = strPathBase;
      Random rand = null;
      while (System.IO.Directory.Exists(strPath))
      {
        if (rand == null)
          rand = new Random((int)System.DateTime.Now.Ticks);

        strPath = strPathBase + rand.Next();
      }
      return strPath;
    }

    /// <param name="listTextures">Die Texturen müssen bis auf wenige Ausnahmen im Projektpfad liegen!
    /// (von außerhalb reinkopiert)
    /// Die Texturen, die außerhalb liegen, müssen im Projektsord gespeichert werden (z.B _addChars, TemporaryFiles)
    /// </param>
    /// <param name="bListTexturesAreTemporaryFiles"></param>
    internal void SetTextures_1(GraphicsDevice dxDevice, IList<string> listTextures, bool bListTexturesAreTemporaryFiles,
      string[] originalFilenames, bool[] arrHasAlpha, bool[] arrHasTextureOnlyAlphaTest, int[] widths, int[] heights)
    {
      // Dispose first deletes the old temporary files, the textures and the shared temp folder,
      // and then the pool is rebuilt.
      Dispose();

      this._dicTextureIndex = new Dictionary<string, int>(listTextures.Count);
      // One slot per path; a null path leaves a null slot so that indices still match list
      // positions.
      this._listLoadedTextures = new LoadedTexture[listTextures.Count];

      int i = 0;
      foreach (string strTexture in listTextures)
      {
        LoadedTexture texInfo = null;
        if (strTexture != null)
        {
          texInfo = new LoadedTexture();
          texInfo.Index = i;

          // The metadata arrays are optional, but when given they are read at the path's index, so
          // each needs at least as many entries as listTextures.
          if (originalFilenames != null)
            texInfo.OriginalFilename = originalFilenames[i];
          if (arrHasAlpha != null)
            texInfo.HasAlpha = arrHasAlpha[i];
          if (arrHasTextureOnlyAlphaTest != null)
            texInfo.HasTextureOnlyAlphaTest = arrHasTextureOnlyAlphaTest[i];

          if (widths != null)
            texInfo.Width = widths[i];
          if (heights != null)
            texInfo.Height = heights[i];

          // Temporary sources are copied into the pool's folder as index plus extension and
          // deleted again by Dispose; other paths are used in place.
          if (bListTexturesAreTemporaryFiles)
          {
            if (_tempPath == null)
            {
              _tempPath = GetTempPath();
              System.IO.Directory.CreateDirectory(_tempPath);
            }
            texInfo.PathSerialize = Path.Combine(_tempPath + _iInstance, i + Path.GetExtension(strTexture));
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(texInfo.PathSerialize)))
              System.IO.Directory.CreateDirectory(Path.GetDirectoryName(texInfo.PathSerialize));

            System.IO.File.Copy(strTexture, texInfo.PathSerialize);
            texInfo.PathSerializeIsTemporary = true;
          }
          else
          {
            texInfo.PathSerialize = strTexture;
            texInfo.PathSerializeIsTemporary = false;
          }

          // A repeated path makes Dictionary.Add throw and leaves the pool partly built.
          this._dicTextureIndex.Add(strTexture, i);
        }
        this._listLoadedTextures[i] = texInfo;
        i++;
      }
    }

    /// <summary>
    /// Rounds to a power of two: mode 1 rounds up, -1 rounds down, 0 picks the nearest, any other
    /// mode returns 0, and an input of 0 returns 1. The loop shifts out bits, so result becomes
    /// twice the highest power of two not above nValue; for 5 it is 8.
    /// </summary>
    internal static int FindPowerOfTwo(int nValue, int mode)
    {
      if (nValue == 0) return 1;

      int result = 1;
      int iPixels = nValue;
      while (nValue > 0)
      {
        nValue = nValue >> 1;
        result = result << 1;
      }

      // Equality means nValue is already a power of two and is returned for every mode; for 4,
      // result is 8.
      if (iPixels * 2 == result)
        return iPixels;

      switch (mode)
      {
        case 1:
          return result;
        case -1:
          return result >> 1;
        // Ties round up: 6 is 2 away from both 4 and 8 and returns 8.
        case 0:
          int iResultFloor = (result >> 1);
          if (iPixels - iResultFloor < result - iPixels)
            return iResultFloor;
          return result;
        default:
          return 0;
      }
    }
    /// <summary>
    /// Starts at the next power of two above pixels, whose value is textureRes * pixels / p1. While
    /// that value is below aimResolution it halves the pixels, doubles the value and keeps the step
    /// closest to the aim. For textureRes 1, aim 4 and pixels 1000, the steps are 1024 → 0.977, 512
    /// → 1.953, 256 → 3.906 and 128 → 7.81, so it returns 3.906 with 256 pixels. A textureRes of 0
    /// returns 0 with the nearest power of two.
    /// </summary>
    static float GetResolutionDimensions_helper(float textureRes, float aimResolution, int pixels, out int iPixels)
    {
      int iPixelsBase = FindPowerOfTwo(pixels, 0);
      if (textureRes == 0)
      {
        iPixels = iPixelsBase;
        return 0;
      }

      int p1 = FindPowerOfTwo(pixels, 1);
      int p2 = FindPowerOfTwo(pixels, -1);
      double d1 = ((double)p1) / pixels;
      double d2 = ((double)p2) / pixels;
      double f = textureRes / d1;
      double resolutionOnTextureSize2 = textureRes / d2;

      int currentPixels = p1;
      double currentResolution = f;
      int minDeviantPixels = p1;
      double minDeviantResolution = currentResolution;
      double minDeviantRes = Math.Abs(aimResolution - currentResolution);
      while (currentResolution < aimResolution)
      {
        // Stops once the best candidate so far is below 8 pixels.
        if (minDeviantPixels < 8)
          break;

        currentPixels /= 2;
        currentResolution *= 2;

        double deviantRes = Math.Abs(aimResolution - currentResolution);
        if (deviantRes < minDeviantRes)
        {
          minDeviantPixels = currentPixels;
          minDeviantResolution = currentResolution;
          minDeviantRes = deviantRes;
        }
      }
      iPixels = minDeviantPixels;
      return (float)minDeviantResolution;
    }


    /// <summary>
    /// Runs the helper for each axis, puts the chosen sizes in iWidth and iHeight, and returns the
    /// mean of the two values.
    /// </summary>
    public static float GetResolutionDimensions(float textureRes, float aimResolution, int width, int height,
      out int iWidth, out int iHeight)
    {
      float resHor = GetResolutionDimensions_helper(textureRes, aimResolution, width, out iWidth);
      float resVer = GetResolutionDimensions_helper(textureRes, aimResolution, height, out iHeight);

      return (resHor + resVer) / 2;
    }
    /// <summary>
    /// Lädt die Texturen auf die Grafikkarte
    /// </summary>
    public void SetTextures_2(GraphicsDevice dxDevice, Dictionary<int, float> dicAreas)
    {
      // Second step after SetTextures_1: each non-null slot is loaded from PathSerialize with
      // default creation parameters, falling back to a GDI+ redraw into a PNG stream as
      // LoadTexture does. Thread aborts, out-of-memory errors and failures in the fallback
      // propagate to the caller.
      int iIndex = 0;
      foreach (LoadedTexture info in this._listLoadedTextures)
      {
        if (info != null)
        {
          Microsoft.Xna.Framework.Graphics.TextureCreationParameters textureSizeSettings1 = Microsoft.Xna.Framework.Graphics.TextureCreationParameters.Default;

          try
          {
            info.Texture = Texture2D.FromFile(dxDevice, info.PathSerialize, textureSizeSettings1);
          }
          catch (ThreadAbortException) { throw; }
          catch (OutOfMemoryException) { throw; }
          catch (Exception)
          {
            MemoryStream mem = null;
            Image image = null;
            try
            {
              image = new Bitmap(info.PathSerialize);

              using (Bitmap newBitmap = new Bitmap(image.Width, image.Height,
                info.HasAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb))
              {
                using (System.Drawing.Graphics newGraphics = System.Drawing.Graphics.FromImage(newBitmap))
                {
                  newGraphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                image.Dispose();
                image = null;
                mem = new MemoryStream();
                newBitmap.Save(mem, System.Drawing.Imaging.ImageFormat.Png);
                mem.Position = 0;
                info.Texture = Texture2D.FromFile(dxDevice, mem, textureSizeSettings1);
                mem.Dispose();
              }
            }
            finally
            {
              if (image != null)
                image.Dispose();
            }
          }

          iIndex++;
        }
      }
      // Reached only when no load threw; the assignment fires FireAllTexturesLoaded synchronously.
      ReadyTexturesCount = _listLoadedTextures.Count;
    }

    #region Texture-Verwaltung +++

    /// <summary>
    /// Throws after Dispose; out-of-range indices and null slots return null.
    /// </summary>
    internal Texture GetTexture(int iIndex)
    {
      if (_listLoadedTextures == null)
        throw new ObjectDisposedException("Texture pool is not initialized");

      if (!CheckIndex(iIndex))
        return null;

      LoadedTexture tex = _listLoadedTextures[iIndex];

      if (tex != null)
        return tex.Texture;

      return null;
    }

    /// <summary>
    /// Ueberprueft Array-Bounds (ob es im erlaubten Bereich liegt)
    /// </summary>
    bool CheckIndex(int iIndex)
    {
      if (iIndex >= TextureCount || iIndex < 0)
        return false;
      return true;
    }
    /// <summary>
    /// Unlike GetTexture, it returns null after Dispose instead of throwing, because TextureCount
    /// is then 0.
    /// </summary>
    internal LoadedTexture GetTextureInfo(int iIndex)
    {
      if (!CheckIndex(iIndex))
        return null;

      LoadedTexture tex = _listLoadedTextures[iIndex];

      return tex;
    }
    /// <summary>
    /// Returns false for out-of-range indices, null slots and a disposed pool.
    /// </summary>
    internal bool HasAlpha(int iIndex)
    {
      if (!CheckIndex(iIndex))
        return false;

      LoadedTexture tex = _listLoadedTextures[iIndex];

      return tex != null ? tex.HasAlpha : false;
    }

    internal bool HasTextureOnlyAlphaTest(int iIndex)
    {
      if (_listLoadedTextures == null)
        throw new ObjectDisposedException("Texture pool is not initialized");

      if (!CheckIndex(iIndex))
        return false;

      LoadedTexture tex = _listLoadedTextures[iIndex];

      return tex != null ? tex.HasTextureOnlyAlphaTest : false;

    }

    /// <summary>
    /// Returns PathSerialize, which is either the source file or its temporary copy.
    /// </summary>
    internal string GetTextureOnFileSystem(int iIndex)
    {
      if (_listLoadedTextures == null)
        throw new ObjectDisposedException("Texture pool is not initialized");

      if (!CheckIndex(iIndex))
        return null;

      LoadedTexture tex = _listLoadedTextures[iIndex];

      if (tex != null)
        return tex.PathSerialize;

      return null;
    }
    #endregion

    /// <summary>
    /// Deletes each temporary copy, disposes each texture, then drops the list and the index so
    /// that the accessors see a disposed pool. The static temp folder is also deleted and reset, so
    /// the next temporary copy from any pool creates a new one through GetTempPath.
    /// </summary>
    public void Dispose()
    {
      if (this._listLoadedTextures != null)
      {
        for (int i = 0; i < this._listLoadedTextures.Count; i++)
        {
          if (this._listLoadedTextures[i] != null)
          {
            if (this._listLoadedTextures[i].PathSerializeIsTemporary)
            {
              Shared.Classes.Tools.SaveDeleteFile(this._listLoadedTextures[i].PathSerialize);
            }

            Texture tex = this._listLoadedTextures[i].Texture;
            if (tex != null)
            {
              tex.Dispose();
            }
            this._listLoadedTextures[i] = null;
          }
        }
        this._listLoadedTextures = null;
      }

      if (this._dicTextureIndex != null)
      {
        this._dicTextureIndex.Clear();
        this._dicTextureIndex = null;
      }

      if (_tempPath != null && Directory.Exists(_tempPath))
      {
        Shared.Classes.Tools.SaveDeleteDirectory(_tempPath, true, false, true);
      }
      _tempPath = null;
    }

    /// <summary>
    /// Returns an empty enumerator after Dispose.
    /// </summary>
    public IEnumerator<Texture> GetEnumerator()
    {
      if (_listLoadedTextures != null)
        return _listLoadedTextures.Where(t => t != null).Select(t => t.Texture).GetEnumerator();

      return new System.Collections.Generic.List<Texture>().GetEnumerator();
    }

    #region IEnumerable Member

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    #endregion

    #region Eigenschaften

    int _readyTexturesCount = 0;

    private static string _strTempPath;

    /// <summary>
    /// Taken from the static counter in the constructor, so each new pool gets the next number.
    /// </summary>
    private readonly int _iInstance;

    private static int _iInstanceCounter = 0;
    #endregion
  }
}
