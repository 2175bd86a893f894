/*
 * Compass and legend come from the loaded model's extras and arrive through callbacks; elements
 * made by callers go into the same lock-guarded list, while recorder logos sit in a second list
 * outside that lock. OnHudElementDisposed takes an element out of both lists and clears the
 * compass or legend slot, so disposing an element is how it leaves the HUD. Device loss, device
 * reset, rendering and disposal are passed on to every element through the Elements snapshot.
 * Visibility changes and newly fetched extras ask the host to redraw through the render invoker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CityViewer.XML.Types;
using MelnoNo.BasicRuntime.Extras;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Hud
{
    /// <summary>
    /// Holds the screen-space elements over the 3D view: the model's compass and legend (extras
    /// of the model), the recorder logos and elements that callers create, and draws the visible
    /// ones in screen coordinates after the scene.
    /// </summary>
    public class HudManager : IDisposable
    {
        /// <summary>
        /// Relative names of the extras that OnModelLoaded requests from the model's ExtraManager.
        /// </summary>
        private const string CompassExtra = @"extras\compass.png";
        private const string LegendExtra = @"extras\legend.png";

        protected GraphicsDevice _dxDevice;
        /// <summary>
        /// Not guarded by the lock on _listElements; null means there are no logos, and
        /// RemoveRecorderLogos sets it back to null.
        /// </summary>
        protected List<HudElement> _listRecorderLogos;
        /// <summary>
        /// Called by Redraw to ask the host for a new frame; may be null, in which case nothing is
        /// redrawn.
        /// </summary>
        private readonly MethodInvoker _miRender;
        private readonly List<HudElement> _listElements = new List<HudElement>();
        private HudElement _elemCompass;
        private HudElement _elemLegend;
        /// <summary>
        /// Kept apart from the elements so that a setting made before the extra arrives still
        /// applies when OnExtraReady creates it; the compass starts visible and the legend hidden.
        /// </summary>
        private bool _bShowCompass = true;
        private bool _bShowLegend;

        protected internal HudManager(GraphicsDevice dxDevice, MethodInvoker miRender)
        {
            _dxDevice = dxDevice;
            _miRender = miRender;
        }

        /// <summary>Raised when the legend of a loaded model has been fetched, or failed to.</summary>
        public event EventHandler LegendFetched;

        public bool ShowCvLogo { get; set; }

        public bool ShowCompass
        {
            get { return _bShowCompass; }
            set
            {
                _bShowCompass = value;
                // Only an element that already exists is changed; a later one takes the stored
                // flag instead.
                if (_elemCompass != null)
                    _elemCompass.Visible = value;
                Redraw();
            }
        }

        public bool ShowLegend
        {
            get { return _bShowLegend; }
            set
            {
                _bShowLegend = value;
                if (_elemLegend != null)
                    _elemLegend.Visible = value;
                Redraw();
            }
        }

        /// <summary>True once the loaded model has delivered a legend.</summary>
        public bool LegendAvailable { get { return _elemLegend != null; } }

        public ElementScaleMode CompassScaleMode { get; set; }
        public float CompassScaleFactor { get; set; } = 1f;
        public CompassSourcePriority CompassPriority { get; set; }
        public ElementScaleMode LegendScaleMode { get; set; }
        public float LegendScaleFactor { get; set; } = 1f;

        /// <summary>Creates a visible element over the given screen rectangle.</summary>
        public HudElement CreateHudElement(int iTop, int iLeft, int iBottom, int iRight, Stream streamTexture)
        {
            var e = new HudElement(this, _dxDevice, iTop, iLeft, iBottom, iRight, streamTexture);
            // Locked because OnExtraReady, running from the extras callbacks, adds to the same
            // list.
            lock (_listElements)
                _listElements.Add(e);
            return e;
        }

        public void RemoveRecorderLogos()
        {
            if (_listRecorderLogos == null)
                return;
            // The list is copied first, because disposing an element can reach
            // OnHudElementDisposed, which removes it from _listRecorderLogos while the loop runs.
            foreach (HudElement e in _listRecorderLogos.ToArray())
                e.Dispose();
            _listRecorderLogos = null;
        }

        internal void OnHudElementDisposed(HudElement element)
        {
            lock (_listElements)
                _listElements.Remove(element);
            // The logo list is changed without the lock.
            _listRecorderLogos?.Remove(element);
            if (element == _elemCompass)
                _elemCompass = null;
            if (element == _elemLegend)
                _elemLegend = null;
        }

        internal void OnModelLoaded(ExtraManager extras)
        {
            // When the fetch fails, OnExtraReady returns null and the ?? keeps the compass element
            // that was already there.
            extras.GetExtra(CompassExtra, (s, e) => _elemCompass = OnExtraReady(e.Value, ElementPosition.rTOP_RIGHT, _bShowCompass) ?? _elemCompass);
            extras.GetExtra(LegendExtra, (s, e) =>
            {
                _elemLegend = OnExtraReady(e.Value, ElementPosition.bgBOTTOM_LEFT, _bShowLegend) ?? _elemLegend;
                // Raised whether or not the legend could be made, so handlers check
                // LegendAvailable to learn the outcome.
                LegendFetched?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>Makes a corner element from a fetched extra file (name, local path, error).</summary>
        private HudElement OnExtraReady(Triple<string, string, Exception> extra, ElementPosition position, bool bVisible)
        {
            // Null means no element: there is no result, the fetch reported an error in value3,
            // the local path is empty or missing, or the manager has already been disposed.
            if (extra == null || extra.value3 != null || string.IsNullOrEmpty(extra.value2) || !File.Exists(extra.value2) || _dxDevice == null)
                return null;
            var e = new HudElement(this, _dxDevice, position, extra.value2) { Visible = bVisible };
            lock (_listElements)
                _listElements.Add(e);
            Redraw();
            return e;
        }

        internal void OnModelClosed()
        {
            // The fields are not cleared here; that happens when the disposal reaches
            // OnHudElementDisposed.
            _elemCompass?.Dispose();
            _elemLegend?.Dispose();
        }

        internal void OnLostDevice()
        {
            foreach (HudElement e in Elements)
                e.OnLostDevice();
        }

        internal void OnResetDevice()
        {
            foreach (HudElement e in Elements)
                e.OnResetDevice();
        }

        /// <summary>
        /// A fresh copy, caller elements first and recorder logos after them, so loops can run
        /// without holding the lock and survive elements being removed meanwhile.
        /// </summary>
        private IList<HudElement> Elements
        {
            get
            {
                var list = new List<HudElement>();
                lock (_listElements)
                    list.AddRange(_listElements);
                if (_listRecorderLogos != null)
                    list.AddRange(_listRecorderLogos);
                return list;
            }
        }

        internal void Render(Effects.Effect effect, VertexDeclaration declaration, Camera camera)
        {
            // After Dispose the device is null, so a late render call draws nothing.
            if (_dxDevice == null)
                return;
            // Elements are drawn in snapshot order, so recorder logos land on top of the other
            // elements, all with linear filtering.
            foreach (HudElement e in Elements)
                e.Render(TextureFilter.Linear, TextureFilter.Linear);
        }

        private void Redraw()
        {
            _miRender?.Invoke();
        }

        public void Dispose()
        {
            // The logos go first, so the loop that follows only has the caller, compass and legend
            // elements left to dispose.
            RemoveRecorderLogos();
            foreach (HudElement e in Elements)
                e.Dispose();
            _dxDevice = null;
        }
    }
}
