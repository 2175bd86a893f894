using System;
using MelnoNo.BasicRuntime.CCF;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// A feature service
    /// </summary>
    public abstract class FeaturedService
    {
        /// <summary>
        /// Service feature type
        /// </summary>
        public ModelPermission Type { get; private set; }
        /// <summary>
        /// The connected model.
        /// </summary>
        public CityModel Model { get; private set; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="type">Service feature type</param>
        /// <param name="model">Connected model</param>
        protected FeaturedService(ModelPermission type, CityModel model)
        {
            // Type records which model permission the service exercises; it cannot change after
            // construction.
            Type = type;
            Model = model;
        }
        /// <summary>
        /// Dispose service. Frees connection to currently associated model.
        /// </summary>
        protected internal virtual void Dispose()
        {
            // Only drops the model reference; members that use Model will fail afterwards, and the
            // model itself is not disposed.
            Model = null;
        }
    }
}
