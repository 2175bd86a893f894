namespace MelnoNo.BasicRuntime
{
    using Microsoft.Xna.Framework;
    using Shared.Classes;

    using _XNA = Microsoft.Xna.Framework;

    /// <summary>
    /// Supplies the view, projection and world matrices for a camera.
    /// </summary>
    public interface ICameraMatrixProvider
    {
        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="dir">The dir.</param>
        /// <returns>A _XNA.Matrix.</returns>
        _XNA.Matrix GetView(Location pos, SlimMath.Vector3 dir);

        /// <summary>
        /// Gets the projection.
        /// </summary>
        /// <returns>_XNA.Matrix.</returns>
        _XNA.Matrix GetProjection();

        /// <summary>
        /// Gets the world.
        /// </summary>
        /// <returns>A _XNA.Matrix.</returns>
        _XNA.Matrix GetWorld();
    }
}
