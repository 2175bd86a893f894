/*
 * Declares a private nested type inside RecorderForm that bundles a Location with a SlimMath
 * vector as one object.
 */
using System.Windows.Forms;
using DotSpatial.Projections;
using Microsoft.Xna.Framework;
using Shared;
using Shared.Classes;
using MelnoNo.DesktopViewer.Properties;
using Color = System.Drawing.Color;
using Binding = System.Windows.Forms.Binding;
using Newtonsoft.Json;
namespace MelnoNo.DesktopViewer.UI.Tools.Recorder {
  internal partial class RecorderForm : TemplateToolWindow {
    #region Types

    /// <summary>
    /// Adds nothing to Pair except fixing its two type arguments.
    /// </summary>
    private class GridViewTag : Pair<Location, SlimMath.Vector3> {
      /// <summary>
      /// Hands both values unchanged to the Pair constructor.
      /// </summary>
      public GridViewTag(Location loc, SlimMath.Vector3 vec) : base(loc, vec) { }
    }
    #endregion

  }
}
