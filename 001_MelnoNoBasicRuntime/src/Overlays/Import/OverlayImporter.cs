using System;
using System.Collections.Generic;

using NetTopologySuite.Geometries;


using Microsoft.Xna.Framework.Graphics;

using SlimMath;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Properties;

namespace MelnoNo.BasicRuntime.Overlays.Import
{
	/// <summary>
	/// The handler for picking correct overlay importer for specified filename
	/// </summary>
	internal class OverlayImporter : IDisposable
	{
		private IList<AbstractReader> _listReaders;
		internal OverlayImporter()
		{
			_listReaders = new List<AbstractReader>();
		}

		public void AddImporter(AbstractReader reader)
		{
			_listReaders.Add(reader);
		}
		/// <summary>
		/// Wrapper function for importing the right file type with the correct OverlayReader instance attached
		/// </summary>
		/// <param name="dxDevice"></param>
		/// <param name="strFilename"></param>
		/// <param name="fResolution"></param>
		/// <param name="bIsGeoreferenced"></param>
		/// <param name="bExplodeGroups"></param>
		/// <returns></returns>
		internal OverlayImportInfo Import(GraphicsDevice dxDevice, string strFilename, float fResolution, bool bIsGeoreferenced, bool bExplodeGroups)
		{
			if (_listReaders != null)
			{
				var ext = System.IO.Path.GetExtension(strFilename);
				// try to find the right accessor
				foreach (AbstractReader reader in _listReaders)
				{
					if (reader.SupportsExtension(ext))
					{
						// These settings are set on the shared reader instance and stay in effect
						// for later imports.
						reader.TextureResolution = fResolution;
						reader.ImportGeoreferenced = bIsGeoreferenced;
						reader.ExplodeGroups = bExplodeGroups;
						return reader.Read(dxDevice, strFilename);
					}
				}
			}
			throw new Exception(Resources.strNoSuitableOverlayImporter);
		}

		/// <summary>
		/// Wraps all dispose methods in the importers
		/// </summary>
		public void Dispose()
		{
			if (_listReaders != null)
			{
				foreach (AbstractReader a in _listReaders)
				{
					// The importer disposes every reader it was given, so readers passed to
					// AddImporter are owned by it.
					a.Dispose();
				}
				_listReaders.Clear();
				_listReaders = null;
			}
		}
	}
}
