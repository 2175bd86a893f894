/*
 * Owns the feature layers shown over the model and the sources they read from. It creates layers
 * either directly or through a queue drained by one background thread. The layer list and source
 * cache are shared between that thread and the caller's thread, and m_vecLayers serves as the lock
 * for both. Most readers copy the list under the lock and work on the copy, so layer calls run
 * without holding it. Camera region changes and collision-load callbacks drive overlay re-queries
 * and height updates. Dispose stops the loader thread before it tears down the layers and sources.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Text;
using MelnoNo.BasicRuntime.Utils;
using CityViewer.XML.Tools;
using log4net;
using Shared;
using Shared.CCF3;
using Shared.Classes;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    class FeatureTool : IDisposable
    {
        /// <summary>
        /// Source cache. CreateLayer looks it up by the source string it is given but stores each
        /// source under pSource.Id, so a source is reused only when those two match.
        /// </summary>
        private readonly Dictionary<string, FeatureSource> m_mapSources;
        /// <summary>
        /// Layer positions are the public layer ids. RemoveAt shifts later layers down, so removing
        /// index 1 of three layers makes the former index 2 become index 1.
        /// </summary>
        private readonly List<FeatureLayer> m_vecLayers;

        internal readonly DesktopRuntime _runtime;
        internal IOverlayFactory _OverlayFactory;
        internal TextRenderingManager _TextRenderingManager;

        /// <summary>
        /// Loader thread state. m_csLoading guards m_listCreationParams, which is a FIFO queue of
        /// pending async creations, and m_evtLoading wakes the thread when work is queued or on
        /// shutdown.
        /// </summary>
        private Thread m_hLoadingThread;
        private bool m_bTerminateLoading;
        private readonly Object m_csLoading = new Object();
        private EconomicResetEvent m_evtLoading;
        private List<LayerCreationParams> m_listCreationParams;

        private double _minX, _minY, _maxX, _maxY;

        public int LayerCount
        {
            get { return m_vecLayers.Count; }
        }

        public event FeatureService.FeatureLayerCreatedCallback  FeatureLayerCreated;
        public event FuncIn<String> FeatureLayerRemoved;
        public event FeatureService.FeatureLayerCreationFailedCallback FeatureLayerCreationFailed;

        /// <summary>
        /// Subscribes to camera region changes and collision-load callbacks at construction, so
        /// _runtime must already expose a Camera and a Model.
        /// </summary>
        public FeatureTool(DesktopRuntime runtime, IOverlayFactory overlayFactory, TextRenderingManager textRenderingManager)
        {
            _runtime = runtime;
            _OverlayFactory = overlayFactory;
            _TextRenderingManager = textRenderingManager;

            m_vecLayers = new List<FeatureLayer>();
            m_mapSources = new Dictionary<string, FeatureSource>();

            m_evtLoading = new EconomicResetEvent(false);
            m_listCreationParams = new List<LayerCreationParams>();

            _runtime.Camera.RoIModified += CameraOnRoIModified;

            _runtime.Model.RegisterCollisionLoadframeCallbacks(OnBeginCallingCollisionLoadedCallbacks,
                                                               OnEndCallingCollisionLoadedCallbacks);
        }

        private void OnBeginCallingCollisionLoadedCallbacks(object sender, EventArgs<BlockIdx> args)
        {
            return;
        }

        /// <summary>
        /// Copies the list under the lock so UpdateHeights runs on each layer without blocking
        /// layer creation or removal.
        /// </summary>
        private void OnEndCallingCollisionLoadedCallbacks(object sender, EventArgs<BlockIdx> args)
        {
            List<FeatureLayer> vecLayers;
            lock (m_vecLayers)
            {
                vecLayers = new List<FeatureLayer>(m_vecLayers);
            }

            foreach (var pLayer in vecLayers)
            {
                pLayer.UpdateHeights();
            }
        }

        /// <summary>
        /// When called off the render window's thread, it re-posts itself there with BeginInvoke
        /// and returns. The query and render then always happen on that thread, and only once a
        /// model is loaded.
        /// </summary>
        private void CameraOnRoIModified(object sender, EventArgs<RectangleBlockGrid> eventArgs)
        {
            if (_runtime.RenderWindowWrapper.InvokeRequired)
            {
                _runtime.RenderWindowWrapper.BeginInvoke(new EventHandler<EventArgs<RectangleBlockGrid>>(CameraOnRoIModified), new object[] { sender, eventArgs });
                return;
            }

            if (_runtime != null)
            {
                if (_runtime.IsModelLoaded)
                {
                    double minX, minY, maxX, maxY;
                    _runtime.Model.GetVisibleBoundingBox(out minX, out minY, out maxX, out maxY);
                    QueryAllFeatureOverlays(minX, minY, maxX, maxY);
                }
            }
        }


        /// <summary>
        /// Each layer fills a fresh list that is not kept here. The arguments go out as minX, maxX,
        /// minY, maxY, an order unlike this method's own. One Render follows the loop over all
        /// layers.
        /// </summary>
        private void QueryAllFeatureOverlays(double minX, double minY, double maxX, double maxY)
        {
            List<FeatureLayer> vecLayers;
            lock (m_vecLayers)
            {
                vecLayers = new List<FeatureLayer>(m_vecLayers);
            }
            foreach (var pLayer in vecLayers)
            {
                var overlays = new List<Overlay>();
                pLayer.QueryFeatureOverlays(minX, maxX, minY, maxY,  overlays);
            }

            _runtime.Render();
        }

        internal void RequestRender()
        {
            _runtime.Render();
        }

        internal void OnFeatureLayersUpdated()
        {
        }

        internal void OnFeatureLayerCreationFailed(String pszName, String pszSource)
        {
            if (FeatureLayerCreationFailed != null)
            {
                FeatureLayerCreationFailed(pszName, pszSource);
            }
        }

        internal void OnFeatureLayerCreated(String pszName, String pszSource, int iId)
        {
            if (FeatureLayerCreated != null)
            {
                FeatureLayerCreated(pszName, pszSource, iId);
            }
        }

        /// <summary>
        /// Works by list index. The layer is disposed before its source's RefCount is read, and the
        /// source is removed from the cache and disposed once that count is zero or below. An
        /// exception inside the lock is only logged, and the removal event, render and true result
        /// still follow.
        /// </summary>
        public Boolean RemoveLayer(int iLayer)
        {
            FeatureLayer pLayer = GetLayer(iLayer);
            if (pLayer == null) return false;

            lock (m_vecLayers)
            {
                try
                {
                    FeatureSource pSource = pLayer.Source;
                    m_vecLayers[iLayer].Dispose();
                    m_vecLayers.RemoveAt(iLayer);
                    if (pSource.RefCount <= 0)
                    {
                        m_mapSources.Remove(pSource.Id);
                        pSource.Dispose();
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(GetType()).Error(e.Message, e);
                }

            }
            if (FeatureLayerRemoved != null)
            {
                FeatureLayerRemoved(pLayer.Name);
            }

            RequestRender();

            return true;
        }


        public FeatureLayer GetLayer(int iLayer)
        {
            FeatureLayer pResult = null;
            lock (m_vecLayers)
            {
                if (iLayer >= 0 && iLayer < m_vecLayers.Count)
                {
                    pResult = m_vecLayers[iLayer];
                }
            }
            return pResult;
        }

        /// <summary>
        /// Returns the first layer whose Name matches, or -1 for a null, empty or unknown name.
        /// </summary>
        internal int GetLayerIndex(String strLayerName)
        {
            int iResult = -1;
            if (string.IsNullOrEmpty(strLayerName))
            {
                return -1;
            }
            lock (m_vecLayers)
            {
                try
                {
                    int iLayer = 0;
                    foreach (var pLayer in m_vecLayers)
                    {
                        if (pLayer.Name == strLayerName)
                        {
                            return iLayer;
                        }
                        iLayer++;
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(GetType()).Error(e.Message, e);
                }
            }
            return iResult;
        }

        /// <summary>
        /// Uses the list's own equality lookup and returns -1 for null or absent layers.
        /// </summary>
        internal int GetLayerIndex(FeatureLayer pLayer)
        {
            int iResult = -1;
            if (pLayer == null)
            {
                return -1;
            }
            lock (m_vecLayers)
            {
                try
                {
                    iResult = m_vecLayers.IndexOf(pLayer);
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(GetType()).Error(e.Message, e);
                }
            }
            return iResult;
        }


        public void OnFeatureSelected(uint iId, int getLayerIndex, bool bSelected, string szAction)
        {
        }

        /// <summary>
        /// Each layer has its own try block, so one layer failing to unselect does not stop the
        /// others.
        /// </summary>
        public void ClearSelection(bool bSilent)
        {
            List<FeatureLayer> vecLayers;
            lock (m_vecLayers)
            {
                vecLayers = new List<FeatureLayer>(m_vecLayers);
            }
            try
            {
                foreach (var pLayer in vecLayers)
                {
                    try
                    {
                        pLayer.UnselectAllFeatures(bSilent);
                    }
                    catch (Exception e)
                    {
                        LogManager.GetLogger(GetType()).Error(e.Message, e);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Loader loop. It first reports readiness so StartLoading can return, then takes queued
        /// parameters in FIFO order. When the queue is empty it blocks in WaitForWork and checks
        /// the terminate flag only after waking, so entries already queued are processed before the
        /// thread exits. Each entry goes through the synchronous CreateLayer, so results arrive as
        /// events. Exceptions are logged and the loop continues.
        /// </summary>
        private void CreationThreadProcedure(Object o)
        {
            WaitForThreads waitForThreadCreation = (WaitForThreads)o;
            if (waitForThreadCreation != null)
            {
                waitForThreadCreation.ThreadReady();
            }
            for (;;)
            {
                try
                {
                    LayerCreationParams pParams = null;

                    lock (m_csLoading)
                    {
                        try
                        {
                            if (m_listCreationParams.Count > 0)
                            {
                                pParams = m_listCreationParams[0];
                                m_listCreationParams.RemoveAt(0);
                            }
                        }
                        catch (Exception e)
                        {
                            LogManager.GetLogger(GetType()).Error(e.Message, e);
                        }
                    }

                    if (pParams == null)
                    {
                        m_evtLoading.WaitForWork();
                        if (m_bTerminateLoading) break;
                        lock (m_csLoading)
                        {
                            try
                            {
                                if (m_listCreationParams.Count > 0)
                                {
                                    pParams = m_listCreationParams[0];
                                    m_listCreationParams.RemoveAt(0);
                                }
                            }
                            catch (Exception e)
                            {
                                LogManager.GetLogger(GetType()).Error(e.Message, e);
                            }
                        }
                    }

                    if (pParams != null)
                    {
                        CreateLayer(pParams.szName, pParams.szSource,
                                    pParams.LayerAttributes,
                                    pParams.szLabelAttribute, pParams.szHeightAttribute, pParams.szScaleAttribute,
                                    pParams.szColorAttribute, pParams.szActionAttribute, pParams.szSymbolAttribute,
                                    pParams.sourceType, pParams.szUserPwd, pParams.bHideInitially);
                    }

                }
                catch (Exception e)
                {
                    LogManager.GetLogger(GetType()).Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Starts the loader thread only on the first call and blocks until the thread has
        /// signalled through WaitForThreads that it is running.
        /// </summary>
        private void StartLoading()
        {
            if (m_hLoadingThread == null)
            {
                m_bTerminateLoading = false;
                WaitForThreads threadSyncCreation = new WaitForThreads(1);
                m_hLoadingThread = new Thread(CreationThreadProcedure)
                    {
                        Name = "CreationThreadProcedure"
                    };
                m_hLoadingThread.Start(threadSyncCreation);
                threadSyncCreation.Wait();
            }
        }

        /// <summary>
        /// Sets the flag before signalling so the woken thread sees it and breaks. If the thread
        /// does not finish, it is aborted and then joined without a timeout.
        /// </summary>
        private void StopLoading()
        {
            try
            {
                if (m_hLoadingThread != null)
                {
                    m_bTerminateLoading = true;
                    EconomicResetEvent.SignalWork(m_evtLoading);
                    // If the thread is asleep, wait 2 seconds for it to stop normally
                    if (!m_hLoadingThread.Join(2000))
                    {
                        LogManager.GetLogger(GetType()).Debug("Calling" + m_hLoadingThread.Name + ".Abort() in FeatureTool.StopLoading()");
                        m_hLoadingThread.Abort();
                    }
                    m_hLoadingThread.Join();
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Refreshes text on a copy of the layer list, outside the lock.
        /// </summary>
        public void Update()
        {
            List<FeatureLayer> vecLayers;
            lock (m_vecLayers)
            {
                vecLayers = new List<FeatureLayer>(m_vecLayers);
            }

            foreach (FeatureLayer pLayer in vecLayers)
            {
                pLayer.UpdateText();
            }
        }

        /// <summary>
        /// Returns the new layer's index, or -1 on failure. A cached source is reused. Otherwise a
        /// DATABASE type builds a SpatialiteFeatureSource, while SOS and any other type leave no
        /// source and the call fails. The index is the list count before adding, so with two layers
        /// the new one gets index 2.
        /// </summary>
        public int CreateLayer(String pszName, String pszSource, List<Pair<String, int>> layerAttributes, String pszLabelAttribute, String pszHeightAttribute, String pszScaleAttribute, String pszColorAttribute, String pszActionAttribute, String pszSymbolAttribute, FEATURE_SOURCE_TYPE sourceType, String pszUserPwd, Boolean bHideInitially)
        {
            FeatureSource pSource = null;
            FeatureLayer pLayer = null;
            int iLayer = -1;
            lock (m_vecLayers)
            {
                try
                {
                    FeatureSource pCachedSource;
                    if (!m_mapSources.TryGetValue(pszSource, out pCachedSource))
                    {
                        switch (sourceType)
                        {
                            case FEATURE_SOURCE_TYPE.DATABASE:
                                pSource = new SpatialiteFeatureSource(pszSource);
                                break;
                            case FEATURE_SOURCE_TYPE.SOS:
                                {
                                    System.Diagnostics.Debugger.Break();
                                }
                                break;
                        }
                        // A source that reports itself uninitialized is disposed at once and
                        // treated as a failure.
                        if (pSource != null && pSource.IsInitialized == false)
                        {
                            pSource.Dispose();
                            pSource = null;
                        }
                    }
                    else
                    {
                        pSource = pCachedSource;
                    }

                    if (pSource != null)
                    {
                        iLayer = m_vecLayers.Count;
                        pLayer = pSource.CreateLayer(pszName, layerAttributes,  pszLabelAttribute,
                            pszHeightAttribute, pszScaleAttribute, pszColorAttribute, pszActionAttribute,
                            pszSymbolAttribute, bHideInitially, this);
                        if (pLayer != null)
                        {
                            m_vecLayers.Add(pLayer);
                            // The indexer adds the source or overwrites the existing entry for the
                            // same Id.
                            m_mapSources[pSource.Id] = pSource;
                        }
                        else
                        {
                            // On failure the local reference is cleared only when no layer holds
                            // the source. The source is not disposed here.
                            iLayer = -1;
                            if (pSource.RefCount == 0)
                            {
                                pSource = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(GetType()).Error(e.Message, e);
                }
            }

            // Events are raised after the lock is released, so handlers run without holding
            // m_vecLayers. Exactly one of created or failed fires.
            if (iLayer >= 0)
            {
                OnFeatureLayerCreated(pszName, pszSource, iLayer);
            }
            else
            {
                OnFeatureLayerCreationFailed(pszName, pszSource);
            }
            if (iLayer >= 0)
            {
                OnFeatureLayersUpdated();
            }

            return iLayer;
        }

        /// <summary>
        /// Only non-empty strings are copied, so null or empty arguments leave the defaults of
        /// LayerCreationParams. The thread is started before the entry is queued, and the event is
        /// signalled after. The outcome is reported only through the created and failed events.
        /// </summary>
        public void CreateLayerAsync(String pszName, String pszSource, List<Pair<String, int>> layerAttributes, String pszLabelAttribute, String pszHeightAttribute, String pszScaleAttribute, String pszColorAttribute, String pszActionAttribute, String pszSymbolAttribute, FEATURE_SOURCE_TYPE sourceType, String pszUserPwd, Boolean bHideInitially)
        {
            LayerCreationParams pLayerCreationParams = new LayerCreationParams(this);
            if (!string.IsNullOrEmpty(pszName))
            {
                pLayerCreationParams.szName = pszName;
            }
            if (!string.IsNullOrEmpty(pszSource))
            {
                pLayerCreationParams.szSource = pszSource;
            }
            if (!string.IsNullOrEmpty(pszLabelAttribute))
            {
                pLayerCreationParams.szLabelAttribute = pszLabelAttribute;
            }
            if (!string.IsNullOrEmpty(pszHeightAttribute))
            {
                pLayerCreationParams.szHeightAttribute = pszHeightAttribute;
            }
            if (!string.IsNullOrEmpty(pszScaleAttribute))
            {
                pLayerCreationParams.szScaleAttribute = pszScaleAttribute;
            }
            if (!string.IsNullOrEmpty(pszColorAttribute))
            {
                pLayerCreationParams.szColorAttribute = pszColorAttribute;
            }
            if (!string.IsNullOrEmpty(pszActionAttribute))
            {
                pLayerCreationParams.szActionAttribute = pszActionAttribute;
            }
            if (!string.IsNullOrEmpty(pszSymbolAttribute))
            {
                pLayerCreationParams.szSymbolAttribute = pszSymbolAttribute;
            }
            if (!string.IsNullOrEmpty(pszUserPwd))
            {
                pLayerCreationParams.szUserPwd = pszUserPwd;
            }
            pLayerCreationParams.sourceType = sourceType;
            pLayerCreationParams.bHideInitially = bHideInitially;
            pLayerCreationParams.LayerAttributes = layerAttributes;

            StartLoading();
            lock (m_csLoading)
            {
                m_listCreationParams.Add(pLayerCreationParams);
            }
            EconomicResetEvent.SignalWork(m_evtLoading);
        }

        /// <summary>
        /// The loader is stopped first so it cannot add layers during teardown. Pending requests
        /// are then discarded, and layers are disposed before the sources they use.
        /// </summary>
        public void Dispose()
        {
            StopLoading();
            lock (m_csLoading)
            {
                m_listCreationParams.Clear();
            }
            lock (m_vecLayers)
            {
                foreach (FeatureLayer pLayer in m_vecLayers)
                {
                    pLayer.Dispose();
                }
                m_vecLayers.Clear();

                foreach (FeatureSource pSource in m_mapSources.Values)
                {
                    pSource.Dispose();
                }
                m_mapSources.Clear();
            }

            if (m_evtLoading != null)
            {
                m_evtLoading.Dispose();
                m_evtLoading = null;
            }

        }

        public void BeginBulkManipulation()
        {
        }

        public void EndBulkManipulation()
        {
        }

        /// <summary>
        /// iLayer must be a valid index, because GetLayer returns null otherwise.
        /// </summary>
        public BoundingBox3D GetFeatureBoundingBox(int iLayer, String strId)
        {
            return GetLayer(iLayer).GetFeatureBoundingBox(strId);
        }

        /// <summary>
        /// Marshals to the render window's thread the same way CameraOnRoIModified does, but
        /// queries without checking IsModelLoaded.
        /// </summary>
        public void SignalUpdateFeatures()
        {
            if (_runtime.RenderWindowWrapper.InvokeRequired)
            {
                _runtime.RenderWindowWrapper.BeginInvoke(new Func(SignalUpdateFeatures), null);
                return;
            }

            double minX, minY, maxX, maxY;
            _runtime.Model.GetVisibleBoundingBox(out minX, out minY, out maxX, out maxY);
            QueryAllFeatureOverlays(minX, minY, maxX, maxY);
        }
    }
}
