using Microsoft.Xna.Framework;

namespace MelnoNo.BasicRuntime.Shadows
{
    /// <summary>
    /// The light's camera for the shadow map: an orthographic projection over the given box of
    /// light space, combined with the light's view matrix.
    /// </summary>
    internal class OrthographicCamera
    {
        private readonly Matrix _matProjection;

        internal OrthographicCamera(float fLeft, float fRight, float fBottom, float fTop, float fNear, float fFar)
        {
            _matProjection = Matrix.CreateOrthographicOffCenter(fLeft, fRight, fBottom, fTop, fNear, fFar);
            ViewMatrix = Matrix.Identity;
        }

        internal Matrix ViewMatrix { get; set; }

        internal Matrix ProjectionMatrix { get { return _matProjection; } }

        internal Matrix ViewProjectionMatrix { get { return ViewMatrix * _matProjection; } }
    }
}
