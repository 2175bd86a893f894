/*
 * Fills a read-only dialog with one city model's details; the constructor builds the controls,
 * then copies name, description, SRID, bounding-box sizes, password flags, expiration date and
 * legal notice into them. Sizes are turned into kilometre and metre text, and each permission the
 * model grants ticks one check box. The designer sets AutoCheck off on every check box, so clicks
 * cannot change the ticks set here.
 */
using System;
using Shared.XML.CompactCityFeature;
using System.Windows.Forms;
using System.Globalization;
using MelnoNo.BasicRuntime.CCF;

namespace MelnoNo.WebViewer.UI.General
{
    /// <summary>
    /// Model info form
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ModelInfoForm : Shared.UI.Forms.TemplateDialogForm
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInfoForm"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public ModelInfoForm(CityModel model)
        {
            // Must run first: it creates every control the lines below write to, and before it
            // those fields are null.
            InitializeComponent();

            _textName.Text = model.ModelName;
            _textDescription.Text = model.ModelDescription;
            _textSRID.Text = model.SRID.ToString();
            // Treats the box as metres: Depth 12345.6 / 1000 rounds to 12.346 km. The invariant
            // culture keeps a dot as the decimal separator on any locale.
            _textLength.Text = (Math.Round(model.BoundingBox.Depth / 1000, 3)).ToString(CultureInfo.InvariantCulture) + " km";
            _textWidth.Text = (Math.Round(model.BoundingBox.Width / 1000, 3)).ToString(CultureInfo.InvariantCulture) + " km";
            // Height is neither scaled nor rounded, so it is shown in metres with full precision.
            _textHeight.Text = (model.BoundingBox.Height).ToString(CultureInfo.InvariantCulture) + " m";
            // Square metres divided by 1,000,000 give km²: a 2000 by 3000 box is 6 km².
            _textArea.Text = (Math.Round(model.BoundingBox.Depth * model.BoundingBox.Width / 1000000, 3)).ToString(CultureInfo.InvariantCulture) + " km²";
            _cbGlobalPassword.Checked = model.ServiceManager.GlobalKeyRequired;
            _cbUserPassword.Checked = model.ServiceManager.UserKeyRequired;
            // DateTime.MinValue stands for no expiration date and is shown as N/A.
            _textExpiration.Text = model.ServiceManager.ExpirationDate != DateTime.MinValue ? model.ServiceManager.ExpirationDate.ToString(CultureInfo.InvariantCulture) : "N/A";
            _htmlLicense.Content = model.LegalNotice;

            var permissions = model.ServiceManager.Permissions;

            // With null permissions every check box keeps its designer default, unchecked.
            if (permissions != null)
            {
                // Ticks are only ever set, never cleared, so a repeated permission changes
                // nothing.
                foreach (var modelPermission in permissions)
                {
                    // A permission with no matching case is skipped; ModelPermission.Point ticks
                    // _checkPoi.
                    switch (modelPermission)
                    {
                        case ModelPermission.AddressInfo:
                            _checkAddressInfo.Checked = true;
                            break;
                        case ModelPermission.AddressSearch:
                            _checkAddressSearch.Checked = true;
                            break;
                        case ModelPermission.Measuring:
                            _checkMeasuring.Checked = true;
                            break;
                        case ModelPermission.ObjectConcealment:
                            _checkObjectConcealment.Checked = true;
                            break;
                        case ModelPermission.DisplayFilter:
                            _checkDisplayFilter.Checked = true;
                            break;
                        case ModelPermission.ObjectId:
                            _checkObjectId.Checked = true;
                            break;
                        case ModelPermission.ObjectSearch:
                            _checkObjectSearch.Checked = true;
                            break;
                        case ModelPermission.Overlays:
                            _checkOverlays.Checked = true;
                            break;
                        case ModelPermission.Point:
                            _checkPoi.Checked = true;
                            break;
                        case ModelPermission.Recorder:
                            _checkRecorder.Checked = true;
                            break;
                        case ModelPermission.ShadowSimulation:
                            _checkShadowSimulation.Checked = true;
                            break;
                        case ModelPermission.Stereo:
                            _checkStereo.Checked = true;
                            break;
                        case ModelPermission.Pointcloud:
                            _checkPointcloud.Checked = true;
                            break;
                        case ModelPermission.Panorama:
                            _checkPanorama.Checked = true;
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
