// Stand-in for XNA Framework 3.1's EffectParameterCollection. This stand-in compiles no shader and so
// cannot know the effect's parameters: a name's parameter is made when it is first asked for, and
// keeps its value (see README).
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly Dictionary<string, EffectParameter> _parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection() { }

        public EffectParameter this[string name]
        {
            get
            {
                if (name == null) return null;
                lock (_parameters)
                {
                    if (!_parameters.TryGetValue(name, out EffectParameter p))
                        _parameters[name] = p = new EffectParameter(name);
                    return p;
                }
            }
        }

        public int Count => _parameters.Count;

        public IEnumerator<EffectParameter> GetEnumerator() => _parameters.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
