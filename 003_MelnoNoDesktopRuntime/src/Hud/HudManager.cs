/*
 * Adds a desktop method that replaces the HUD's recorder logos with visible HudElements built from
 * the position and path of each given RecorderLogo.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Hud;
using System.Windows.Forms;
using CityViewer.XML.Tools;

namespace MelnoNo.DesktopRuntime.Hud
{
    public class HudManager : BasicRuntime.Hud.HudManager
    {
        protected internal HudManager(GraphicsDevice dxDevice, MethodInvoker miRender)
            : base( dxDevice, miRender)
        {}

        internal void AddRecorderLogos(IList<RecorderLogo> listLogos)
        {
            // Old logos are removed through the base class before a fresh list is built. An empty
            // input therefore leaves an empty logo list.
            base.RemoveRecorderLogos();
            _listRecorderLogos = new List<HudElement>();
            foreach (RecorderLogo rl in listLogos)
            {
                HudElement e = new HudElement(this, _dxDevice, rl.Position, rl.Path);
                e.Visible = true;
                _listRecorderLogos.Add(e);             
            }
       
        }
    }
}
