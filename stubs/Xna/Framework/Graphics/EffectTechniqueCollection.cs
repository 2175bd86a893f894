// Stand-in for XNA Framework 3.1's EffectTechniqueCollection: as with parameters, a named technique is
// made when it is first asked for (see README).
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly Dictionary<string, EffectTechnique> _techniques = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection() { }

        public EffectTechnique this[string name]
        {
            get
            {
                if (name == null) return null;
                lock (_techniques)
                {
                    if (!_techniques.TryGetValue(name, out EffectTechnique t))
                        _techniques[name] = t = new EffectTechnique(name);
                    return t;
                }
            }
        }

        public int Count => _techniques.Count;

        public IEnumerator<EffectTechnique> GetEnumerator() => _techniques.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
