// Stand-in for XNA Framework 3.1's ModelBone (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Unlike XNA's ModelBone, this stub has no Name or Children.
    /// </summary>
    public sealed class ModelBone
    {
        internal ModelBone(int index, ModelBone parent, Matrix transform)
        {
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }
}
