/*
 * Signature for looking up a shape's creation parameters by index, reporting success.
 */
namespace MelnoNo.BasicRuntime.Overlays
{
    public delegate bool GetShapeAttributeDelegate(int iShape, out ShapeCreationParameter param);
}
