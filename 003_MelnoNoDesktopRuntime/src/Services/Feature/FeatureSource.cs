using System;
using System.Collections.Generic;
using System.Threading;
using CityViewer.XML.Tools;
using Shared.Classes;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// A source of feature layers, such as one database file. Layers created from it register
    /// under their name and unregister on Dispose; RefCount counts those still registered. Its Id
    /// is the source string it was created with, which FeatureTool uses as its cache key.
    /// </summary>
    internal abstract class FeatureSource : IDisposable
    {
        protected readonly string m_szSource;
        protected readonly object m_csSource = new object();
        protected readonly Dictionary<string, FeatureLayer> m_mapLayers = new Dictionary<string, FeatureLayer>();
        protected bool m_bInitialized;
        protected int m_iReferenceCount;

        protected FeatureSource(string pszSource)
        {
            m_szSource = pszSource;
        }

        public string Id { get { return m_szSource; } }

        public bool IsInitialized { get { return m_bInitialized; } }

        public int RefCount
        {
            get { return m_iReferenceCount; }
        }

        public abstract FEATURE_SOURCE_TYPE Type { get; }

        public abstract FeatureLayer CreateLayer(string pszLayer, List<Pair<string, int>> layerAttributes, string pszLabelAttribute, string pszHeightAttribute, string pszScaleAttribute, string pszColorAttribute, string pszActionAttribute, string pszSymbolAttribute, bool bHidden, FeatureTool pFeatureTool);

        public void Lock()
        {
            Monitor.Enter(m_csSource);
        }

        public void UnLock()
        {
            Monitor.Exit(m_csSource);
        }

        public void UnregisterLayer(FeatureLayer pLayer)
        {
            lock (m_csSource)
            {
                if (m_mapLayers.Remove(pLayer.Name))
                {
                    m_iReferenceCount--;
                }
            }
        }

        public virtual void Dispose()
        {
            lock (m_csSource)
            {
                m_mapLayers.Clear();
            }
        }
    }
}
