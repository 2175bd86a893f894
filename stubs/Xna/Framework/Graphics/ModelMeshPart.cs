// Stand-in for XNA Framework 3.1's ModelMeshPart (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelMeshPart
    {
        internal ModelMeshPart() { }

        public Effect Effect { get; set; }
    }
}
