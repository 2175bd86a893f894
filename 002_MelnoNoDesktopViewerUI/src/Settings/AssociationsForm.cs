/*
 * Lets the user set up three associations, for the model file type, the project file type and a
 * URL protocol, through RegistryHelper, and shows whether each is active. The constructor builds
 * the controls and then calls UpdateUi, which queries RegistryHelper once per association and
 * fills the matching status label. Each button's click handler performs one association and then
 * calls UpdateUi again, so every label is re-read from RegistryHelper rather than assumed. The
 * form keeps no state of its own beyond its controls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.WebViewer.Utils;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Settings
{
    /// <summary>
    /// The file type and URL associations dialog.
    /// </summary>
    [ComVisible(false)]
    public class AssociationsForm : TemplateDialogForm
    {
        private IContainer components;
        private GroupBox _grpFileTypes;
        private GroupBox _grpUrl;
        private Label _lblModelFiletypesStatusInfo;
        private Button _btnAssociateModelFiletype;
        private Button _btnAssociateUrls;
        private Label _lblUrlsStatusInfo;
        private Label _lblModelFiletypeInfo;
        private Label _lblUrlInfo;
        private Label _lblModelFiletypeStatus;
        private Label _lblUrlStatus;
        private Label _lblProjectFiletypeStatus;
        private Label _lblProjectFiletypeInfo;
        private Label _lblProjectFiletypesStatusInfo;
        private Button _btnAssociationProjectFiletype;
        private Label _lblProject;
        private Label _lblCcf;
        private Label _lblLine;

        /// <summary>
        /// Initialize a new instance of the AssociationsForm class.
        /// </summary>
        public AssociationsForm()
        {
            InitializeComponent();

            // UpdateUi writes to labels and buttons that InitializeComponent creates, so it must
            // come after it.
            UpdateUi();
        }
        private void UpdateUi()
        {
            // All three buttons are enabled on every refresh, whether or not their association is
            // already active.
            _btnAssociateModelFiletype.Enabled = _btnAssociationProjectFiletype.Enabled = _btnAssociateUrls.Enabled = true;

            // Each label shows one of two resource strings chosen by a fresh query; for example,
            // if IsUrlAssociated returns false, the URL label reads strAssociationInactive.
            _lblModelFiletypeStatus.Text = RegistryHelper.IsModelFiletypeAssociated()
                ? Resources.strAssociationActive 
                : Resources.strAssociationInactive;

            _lblProjectFiletypeStatus.Text = RegistryHelper.IsProjectFiletypeAssociated()
                ? Resources.strAssociationActive 
                : Resources.strAssociationInactive;

            _lblUrlStatus.Text = RegistryHelper.IsUrlAssociated()
                ? Resources.strAssociationActive 
                : Resources.strAssociationInactive;
        }

        /// <summary>
        /// Associates the model file type.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAssociateModelClick(object sender, EventArgs e)
        {
            // If this call throws, UpdateUi is not reached and the labels keep their earlier text.
            RegistryHelper.AssociateModel();
            // Refreshes all three labels, not only the model one, so any change to the other
            // associations also shows.
            UpdateUi();
        }

        /// <summary>
        /// Associates the project file type.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAssociateProjectClick(object sender, EventArgs e)
        {
            // Same pattern as the model handler: associate first, then re-query every status.
            RegistryHelper.AssociateProject();
            UpdateUi();
        }

        /// <summary>
        /// Associates the viewer's URL protocol.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAssociateUrlClick(object sender, EventArgs e)
        {
            // Same pattern again, for the URL protocol association.
            RegistryHelper.AssociateUrl();
            UpdateUi();
        }

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides applying layout and text from the form's resources, this wires each association
        /// button's Click to its handler; the group boxes suspend layout while their children are
        /// added and resume it before the form does.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(AssociationsForm));
            _grpFileTypes = new GroupBox();
            _lblProject = new Label();
            _lblCcf = new Label();
            _lblLine = new Label();
            _lblProjectFiletypeStatus = new Label();
            _lblProjectFiletypeInfo = new Label();
            _lblProjectFiletypesStatusInfo = new Label();
            _btnAssociationProjectFiletype = new Button();
            _lblModelFiletypeStatus = new Label();
            _lblModelFiletypeInfo = new Label();
            _lblModelFiletypesStatusInfo = new Label();
            _btnAssociateModelFiletype = new Button();
            _grpUrl = new GroupBox();
            _lblUrlStatus = new Label();
            _lblUrlInfo = new Label();
            _btnAssociateUrls = new Button();
            _lblUrlsStatusInfo = new Label();
            _grpFileTypes.SuspendLayout();
            _grpUrl.SuspendLayout();
            SuspendLayout();

            resources.ApplyResources(_lblDescription, "_lblDescription");
            resources.ApplyResources(_lblTitle, "_lblTitle");

            // _grpFileTypes
            _grpFileTypes.Controls.Add(_lblProject);
            _grpFileTypes.Controls.Add(_lblCcf);
            _grpFileTypes.Controls.Add(_lblLine);
            _grpFileTypes.Controls.Add(_lblProjectFiletypeStatus);
            _grpFileTypes.Controls.Add(_lblProjectFiletypeInfo);
            _grpFileTypes.Controls.Add(_lblProjectFiletypesStatusInfo);
            _grpFileTypes.Controls.Add(_btnAssociationProjectFiletype);
            _grpFileTypes.Controls.Add(_lblModelFiletypeStatus);
            _grpFileTypes.Controls.Add(_lblModelFiletypeInfo);
            _grpFileTypes.Controls.Add(_lblModelFiletypesStatusInfo);
            _grpFileTypes.Controls.Add(_btnAssociateModelFiletype);
            resources.ApplyResources(_grpFileTypes, "_grpFileTypes");
            _grpFileTypes.Name = "_grpFileTypes";
            _grpFileTypes.TabStop = false;

            // _lblProject
            resources.ApplyResources(_lblProject, "_lblProject");
            _lblProject.Name = "_lblProject";

            // _lblCcf
            resources.ApplyResources(_lblCcf, "_lblCcf");
            _lblCcf.Name = "_lblCcf";

            // _lblLine
            _lblLine.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(_lblLine, "_lblLine");
            _lblLine.Name = "_lblLine";

            // _lblProjectFiletypeStatus
            resources.ApplyResources(_lblProjectFiletypeStatus, "_lblProjectFiletypeStatus");
            _lblProjectFiletypeStatus.Name = "_lblProjectFiletypeStatus";

            // _lblProjectFiletypeInfo
            resources.ApplyResources(_lblProjectFiletypeInfo, "_lblProjectFiletypeInfo");
            _lblProjectFiletypeInfo.Name = "_lblProjectFiletypeInfo";

            // _lblProjectFiletypesStatusInfo
            resources.ApplyResources(_lblProjectFiletypesStatusInfo, "_lblProjectFiletypesStatusInfo");
            _lblProjectFiletypesStatusInfo.Name = "_lblProjectFiletypesStatusInfo";

            // _btnAssociationProjectFiletype
            resources.ApplyResources(_btnAssociationProjectFiletype, "_btnAssociationProjectFiletype");
            _btnAssociationProjectFiletype.Name = "_btnAssociationProjectFiletype";
            _btnAssociationProjectFiletype.UseVisualStyleBackColor = true;
            _btnAssociationProjectFiletype.Click += OnAssociateProjectClick;

            // _lblModelFiletypeStatus
            resources.ApplyResources(_lblModelFiletypeStatus, "_lblModelFiletypeStatus");
            _lblModelFiletypeStatus.Name = "_lblModelFiletypeStatus";

            // _lblModelFiletypeInfo
            resources.ApplyResources(_lblModelFiletypeInfo, "_lblModelFiletypeInfo");
            _lblModelFiletypeInfo.Name = "_lblModelFiletypeInfo";

            // _lblModelFiletypesStatusInfo
            resources.ApplyResources(_lblModelFiletypesStatusInfo, "_lblModelFiletypesStatusInfo");
            _lblModelFiletypesStatusInfo.Name = "_lblModelFiletypesStatusInfo";

            // _btnAssociateModelFiletype
            resources.ApplyResources(_btnAssociateModelFiletype, "_btnAssociateModelFiletype");
            _btnAssociateModelFiletype.Name = "_btnAssociateModelFiletype";
            _btnAssociateModelFiletype.UseVisualStyleBackColor = true;
            _btnAssociateModelFiletype.Click += OnAssociateModelClick;

            // _grpUrl
            _grpUrl.Controls.Add(_lblUrlStatus);
            _grpUrl.Controls.Add(_lblUrlInfo);
            _grpUrl.Controls.Add(_btnAssociateUrls);
            _grpUrl.Controls.Add(_lblUrlsStatusInfo);
            resources.ApplyResources(_grpUrl, "_grpUrl");
            _grpUrl.Name = "_grpUrl";
            _grpUrl.TabStop = false;

            // _lblUrlStatus
            resources.ApplyResources(_lblUrlStatus, "_lblUrlStatus");
            _lblUrlStatus.Name = "_lblUrlStatus";

            // _lblUrlInfo
            resources.ApplyResources(_lblUrlInfo, "_lblUrlInfo");
            _lblUrlInfo.Name = "_lblUrlInfo";

            // _btnAssociateUrls
            resources.ApplyResources(_btnAssociateUrls, "_btnAssociateUrls");
            _btnAssociateUrls.Name = "_btnAssociateUrls";
            _btnAssociateUrls.UseVisualStyleBackColor = true;
            _btnAssociateUrls.Click += OnAssociateUrlClick;

            // _lblUrlsStatusInfo
            resources.ApplyResources(_lblUrlsStatusInfo, "_lblUrlsStatusInfo");
            _lblUrlsStatusInfo.Name = "_lblUrlsStatusInfo";

            // AssociationsForm
            resources.ApplyResources(this, "$this");
            Controls.Add(_grpFileTypes);
            Controls.Add(_grpUrl);
            _hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            Name = "AssociationsForm";
            _hlpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            Controls.SetChildIndex(_grpUrl, 0);
            Controls.SetChildIndex(_grpFileTypes, 0);
            _grpFileTypes.ResumeLayout(false);
            _grpFileTypes.PerformLayout();
            _grpUrl.ResumeLayout(false);
            _grpUrl.PerformLayout();
            ResumeLayout(false);
        }
    }
}
