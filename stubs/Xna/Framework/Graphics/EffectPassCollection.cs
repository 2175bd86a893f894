// Stand-in for XNA Framework 3.1's EffectPassCollection: one pass per technique (see README).
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        /// <summary>
        /// One fixed pass, "P0"; XNA lists the technique's own passes.
        /// </summary>
        private readonly List<EffectPass> _passes = new List<EffectPass> { new EffectPass("P0") };

        internal EffectPassCollection() { }

        public EffectPass this[int index] => _passes[index];
        public int Count => _passes.Count;

        public IEnumerator<EffectPass> GetEnumerator() => _passes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
