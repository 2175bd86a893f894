/*
 * Draws the overlays held in the visible raster grids through two entry points, one for textured
 * overlays and one for colored ones. Each copies the visible grid list under a lock and groups
 * visible overlays by prototype, testing large overlays against the view frustum. It then draws
 * opaque parts first and deferred alpha parts afterwards in two alpha-blended passes. Both open
 * and close the _recentlyRenderedSomething bracket only when no render is already open, and
 * restore depth bias and fog afterwards. ShapeCreationParameter, also here, bundles default style,
 * width and colors for creating a shape.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.CCF;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using static Shared.Classes.Tools;
using CityViewer.XML.Types;
using MapTools;
using System;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;


namespace MelnoNo.BasicRuntime.Overlays
{
	internal partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
	{
		#region Fields

        /// <summary>
        /// Style that every new ShapeCreationParameter starts with.
        /// </summary>
        public static readonly SimpleFeatureStyle DefaultStyle = SimpleFeatureStyle.PolyExtruded;

        #endregion

        #region Internal Methods

        /// <summary>
        /// Draws every visible textured overlay of the visible grids, grouped by prototype, plus
        /// the grids' own implicit overlays. Opaque parts come first; alpha parts that the
        /// prototypes hand back are drawn afterwards.
        /// </summary>
        internal void RenderTextured(BasicRuntime runtime, GraphicsDevice dxDevice,
                                     Camera cam, Effect effect)
        {
            // Only the outermost caller opens the bracket. If BeginRender is already open, a
            // nested call neither begins nor ends it, so the enclosing caller's EndRender stays
            // the only one.
            bool bCleanUp = _recentlyRenderedSomething.BeginRenderCalled == false;
            if (bCleanUp)
                _recentlyRenderedSomething.BeginRender();

            // Fog is switched on with (true, false) here and switched back with (false, true) at
            // the end; both steps use the same flag.
            bool fog = runtime.EnvironmentManager.CurrentEnvironment.FogEnabled;
            if (fog)
                runtime.SetEffectFogOptions(effect, true, false);

            // Saved so that any depth bias change made while drawing is undone before returning.
            var fOldDepthBias = dxDevice.RenderState.DepthBias;

            // Unlike RenderColored, which takes the depth-pass flag as a parameter, this method
            // works it out from the shadow manager and passes it to every prototype draw.
            bool inShadowDepthPass = runtime.Model.ShadowManager.Enabled && runtime.Model.ShadowManager.InDepthPass;

            List<OverlayGrid> listVisibleRaster;
        
            // The grids are copied under the lock, so the loops below iterate the copy without
            // holding the lock. The overlay collections inside each grid are still live.
            lock (VisibleRasterRenderLock)
            {
                listVisibleRaster = new List<OverlayGrid>(_listVisibleRaster);
            }

            Dictionary<OverlayPrototype, IList<Overlay>> dicTexturedGeometriesToRender;
            IList<OverlayGrid> listRasterGridsToRender;

            // Retry budget for building the draw lists. Each InvalidOperationException costs one
            // try: 3 becomes 2, then 1, and a third failure reaches 0 and rethrows.
            int iMaxTries = 3;
            while (true)
            {
                try
                {

                    // Rebuilt from scratch on every attempt, so entries gathered by a failed
                    // attempt are thrown away.
                    dicTexturedGeometriesToRender = new Dictionary<OverlayPrototype, IList<Overlay>>();
                    listRasterGridsToRender = new List<OverlayGrid>();
                    // This local list only feeds the has-rendered check below; alpha implicit
                    // overlays are drawn later from listRasterGridsToRender.
                    IList<OverlayGrid> listAlphaRasterGridsToRender = new List<OverlayGrid>();
                    foreach (OverlayGrid grid in listVisibleRaster)
                    {
                        foreach (Overlay overlay in grid.TexturedOverlays)
                        {
                            if (overlay.Visible)
                            {
                                // Overlays below this vertex count skip the frustum test and are
                                // always queued when visible. With 499 vertices an overlay is
                                // queued; with 500 it is queued only if its box is non-null and
                                // inside the frustum.
                                const int iMinVertexCountForFrustumCulling = 500;
                                if (overlay.VertexCount >= iMinVertexCountForFrustumCulling)
                                {
                                    //frustum culling
                                    if (overlay.BoundingBox != null && cam.IsBoxInViewFrustum(overlay.BoundingBox))
                                    {
                                        IList<Overlay> list;
                                        // TryGetValue leaves list null when the prototype has no
                                        // entry yet, so the first overlay of each prototype
                                        // creates its list.
                                        dicTexturedGeometriesToRender.TryGetValue(overlay.Prototype, out list);
                                        if (list == null)
                                        {
                                            list = new List<Overlay>();
                                            dicTexturedGeometriesToRender.Add(overlay.Prototype, list);
                                        }

                                        // Overlays without custom materials go to the front and
                                        // those with custom materials to the back, so each
                                        // prototype's list starts with its default-material
                                        // overlays. Insert(0) puts those front entries in reverse
                                        // order of discovery.
                                        if (overlay.HasCustomMaterials)
                                            list.Add(overlay);
                                        else
                                            list.Insert(0, overlay);
                                    }
                                }
                                else
                                {
                                    IList<Overlay> list;
                                    dicTexturedGeometriesToRender.TryGetValue(overlay.Prototype, out list);
                                    if (list == null)
                                    {
                                        list = new List<Overlay>();
                                        dicTexturedGeometriesToRender.Add(overlay.Prototype, list);
                                    }

                                    if (overlay.HasCustomMaterials)
                                        list.Add(overlay);
                                    else
                                        list.Insert(0, overlay);
                                }
                            }
                        }
                        // A grid can land in both lists when it has normal and alpha parts.
                        if (grid.HasNormalParts)
                            listRasterGridsToRender.Add(grid);
                        if (grid.HasAlphaParts)
                            listAlphaRasterGridsToRender.Add(grid);
                    }


                    // The flag is set as soon as anything was queued, before any draw call
                    // happens.
                    if ((listRasterGridsToRender.Count > 0) ||
                        (listAlphaRasterGridsToRender.Count > 0) ||
                        (dicTexturedGeometriesToRender.Count > 0))
                    {
                        _recentlyRenderedSomething.SetHasRenderedSomething();
                    }
                }
                catch (InvalidOperationException)
                {
                    iMaxTries--;
                    //sometimes the visible raster list is modified during enumeration here...
                    if (iMaxTries == 0)
                        throw;
                    continue;
                }

                // Reached only when the whole build succeeded without an exception.
                break;
            }

            SetRenderStatesNoAlphaBlend(dxDevice);
            _lastWorldMatrix = new Matrix();

            // Pairs each prototype entry with the alpha parts its opaque Render returned, so alpha
            // drawing can wait until all opaque geometry is down.
            List<Pair<KeyValuePair<OverlayPrototype, IList<Overlay>>, IDictionary<OverlayGeometryPart, IList<Overlay>>>> list2AlphaOverlaysToRender =
                new List<Pair<KeyValuePair<OverlayPrototype,IList<Overlay>>, IDictionary<OverlayGeometryPart,IList<Overlay>>>>();

            // first draw the non alpha parts
            foreach (KeyValuePair<OverlayPrototype, IList<Overlay>> kvp in dicTexturedGeometriesToRender)
            {
                // Render draws the opaque parts and returns, per geometry part, the overlays still
                // needing alpha drawing. An empty result means nothing is deferred for this
                // prototype.
                IDictionary<OverlayGeometryPart, IList<Overlay>> dicOverlaysWithAlpha = kvp.Key.Render(runtime, dxDevice, effect,
                                                                      kvp.Value, cam.World, RenderOverlayTextures, RenderOverlayMaterials, inShadowDepthPass);
                if (dicOverlaysWithAlpha.Count > 0)
                    list2AlphaOverlaysToRender.Add(
                        new Pair<KeyValuePair<OverlayPrototype, IList<Overlay>>, IDictionary<OverlayGeometryPart, IList<Overlay>>>(kvp, dicOverlaysWithAlpha));
            }

            // Grid implicit overlays are drawn after all prototype opaque geometry and before any
            // alpha blending is set.
            foreach (var grid in listRasterGridsToRender)
            {
                grid.RenderNormalImplicitOverlays(dxDevice, effect);
            }

            // The alpha blend state is set only when at least one prototype deferred parts.
            if (list2AlphaOverlaysToRender.Count > 0)
            {
                SetRenderStatesAlphaBlend(dxDevice);

                // Pass 0 runs for every prototype before pass 1 starts for any of them. Pass 1
                // here repeats what the loop in RenderColored does with iPass 1.
                foreach (var kvp in list2AlphaOverlaysToRender)//always draw in 2 passes with 3b axis renderings
                {
                    KeyValuePair<OverlayPrototype, IList<Overlay>> kvp2 = kvp.value1;
                    IDictionary<OverlayGeometryPart, IList<Overlay>> dicOverlaysWithAlpha = kvp.value2;
                    kvp2.Key.RenderAlphaparts(dicOverlaysWithAlpha, runtime, dxDevice, effect, kvp2.Value, cam.World,
                                              RenderOverlayTextures, RenderOverlayMaterials, 0, inShadowDepthPass);
                }

                foreach (var kvp in list2AlphaOverlaysToRender)//always draw in 2 passes with 3b axis renderings
                {
                    KeyValuePair<OverlayPrototype, IList<Overlay>> kvp2 = kvp.value1;
                    IDictionary<OverlayGeometryPart, IList<Overlay>> dicOverlaysWithAlpha = kvp.value2;
                    kvp2.Key.RenderAlphaparts(dicOverlaysWithAlpha, runtime, dxDevice, effect, kvp2.Value, cam.World,
                                              RenderOverlayTextures, RenderOverlayMaterials, 1, inShadowDepthPass);
                }
            }

            // Alpha implicit overlays come last, after all prototype alpha passes, while the alpha
            // blend state may still be active.
            foreach (var grid in listRasterGridsToRender)
            {
                grid.RenderAlphaImplicitOverlays(dxDevice, effect);
            }

            // Unbinds texture slot 0 so the last overlay texture does not stay bound for later
            // draws.
            dxDevice.Textures[0] = null;

            if (fOldDepthBias != dxDevice.RenderState.DepthBias)
                dxDevice.RenderState.DepthBias = fOldDepthBias;

            if (fog)
                runtime.SetEffectFogOptions(effect, false, true);

            // Pairs with the BeginRender above, and only for the caller that opened it.
            if (bCleanUp)
                _recentlyRenderedSomething.EndRender();
        }

        /// <summary>
        /// Colored counterpart of RenderTextured. It takes the depth-pass flag from the caller, has
        /// no retry loop and does not draw grid implicit overlays. It skips all draw state changes
        /// when nothing is queued.
        /// </summary>
        internal void RenderColored(BasicRuntime runtime, GraphicsDevice dxDevice,
                                    Camera cam, Effect effect, bool bInDepthPass)
        {
            bool bCleanUp = _recentlyRenderedSomething.BeginRenderCalled == false;
            if (bCleanUp)
                _recentlyRenderedSomething.BeginRender();

            bool fog = runtime.EnvironmentManager.CurrentEnvironment.FogEnabled;
            if (fog)
                runtime.SetEffectFogOptions(effect, true, false);

            var fOldDepthBias = dxDevice.RenderState.DepthBias;


            List<OverlayGrid> listVisibleRaster;

            lock (VisibleRasterRenderLock)
            {
                listVisibleRaster = new List<OverlayGrid>(_listVisibleRaster);
            }

            // Presized with the geometry pool count as a capacity hint only; entries are still
            // added per prototype.
            Dictionary<OverlayPrototype, IList<Overlay>> dicColorGeometriesToRender = new Dictionary<OverlayPrototype, IList<Overlay>>(_dicGeometryPool.Count);

            // Grids are walked last-to-first. Together with Insert(0), this decides the final
            // order of default-material overlays in each prototype list.
            listVisibleRaster.Reverse();

            foreach (OverlayGrid grid in listVisibleRaster)
            {
                foreach(Overlay overlay in grid.ColoredOverlays)
                {
                    if (overlay.Visible)
                    {
                        const int iMinVertexCountForFrustumCulling = 500;
                        if (overlay.VertexCount >= iMinVertexCountForFrustumCulling)
                        {
                            //frustum culling
                            if (overlay.BoundingBox != null && cam.IsBoxInViewFrustum(overlay.BoundingBox))
                            {
                                IList<Overlay> list;
                                dicColorGeometriesToRender.TryGetValue(overlay.Prototype, out list);
                                if (list == null)
                                {
                                    list = new List<Overlay>();
                                    dicColorGeometriesToRender.Add(overlay.Prototype, list);
                                }

                                if (overlay.HasCustomMaterials)
                                    list.Add(overlay);
                                else
                                    list.Insert(0, overlay);
                            }
                        }
                        else
                        {
                            IList<Overlay> list;
                            dicColorGeometriesToRender.TryGetValue(overlay.Prototype, out list);
                            if (list == null)
                            {
                                list = new List<Overlay>();
                                dicColorGeometriesToRender.Add(overlay.Prototype, list);
                            }

                            if (overlay.HasCustomMaterials)
                                list.Add(overlay);
                            else
                                list.Insert(0, overlay);
                        }
                        
                    }
                }
            }

            // With nothing queued, no render state is touched, but the cleanup below still
            // restores depth bias and fog.
            if (dicColorGeometriesToRender.Count > 0)
            {
               
                #region opaque geometries

                SetRenderStatesNoAlphaBlend(dxDevice);
                _lastWorldMatrix = new Matrix();


                List<Pair<KeyValuePair<OverlayPrototype, IList<Overlay>>, IDictionary<OverlayGeometryPart, IList<Overlay>>>> list2AlphaOverlaysToRender =
                    new List<Pair<KeyValuePair<OverlayPrototype, IList<Overlay>>, IDictionary<OverlayGeometryPart, IList<Overlay>>>>();

                // first draw the non alpha parts
                foreach (KeyValuePair<OverlayPrototype, IList<Overlay>> kvp in dicColorGeometriesToRender)
                {
                    IDictionary<OverlayGeometryPart, IList<Overlay>> dicOverlaysWithAlpha = 
                        kvp.Key.Render(runtime, dxDevice, effect, kvp.Value, cam.World, RenderOverlayTextures, RenderOverlayMaterials, bInDepthPass);
                    if (dicOverlaysWithAlpha.Count > 0)
                        list2AlphaOverlaysToRender.Add(
                            new Pair<KeyValuePair<OverlayPrototype, IList<Overlay>>, IDictionary<OverlayGeometryPart, IList<Overlay>>>(kvp, dicOverlaysWithAlpha));

                }

                #endregion

                #region alpha geometries

                if (list2AlphaOverlaysToRender.Count > 0)
                {
                    SetRenderStatesAlphaBlend(dxDevice);


                    // Runs pass 0 over every deferred prototype, then pass 1, in the same order as
                    // RenderTextured.
                    for (int iPass = 0; iPass < 2; iPass++)
                    {
                        foreach (var kvp in list2AlphaOverlaysToRender)//always draw in 2 passes with 3b axis renderings
                        {
                            KeyValuePair<OverlayPrototype, IList<Overlay>> kvp2 = kvp.value1;
                            IDictionary<OverlayGeometryPart, IList<Overlay>> dicOverlaysWithAlpha = kvp.value2;
                            kvp2.Key.RenderAlphaparts(dicOverlaysWithAlpha, runtime, dxDevice, effect, kvp2.Value, cam.World,
                                                      RenderOverlayTextures, RenderOverlayMaterials, iPass, bInDepthPass);
                        }
                    }
                }
                // Inside this block the colored dictionary is non-empty, so the flag is set
                // whenever anything colored was queued.
                if ((list2AlphaOverlaysToRender.Count > 0) || (dicColorGeometriesToRender.Count > 0))
                {
                    _recentlyRenderedSomething.SetHasRenderedSomething();
                }

                #endregion
            }

            #region Cleanup

            if (fOldDepthBias != dxDevice.RenderState.DepthBias)
                dxDevice.RenderState.DepthBias = fOldDepthBias;

            if (fog)
                runtime.SetEffectFogOptions(effect, false, true);

            #endregion

            if (bCleanUp)
                _recentlyRenderedSomething.EndRender();
        }



        #endregion
    }

    /// <summary>
    /// Bundles the settings used to create a shape overlay. The constructor sets style, line width
    /// and both colors; ExtrudeMax defaults to 10 and ExtrudeMin to 0.
    /// </summary>
    public class ShapeCreationParameter
    {
        public SimpleFeatureStyle Style;
        public float LineWidth;
        public Color FillColor;
        public string Name;
        public object Tag;

        /// <summary>
        /// this defines how high an extruded object will be.
        /// </summary>
        public float ExtrudeMax = 10;

        public Color BorderColor;

        /// <summary>
        /// defines how "downwards" an object will be rendered before the other end is closed.
        /// </summary>
        public float ExtrudeMin;

        #region ctor
        /// <summary>
        /// Name and Tag stay null. The line width comes from OverlayManager.DefaultLineWidth.
        /// </summary>
        public ShapeCreationParameter()
        {
            Style = OverlayManager.DefaultStyle;
            LineWidth = OverlayManager.DefaultLineWidth;
            FillColor = Color.Wheat;
            BorderColor = Color.Black;
        }
        #endregion
    }
}
