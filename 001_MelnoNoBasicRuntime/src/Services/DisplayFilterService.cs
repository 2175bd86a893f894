using System;
using System.Collections.Generic;
using Shared.XML.CompactCityFeature;
using Shared.CCF3;
using MelnoNo.BasicRuntime.CCF;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Shared.Classes;
using MelnoNo.BasicRuntime.Overlays;

namespace MelnoNo.BasicRuntime.Services
{
    #region DisplayService

    /// <summary>
    /// Provides display filter/settings management functionality.
    /// </summary>
    public sealed class DisplayFilterService : FeaturedService
    {
        #region Properties

        /// <summary>
        /// Count of available variants.
        /// </summary>
        public int VariantCount{ get { return Model.VariantTypes==null? 0 : Model.VariantTypes.Length; } }
        /// <summary>
        /// List of available variants.
        /// </summary>
        public VariantType[] VariantTypes { get { return Model.VariantTypes; } }
        /// <summary>
        /// List of changeable display type filters
        /// </summary>
        public ObjectType[] ObjectTypes { get { return Model.ObjectTypes; } }

        #endregion

        #region Ctors

        /// <summary>
        /// Binds the service to the display-type-filtering permission; the filter calls below all
        /// forward to this model and fail once Dispose has cleared it.
        /// </summary>
        internal DisplayFilterService(CityModel model)
            : base(ModelPermission.DisplayTypeFiltering, model)
        { }

        #endregion
        #region Methods

        /// <summary>
        /// Changes a display type filter.
        /// </summary>
        /// <param name="iVariant">Index of a variant</param>
        /// <param name="strGroup">Group to change</param>
        /// <param name="bEnabled">Is the type visible</param>
        public void SetTypeRenderingFilter(int iVariant, string strGroup, bool bEnabled)
        {
            // Pure pass-through: range checking of iVariant and lookup of strGroup are left to the
            // model, so invalid indices surface from there.
            Model.SetTypeRenderingFilter(iVariant, strGroup, bEnabled);
        }

        /// <summary>
        /// Changes a display type filter.
        /// </summary>
        /// <param name="iVariant">Index of a variant</param>
        /// <param name="strGroup">Group to change</param>
        /// <param name="strSubGroup">Sub-Group to change</param>
        /// <param name="bEnabled">Is the type visible</param>
        public void SetTypeRenderingFilter(int iVariant, string strGroup, string strSubGroup, bool bEnabled)
        {
            // Same as the group overload but narrows the change to one sub-group within the group.
            Model.SetTypeRenderingFilter(iVariant, strGroup, strSubGroup, bEnabled);
        }

        /// <summary>
        /// Checks a display type filter.
        /// </summary>
        /// <param name="iVariant">Index of a variant</param>
        /// <param name="strGroup">Group to check</param>
        /// <returns>Type is enabled</returns>
        public bool IsTypeRenderingFilterSet(int iVariant, string strGroup)
        {
            // Reads the current state without changing it; the result reflects the model at call
            // time, not a cached copy.
            return Model.IsTypeRenderingFilterSet(iVariant, strGroup);
        }

        /// <summary>
        /// Checks a display type filter.
        /// </summary>
        /// <param name="iVariant">Index of a variant</param>
        /// <param name="strGroup">Group to check</param>
        /// <param name="strSubGroup">SubGroup to check</param>
        /// <returns>Type is enabled</returns>
        public bool IsTypeRenderingFilterSet(int iVariant, string strGroup, string strSubGroup)
        {
            // Sub-group variant of the check; it uses the same variant index convention as the
            // setters.
            return Model.IsTypeRenderingFilterSet(iVariant, strGroup, strSubGroup);
        }

        /// <summary>
        /// Changes a display type filter for one variant
        /// </summary>
        /// <param name="newType">the type to replace with</param>
        /// <param name="iVariant">Index of a variant</param>
        public void SetTypeRenderingFilter(ObjectTypeFilter newType, int iVariant)
        {
            // Note the argument order differs from the other overloads: the filter object comes
            // first, the variant index second.
            Model.SetTypeRenderingFilter(newType, iVariant);
        }

        #endregion
    }
    #endregion
}
