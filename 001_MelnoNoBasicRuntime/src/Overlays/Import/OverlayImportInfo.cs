/*
 * Collects the results of one overlay import: the overlays and prototypes read, counts of
 * geometry, warning messages, texture file names and any exception. Readers fill it step by step,
 * and listeners can follow the warnings through InfoUpdated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace MelnoNo.BasicRuntime.Overlays.Import
{
    public class OverlayImportInfo
    {
        #region Event

        // Event receiver
        public event EventHandler InfoUpdated;

        #endregion // Event

        #region Local vars

        /// <summary>
        /// Backs both Warnings and WarningCount; only AddError adds to it.
        /// </summary>
        readonly IList<string> _listErrors;
        readonly IList<string> _listTextures;

        #endregion // Local vars

        #region Properties

        public AbstractReader Reader { get; set; }

        public ReadOnlyCollection<string> Warnings
        {
            // Each get wraps the live list in a new read-only view, so later AddError calls show
            // up in it, but callers can't change the list.
            get { return new ReadOnlyCollection<string>(_listErrors); }
        }

        public int WarningCount
        {
            get { return _listErrors.Count; }
        }

        public IList<Overlay> Overlays { get; set; }

        public IList<OverlayPrototype> Prototypes { get; set; }

        public int VertexCount { get; set; }

        public int IndexCount { get; set; }

        public int FaceCount { get; set; }

        public int MaterialCount { get; set; }

        public int TextureCount
        {
            get { return _listTextures.Count; }
        }

        public ReadOnlyCollection<string> Textures
        {
            get
            {
                return new ReadOnlyCollection<string>(_listTextures);
            }
        }

        public Exception Exception { get; set; }

        public object Tag { get; set; }

        #endregion // Properties

        #region Constructor

        internal OverlayImportInfo()
        {
            _listErrors = new List<string>();
            _listTextures = new List<string>();
            VertexCount = IndexCount = FaceCount = MaterialCount = 0;
        }

        #endregion // Constructor

        #region Public functions

        public void AddError(string strError)
        {
            _listErrors.Add(strError);

            // Only AddError raises InfoUpdated; AddTexture and the property setters don't.
            if(InfoUpdated != null)
                InfoUpdated(this, EventArgs.Empty);
        }

        public void AddTexture(string strTexture)
        {
            // Don't add empty strings
            string str = Path.GetFileName(strTexture);
            if(!String.IsNullOrEmpty(str))
                _listTextures.Add(str);
        }

        #endregion // Public functions
    }
}
