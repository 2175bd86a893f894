namespace MelnoNo.BasicRuntime.Collision
{
    using System;

    using Domain;

    using Geometry;

    using Microsoft.Xna.Framework.Graphics;

    using _XNA = Microsoft.Xna.Framework;

    using SlimMath;

    /// <summary>
    /// ICollisionObject.
    /// </summary>
    internal interface ICollisionObject : IDisposable
    {
        /// <summary>
        /// Gets the bounding box.
        /// </summary>
        /// <value>The bounding box.</value>
        BoundingBox3D BoundingBox { get; }

        /// <summary>
        /// Gets the number of vertices.
        /// </summary>
        /// <value>The number of vertices.</value>
        int VertexCount { get; }
        #region ------------------------------ PUBLIC INTERFACE ---------------------------------
        /// <summary>
        /// Tests the given ray against this object.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <param name="info">The intersection information.</param>
        /// <returns>The underlying <see cref="IObjectId"/>.</returns>
        IObjectId Collision(Ray ray, ref IntersectInformation info);

        /// <summary>
        /// Checks, if this geometry is within a given bounding sphere.
        /// </summary>
        /// <param name="vecCenter">The sphere center.</param>
        /// <param name="fRadius">The sphere radius.</param>
        /// <param name="fDist">The distance.</param>
        /// <param name="vecMinHitDir">The minimal hit direction.</param>
        bool IsGeometryInSphere(Vector3 vecCenter, float fRadius, out float fDist, out Vector3? vecMinHitDir);
        #endregion ---------------------------- PUBLIC INTERFACE -------------------------------
    }
}
