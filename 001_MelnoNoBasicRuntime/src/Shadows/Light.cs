/*
 * Stores a light's world matrix and colour. The directional subclass reads its direction from the
 * matrix's forward vector, and when a new direction is set it rebuilds the matrix while keeping
 * the translation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Shadows
{
  abstract class Light
  {
    #region Private Fields
    protected Matrix World = Matrix.Identity;
    #endregion Private Fields

    #region Internal Properties

    internal SlimMath.Vector3 Color { get; set; }

    #endregion Internal Properties

    internal void GetWorldMatrix(out Matrix matWorld)
    {
      matWorld = World;
    }

    internal void SetWorldMatrix(ref Matrix worldMatrix)
    {
      World = worldMatrix;
    }
  }

  class DirectionalLight : Light
  {
    internal Vector3 Direction
    {
      get { return World.Forward; }
      set
      {
        Vector3 position = World.Translation;
        Vector3 forward = value;
        Vector3 up = Vector3.Up;

        // An up vector parallel to forward cannot form a basis, so for a forward of exactly up or
        // down the up vector becomes Right × forward; for forward (0,1,0) that gives (0,0,1).
        if (forward == Vector3.Up || forward == Vector3.Down)
        {
          Vector3 right = Vector3.Right;
          Vector3.Cross(ref right, ref forward, out up);
        }
        
        // new Matrix
        Matrix.CreateWorld(ref position, ref forward, ref up, out World);
      }
    }
  }
}
