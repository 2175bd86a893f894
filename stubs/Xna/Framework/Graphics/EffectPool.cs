// Stand-in for XNA Framework 3.1's EffectPool: parameters shared between effects (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectPool
    {
    }
}
