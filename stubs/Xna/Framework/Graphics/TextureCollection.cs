// Stand-in for XNA Framework 3.1's TextureCollection: the textures set on the 16 samplers (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class TextureCollection
    {
        private readonly Texture[] _textures = new Texture[16];

        internal TextureCollection() { }

        public Texture this[int index]
        {
            get => _textures[index];
            set => _textures[index] = value;
        }
    }
}
