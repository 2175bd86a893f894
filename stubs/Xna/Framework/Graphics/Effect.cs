// Stand-in for XNA Framework 3.1's Effect: keeps its compiled code, parameter values and current
// technique; compiles and draws nothing (see README).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        private readonly byte[] _effectCode;
        private EffectTechnique _currentTechnique;

        /// <summary>
        /// Keeps effectCode as given, without compiling or checking it, and ignores options and
        /// pool; XNA compiles the code and fails on code it cannot load.
        /// </summary>
        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
            : base(graphicsDevice)
        {
            _effectCode = effectCode ?? throw new ArgumentNullException(nameof(effectCode));
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        public Effect(GraphicsDevice graphicsDevice, Stream effectCodeFileStream, CompilerOptions options, EffectPool pool)
            : this(graphicsDevice, ReadAll(effectCodeFileStream), options, pool)
        {
        }

        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource) : base(graphicsDevice)
        {
            _effectCode = cloneSource._effectCode;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            if (cloneSource._currentTechnique != null) _currentTechnique = Techniques[cloneSource._currentTechnique.Name];
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("effectCodeFileStream");
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }

        /// <summary>The technique to draw with; without one set, the technique "Default".</summary>
        public EffectTechnique CurrentTechnique
        {
            // Reading this with none set makes and returns a technique named "Default"; XNA starts
            // with the effect's first technique.
            get => _currentTechnique ?? (_currentTechnique = Techniques["Default"]);
            set => _currentTechnique = value;
        }

        public void Begin() => Begin(SaveStateMode.None);
        public void Begin(SaveStateMode saveStateMode) { ThrowIfDisposed(); }
        public void End() { }
        public void CommitChanges() { ThrowIfDisposed(); }

        public virtual Effect Clone(GraphicsDevice device) => new Effect(device, this);
    }
}
