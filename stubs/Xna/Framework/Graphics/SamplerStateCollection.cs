// Stand-in for XNA Framework 3.1's SamplerStateCollection (16 samplers) (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] _states = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < _states.Length; i++) _states[i] = new SamplerState();
        }

        public SamplerState this[int index] => _states[index];
    }
}
