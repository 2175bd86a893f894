// Stand-in for XNA Framework 3.1's SpriteBatch: checks Begin/End pairing, draws nothing (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        private bool _inBeginEnd;

        public SpriteBatch(GraphicsDevice graphicsDevice) : base(graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
        }

        public void Begin() => Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        public void Begin(SpriteBlendMode blendMode) => Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None);

        /// <summary>
        /// blendMode, sortMode and stateMode are ignored here; XNA's SpriteBatch sets render states
        /// from them and, with SaveStateMode.SaveState, restores the device's states at End.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (_inBeginEnd) throw new InvalidOperationException("End must be called before Begin can be called again.");
            _inBeginEnd = true;
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (!_inBeginEnd) throw new InvalidOperationException("Begin must be called before Draw.");
        }

        public void End()
        {
            if (!_inBeginEnd) throw new InvalidOperationException("Begin must be called before End.");
            _inBeginEnd = false;
        }
    }
}
