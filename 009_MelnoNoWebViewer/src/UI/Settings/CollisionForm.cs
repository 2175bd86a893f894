/*
 * Shows the camera's collision detection flag and the runtime's maximum collision distance. The
 * checkbox writes to the camera as soon as it changes, while the track bar value is only exposed
 * through MaxCollisionDistance for the caller to apply.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using log4net;
using MelnoNo.BasicRuntime;

using Shared.Classes;
using Shared.UI.Forms;

using MelnoNo.WebViewer.Properties;

namespace MelnoNo.WebViewer.UI.Settings
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public partial class CollisionForm : TemplateDialogForm
  {
    private readonly BasicRuntime.BasicRuntime _runtime;

    #region creation

    /// <summary>
    /// Constructor
    /// </summary>
    public CollisionForm(BasicRuntime.BasicRuntime runtime)
    {
      _runtime = runtime;
      // _runtime is assigned first because setting the checkbox below raises
      // OnCollisionsCheckedChanged, which uses it.
      InitializeComponent();
      try
      {
       _cbCollisions.Checked = _runtime.Camera.CollisionDetection;
       _trackCollisionDistance.SetValueSafe(Convert.ToInt32(_runtime.MaxCollisionDistance));
       // The distance is rounded to whole meters for the text box. If reading the runtime fails,
       // the error is logged and the designer defaults stay.
       _textDistance.Text = Convert.ToInt32(_runtime.MaxCollisionDistance) + " m";
      }
      catch (Exception ex)
      {
        if (Debugger.IsAttached)
        {
          Debugger.Break();
        }
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
      }
    }
    #endregion


    #region properties

    /// <summary>
    /// Get maximum collision distance in meter
    /// </summary>
    public float MaxCollisionDistance
    {
      // Whole meters from the track bar, between 0 and the designer's maximum of 3500.
      get { return _trackCollisionDistance.Value; }
    }
    #endregion


    #region methods

    private void OnCollisionsCheckedChanged(object sender, EventArgs e)
    {
      // Takes effect on the camera at once, not when the dialog closes.
      _runtime.Camera.CollisionDetection = _cbCollisions.Checked;
    }


    private void OnCollisionDistanceTrackScroll(object sender, EventArgs e)
    {
      _textDistance.Text = _trackCollisionDistance.Value + " m";
    }

    #endregion
  }
}
