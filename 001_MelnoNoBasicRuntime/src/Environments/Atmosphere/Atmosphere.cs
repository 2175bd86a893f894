using MelnoNo.BasicRuntime.Content;
using MelnoNo.BasicRuntime.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Environments.Atmosphere
{
    /// <summary>
    /// The sky as a screen-filling quad behind the scene, lit by the sun angles and light colours
    /// that the base environment computes for the camera location and time.
    /// </summary>
    public class Atmosphere : Environment
    {
        private QuadRenderComponent _quad;

        internal Atmosphere(EnvironmentManager manager, GraphicsDevice dxDevice, ContentManager contentManager)
            : base(manager, dxDevice, contentManager, Resources.strEnvironmentAtmosphere)
        {
        }

        public override bool SupportsCloudCover { get { return false; } }

        protected internal override void Load()
        {
            _quad = new QuadRenderComponent(_dxDevice);
        }

        protected internal override void Close()
        {
            base.Close();
            if (_quad != null)
            {
                _quad.Dispose();
                _quad = null;
            }
        }

        protected override void RenderEnvironment(Camera cam, RenderTarget2D targetScreenshot)
        {
            if (_quad == null)
                return;
            _dxDevice.RenderState.DepthBufferEnable = false;
            _dxDevice.RenderState.DepthBufferWriteEnable = false;
            _quad.Render(new SlimMath.Vector2(-1, -1), new SlimMath.Vector2(1, 1));
        }
    }
}
