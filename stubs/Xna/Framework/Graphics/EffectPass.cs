// Stand-in for XNA Framework 3.1's EffectPass: Begin/End draw nothing (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Begin() { }
        public void End() { }
    }
}
