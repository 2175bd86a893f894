using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using Shared.Classes;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Provides the functionality to hide objects, i.e. locally remove them from the 3D scene.
    /// </summary>
    public sealed class ObjectConcealmentService : FeaturedService
    {
        #region Constructor
        /// <summary>
        /// Requires the SearchAndHide permission, which is wider than the Search permission used
        /// for plain lookups.
        /// </summary>
        internal ObjectConcealmentService(CityModel model) :
            base(ModelPermission.SearchAndHide, model) { }
        #endregion
        #region Public methods

        /// <summary>
        /// Hides an object, i.e. the object with the specified id will not be rendered anymore, not based on occlusion etc., 
        /// simply removed from the current view.
        /// </summary>
        /// <param name="oId">The identifier of the object to hide.</param>
        public void HideObject(IObjectId oId)
        {
            // Both flags are passed as true here; their meaning is decided by the model, so
            // changing them changes what the caller sees as "hidden".
            Model.HideObject(oId, true, true);
        }
        /// <summary>
        /// If the specified object is hidden, restore it.
        /// </summary>
        /// <param name="oId">The identifier of the object to restore.</param>
        public void RestoreObject(IObjectId oId)
        {
            // Restoring is left to the model, including for an object that is not hidden.
            Model.RestoreObject(oId);
        }
        /// <summary>
        /// Checks if the specified object is hidden or not.
        /// </summary>
        /// <param name="oId">The identifier of the object to check.</param>
        public bool IsObjectHidden(IObjectId oId)
        {
            return Model.IsObjectHidden(oId);
        }
        /// <summary>
        /// Creates an IObjectId based on just the id of the object. IT IS NOT CHECKED if the id is really valid, so the method can only be used
        /// if you guarantee that the id is that of a building or overlay in the current model.
        /// </summary>
        /// <param name="id">The ID, i.e. the string expression of the integer value.</param>
        /// <param name="serializationInfo">Serialization information back from SerializeIObjectId. Might be left null.</param>
        /// <returns></returns>
        public IObjectId DeserializeIObjectId(string id, string serializationInfo = null)
        {
            // Any id string is accepted without validation, so a wrong id yields an IObjectId that
            // refers to nothing in the current model.
            return Model.DeserializeIObjectId(id, serializationInfo);
        }
        /// <summary>
        /// Serializes an object ID so that it can later be deserialized with DeserializeIObjectId.
        /// </summary>
        /// <param name="oId">The ID to serialize.</param>
        /// <param name="positionOverwrite">If everything else fails, IDs can contain a position. Use this if you want to overwrite this position instead.</param>
        /// <returns></returns>
        public string SerializeIObjectId(IObjectId oId, Location positionOverwrite = null)
        {
            // The result is meant to be fed back, unchanged, into DeserializeIObjectId together
            // with the id.
            return Model.SerializeIObjectId(oId, positionOverwrite);
        }
        #endregion
    }
}
