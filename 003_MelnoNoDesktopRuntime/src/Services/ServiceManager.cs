using System.Collections.Generic;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopRuntime.Overlays.Import;
using MelnoNo.DesktopRuntime.Services.Feature;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.DesktopRuntime.Services
{
    /// <summary>
    /// The service manager of the desktop runtime. Besides the basic services it starts the
    /// recorder (with the model's Recorder permission) and the feature layer service, and it hands
    /// the desktop overlay importers (3DS, SketchUp, WKT, DXF, XYZ, georeferenced images,
    /// shapes) to the overlay service of each model when that service is started.
    /// </summary>
    public class ServiceManager : BasicRuntime.Services.ServiceManager
    {
        protected internal ServiceManager(string strApplicationId, List<string> listModelApplicationIds, DesktopRuntime runtime)
            : base(strApplicationId, listModelApplicationIds, runtime)
        {
        }

        private new DesktopRuntime Runtime { get { return (DesktopRuntime)base.Runtime; } }

        protected override T GetService<T>(bool bThrowNotSupportedException)
        {
            if (typeof(T) != typeof(RecorderService) && typeof(T) != typeof(FeatureService))
            {
                bool bStarted = ActiveServices != null && IsActive(typeof(T));
                T result = base.GetService<T>(bThrowNotSupportedException);
                OverlayService svcOverlay = result as OverlayService;
                if (svcOverlay != null && !bStarted)
                {
                    foreach (AbstractReader reader in CreateReaders())
                    {
                        svcOverlay.AddImporter(reader);
                    }
                }
                return result;
            }

            if (ActiveServices != null && IsActive(typeof(T)))
            {
                return base.GetService<T>(bThrowNotSupportedException);
            }

            FeaturedService service = null;
            if (ActiveServices != null && Permissions != null)
            {
                if (typeof(T) == typeof(RecorderService) && Permissions.Contains(ModelPermission.Recorder))
                    service = new RecorderService(Model, Runtime);
                else if (typeof(T) == typeof(FeatureService))
                    service = new FeatureService(Model, Runtime, GetTextManager());
            }
            if (service == null)
            {
                // the basic manager throws when no model is loaded, else refuses the service
                return base.GetService<T>(bThrowNotSupportedException);
            }
            AddService(service);
            return (T)service;
        }

        private bool IsActive(System.Type type)
        {
            foreach (FeaturedService activeService in ActiveServices)
                if (activeService.GetType() == type)
                    return true;
            return false;
        }

        private IEnumerable<AbstractReader> CreateReaders()
        {
            return new AbstractReader[]
            {
                new ThreeDeeEssReader(Model, Runtime),
                new SketchUpReader(Model, Runtime),
                new WktReader(Model, Runtime),
                new DxfReader(Model, Runtime),
                new XYZDelaunyReader(Model, Runtime),
                new GeoreferencedTextureReader(Model, Runtime),
                new ShapeReader(Model, Runtime),
            };
        }
    }
}
