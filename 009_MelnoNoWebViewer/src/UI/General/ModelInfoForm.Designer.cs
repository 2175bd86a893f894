namespace MelnoNo.WebViewer.UI.General
{
    partial class ModelInfoForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelInfoForm));
            this._lblModelName = new System.Windows.Forms.Label();
            this._lblModelDescription = new System.Windows.Forms.Label();
            this._lblLicenseText = new System.Windows.Forms.Label();
            this._lblModelLength = new System.Windows.Forms.Label();
            this._lblModelWidth = new System.Windows.Forms.Label();
            this._lblModelArea = new System.Windows.Forms.Label();
            this._lblModelHeight = new System.Windows.Forms.Label();
            this._lblModelExpirationDate = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this._tloInfo = new System.Windows.Forms.TableLayoutPanel();
            this._textName = new System.Windows.Forms.TextBox();
            this._textDescription = new System.Windows.Forms.TextBox();
            this._cbGlobalPassword = new System.Windows.Forms.CheckBox();
            this._textLength = new System.Windows.Forms.TextBox();
            this._textWidth = new System.Windows.Forms.TextBox();
            this._textHeight = new System.Windows.Forms.TextBox();
            this._textArea = new System.Windows.Forms.TextBox();
            this._lblPermissions = new System.Windows.Forms.Label();
            this._cbUserPassword = new System.Windows.Forms.CheckBox();
            this._textExpiration = new System.Windows.Forms.TextBox();
            this._tloPermissions = new System.Windows.Forms.TableLayoutPanel();
            this._checkObjectId = new System.Windows.Forms.CheckBox();
            this._checkRecorder = new System.Windows.Forms.CheckBox();
            this._checkShadowSimulation = new System.Windows.Forms.CheckBox();
            this._checkObjectConcealment = new System.Windows.Forms.CheckBox();
            this._checkMeasuring = new System.Windows.Forms.CheckBox();
            this._checkObjectSearch = new System.Windows.Forms.CheckBox();
            this._checkAddressSearch = new System.Windows.Forms.CheckBox();
            this._checkAddressInfo = new System.Windows.Forms.CheckBox();
            this._checkStereo = new System.Windows.Forms.CheckBox();
            this._checkPoi = new System.Windows.Forms.CheckBox();
            this._checkOverlays = new System.Windows.Forms.CheckBox();
            this._checkPointcloud = new System.Windows.Forms.CheckBox();
            this._checkPanorama = new System.Windows.Forms.CheckBox();
            this._checkDisplayFilter = new System.Windows.Forms.CheckBox();
            this._htmlLicense = new Shared.UI.Controls.HtmlControl();
            this._lblSRID = new System.Windows.Forms.Label();
            this._textSRID = new System.Windows.Forms.TextBox();
            this._tloInfo.SuspendLayout();
            this._tloPermissions.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _lblModelName
            // 
            resources.ApplyResources(this._lblModelName, "_lblModelName");
            this._hlpProvider.SetHelpKeyword(this._lblModelName, resources.GetString("_lblModelName.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelName, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelName.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelName, resources.GetString("_lblModelName.HelpString"));
            this._lblModelName.Name = "_lblModelName";
            this._hlpProvider.SetShowHelp(this._lblModelName, ((bool)(resources.GetObject("_lblModelName.ShowHelp"))));
            // 
            // _lblModelDescription
            // 
            resources.ApplyResources(this._lblModelDescription, "_lblModelDescription");
            this._hlpProvider.SetHelpKeyword(this._lblModelDescription, resources.GetString("_lblModelDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelDescription, resources.GetString("_lblModelDescription.HelpString"));
            this._lblModelDescription.Name = "_lblModelDescription";
            this._hlpProvider.SetShowHelp(this._lblModelDescription, ((bool)(resources.GetObject("_lblModelDescription.ShowHelp"))));
            // 
            // _lblLicenseText
            // 
            resources.ApplyResources(this._lblLicenseText, "_lblLicenseText");
            this._hlpProvider.SetHelpKeyword(this._lblLicenseText, resources.GetString("_lblLicenseText.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLicenseText, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLicenseText.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLicenseText, resources.GetString("_lblLicenseText.HelpString"));
            this._lblLicenseText.Name = "_lblLicenseText";
            this._hlpProvider.SetShowHelp(this._lblLicenseText, ((bool)(resources.GetObject("_lblLicenseText.ShowHelp"))));
            // 
            // _lblModelLength
            // 
            resources.ApplyResources(this._lblModelLength, "_lblModelLength");
            this._hlpProvider.SetHelpKeyword(this._lblModelLength, resources.GetString("_lblModelLength.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelLength.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelLength, resources.GetString("_lblModelLength.HelpString"));
            this._lblModelLength.Name = "_lblModelLength";
            this._hlpProvider.SetShowHelp(this._lblModelLength, ((bool)(resources.GetObject("_lblModelLength.ShowHelp"))));
            // 
            // _lblModelWidth
            // 
            resources.ApplyResources(this._lblModelWidth, "_lblModelWidth");
            this._hlpProvider.SetHelpKeyword(this._lblModelWidth, resources.GetString("_lblModelWidth.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelWidth.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelWidth, resources.GetString("_lblModelWidth.HelpString"));
            this._lblModelWidth.Name = "_lblModelWidth";
            this._hlpProvider.SetShowHelp(this._lblModelWidth, ((bool)(resources.GetObject("_lblModelWidth.ShowHelp"))));
            // 
            // _lblModelArea
            // 
            resources.ApplyResources(this._lblModelArea, "_lblModelArea");
            this._hlpProvider.SetHelpKeyword(this._lblModelArea, resources.GetString("_lblModelArea.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelArea, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelArea.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelArea, resources.GetString("_lblModelArea.HelpString"));
            this._lblModelArea.Name = "_lblModelArea";
            this._hlpProvider.SetShowHelp(this._lblModelArea, ((bool)(resources.GetObject("_lblModelArea.ShowHelp"))));
            // 
            // _lblModelHeight
            // 
            resources.ApplyResources(this._lblModelHeight, "_lblModelHeight");
            this._hlpProvider.SetHelpKeyword(this._lblModelHeight, resources.GetString("_lblModelHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelHeight, resources.GetString("_lblModelHeight.HelpString"));
            this._lblModelHeight.Name = "_lblModelHeight";
            this._hlpProvider.SetShowHelp(this._lblModelHeight, ((bool)(resources.GetObject("_lblModelHeight.ShowHelp"))));
            // 
            // _lblModelExpirationDate
            // 
            resources.ApplyResources(this._lblModelExpirationDate, "_lblModelExpirationDate");
            this._hlpProvider.SetHelpKeyword(this._lblModelExpirationDate, resources.GetString("_lblModelExpirationDate.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblModelExpirationDate, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblModelExpirationDate.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblModelExpirationDate, resources.GetString("_lblModelExpirationDate.HelpString"));
            this._lblModelExpirationDate.Name = "_lblModelExpirationDate";
            this._hlpProvider.SetShowHelp(this._lblModelExpirationDate, ((bool)(resources.GetObject("_lblModelExpirationDate.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this._hlpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
            this.label3.Name = "label3";
            this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this._hlpProvider.SetHelpKeyword(this.label4, resources.GetString("label4.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label4.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label4, resources.GetString("label4.HelpString"));
            this.label4.Name = "label4";
            this._hlpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // _tloInfo
            // 
            resources.ApplyResources(this._tloInfo, "_tloInfo");
            this._tloInfo.Controls.Add(this._textName, 1, 0);
            this._tloInfo.Controls.Add(this._textDescription, 1, 1);
            this._tloInfo.Controls.Add(this._cbGlobalPassword, 1, 9);
            this._tloInfo.Controls.Add(this.label3, 0, 10);
            this._tloInfo.Controls.Add(this.label4, 0, 9);
            this._tloInfo.Controls.Add(this._lblModelName, 0, 0);
            this._tloInfo.Controls.Add(this._lblModelExpirationDate, 0, 11);
            this._tloInfo.Controls.Add(this._lblModelDescription, 0, 1);
            this._tloInfo.Controls.Add(this._lblLicenseText, 0, 2);
            this._tloInfo.Controls.Add(this._lblModelLength, 0, 4);
            this._tloInfo.Controls.Add(this._lblModelArea, 0, 7);
            this._tloInfo.Controls.Add(this._lblModelWidth, 0, 5);
            this._tloInfo.Controls.Add(this._lblModelHeight, 0, 6);
            this._tloInfo.Controls.Add(this._textLength, 1, 4);
            this._tloInfo.Controls.Add(this._textWidth, 1, 5);
            this._tloInfo.Controls.Add(this._textHeight, 1, 6);
            this._tloInfo.Controls.Add(this._textArea, 1, 7);
            this._tloInfo.Controls.Add(this._lblPermissions, 0, 12);
            this._tloInfo.Controls.Add(this._cbUserPassword, 1, 10);
            this._tloInfo.Controls.Add(this._textExpiration, 1, 11);
            this._tloInfo.Controls.Add(this._tloPermissions, 1, 12);
            this._tloInfo.Controls.Add(this._htmlLicense, 1, 2);
            this._tloInfo.Controls.Add(this._lblSRID, 0, 3);
            this._tloInfo.Controls.Add(this._textSRID, 1, 3);
            this._hlpProvider.SetHelpKeyword(this._tloInfo, resources.GetString("_tloInfo.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloInfo, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloInfo.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloInfo, resources.GetString("_tloInfo.HelpString"));
            this._tloInfo.Name = "_tloInfo";
            this._hlpProvider.SetShowHelp(this._tloInfo, ((bool)(resources.GetObject("_tloInfo.ShowHelp"))));
            // 
            // _textName
            // 
            resources.ApplyResources(this._textName, "_textName");
            this._textName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textName, resources.GetString("_textName.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textName, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textName.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textName, resources.GetString("_textName.HelpString"));
            this._textName.Name = "_textName";
            this._textName.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textName, ((bool)(resources.GetObject("_textName.ShowHelp"))));
            // 
            // _textDescription
            // 
            resources.ApplyResources(this._textDescription, "_textDescription");
            this._textDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textDescription, resources.GetString("_textDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textDescription, resources.GetString("_textDescription.HelpString"));
            this._textDescription.Name = "_textDescription";
            this._textDescription.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textDescription, ((bool)(resources.GetObject("_textDescription.ShowHelp"))));
            // 
            // _cbGlobalPassword
            // 
            resources.ApplyResources(this._cbGlobalPassword, "_cbGlobalPassword");
            this._cbGlobalPassword.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._cbGlobalPassword, resources.GetString("_cbGlobalPassword.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbGlobalPassword, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbGlobalPassword.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbGlobalPassword, resources.GetString("_cbGlobalPassword.HelpString"));
            this._cbGlobalPassword.Name = "_cbGlobalPassword";
            this._hlpProvider.SetShowHelp(this._cbGlobalPassword, ((bool)(resources.GetObject("_cbGlobalPassword.ShowHelp"))));
            this._cbGlobalPassword.UseVisualStyleBackColor = true;
            // 
            // _textLength
            // 
            resources.ApplyResources(this._textLength, "_textLength");
            this._textLength.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textLength, resources.GetString("_textLength.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textLength.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textLength, resources.GetString("_textLength.HelpString"));
            this._textLength.Name = "_textLength";
            this._textLength.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textLength, ((bool)(resources.GetObject("_textLength.ShowHelp"))));
            // 
            // _textWidth
            // 
            resources.ApplyResources(this._textWidth, "_textWidth");
            this._textWidth.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textWidth, resources.GetString("_textWidth.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textWidth.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textWidth, resources.GetString("_textWidth.HelpString"));
            this._textWidth.Name = "_textWidth";
            this._textWidth.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textWidth, ((bool)(resources.GetObject("_textWidth.ShowHelp"))));
            // 
            // _textHeight
            // 
            resources.ApplyResources(this._textHeight, "_textHeight");
            this._textHeight.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textHeight, resources.GetString("_textHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textHeight, resources.GetString("_textHeight.HelpString"));
            this._textHeight.Name = "_textHeight";
            this._textHeight.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textHeight, ((bool)(resources.GetObject("_textHeight.ShowHelp"))));
            // 
            // _textArea
            // 
            resources.ApplyResources(this._textArea, "_textArea");
            this._textArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textArea, resources.GetString("_textArea.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textArea, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textArea.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textArea, resources.GetString("_textArea.HelpString"));
            this._textArea.Name = "_textArea";
            this._textArea.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textArea, ((bool)(resources.GetObject("_textArea.ShowHelp"))));
            // 
            // _lblPermissions
            // 
            resources.ApplyResources(this._lblPermissions, "_lblPermissions");
            this._hlpProvider.SetHelpKeyword(this._lblPermissions, resources.GetString("_lblPermissions.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblPermissions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPermissions.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblPermissions, resources.GetString("_lblPermissions.HelpString"));
            this._lblPermissions.Name = "_lblPermissions";
            this._hlpProvider.SetShowHelp(this._lblPermissions, ((bool)(resources.GetObject("_lblPermissions.ShowHelp"))));
            // 
            // _cbUserPassword
            // 
            resources.ApplyResources(this._cbUserPassword, "_cbUserPassword");
            this._cbUserPassword.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._cbUserPassword, resources.GetString("_cbUserPassword.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbUserPassword, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbUserPassword.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbUserPassword, resources.GetString("_cbUserPassword.HelpString"));
            this._cbUserPassword.Name = "_cbUserPassword";
            this._hlpProvider.SetShowHelp(this._cbUserPassword, ((bool)(resources.GetObject("_cbUserPassword.ShowHelp"))));
            this._cbUserPassword.UseVisualStyleBackColor = true;
            // 
            // _textExpiration
            // 
            resources.ApplyResources(this._textExpiration, "_textExpiration");
            this._textExpiration.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textExpiration, resources.GetString("_textExpiration.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textExpiration, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textExpiration.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textExpiration, resources.GetString("_textExpiration.HelpString"));
            this._textExpiration.Name = "_textExpiration";
            this._textExpiration.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textExpiration, ((bool)(resources.GetObject("_textExpiration.ShowHelp"))));
            // 
            // _tloPermissions
            // 
            resources.ApplyResources(this._tloPermissions, "_tloPermissions");
            this._tloPermissions.Controls.Add(this._checkObjectId, 0, 0);
            this._tloPermissions.Controls.Add(this._checkRecorder, 3, 0);
            this._tloPermissions.Controls.Add(this._checkShadowSimulation, 2, 1);
            this._tloPermissions.Controls.Add(this._checkObjectConcealment, 0, 1);
            this._tloPermissions.Controls.Add(this._checkMeasuring, 2, 0);
            this._tloPermissions.Controls.Add(this._checkObjectSearch, 1, 2);
            this._tloPermissions.Controls.Add(this._checkAddressSearch, 1, 0);
            this._tloPermissions.Controls.Add(this._checkAddressInfo, 1, 1);
            this._tloPermissions.Controls.Add(this._checkStereo, 3, 1);
            this._tloPermissions.Controls.Add(this._checkPoi, 1, 3);
            this._tloPermissions.Controls.Add(this._checkOverlays, 0, 3);
            this._tloPermissions.Controls.Add(this._checkPointcloud, 4, 0);
            this._tloPermissions.Controls.Add(this._checkPanorama, 4, 1);
            this._tloPermissions.Controls.Add(this._checkDisplayFilter, 0, 2);
            this._hlpProvider.SetHelpKeyword(this._tloPermissions, resources.GetString("_tloPermissions.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloPermissions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloPermissions.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloPermissions, resources.GetString("_tloPermissions.HelpString"));
            this._tloPermissions.Name = "_tloPermissions";
            this._hlpProvider.SetShowHelp(this._tloPermissions, ((bool)(resources.GetObject("_tloPermissions.ShowHelp"))));
            // 
            // _checkObjectId
            // 
            resources.ApplyResources(this._checkObjectId, "_checkObjectId");
            this._checkObjectId.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkObjectId, resources.GetString("_checkObjectId.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkObjectId, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkObjectId.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkObjectId, resources.GetString("_checkObjectId.HelpString"));
            this._checkObjectId.Name = "_checkObjectId";
            this._hlpProvider.SetShowHelp(this._checkObjectId, ((bool)(resources.GetObject("_checkObjectId.ShowHelp"))));
            this._checkObjectId.UseVisualStyleBackColor = true;
            // 
            // _checkRecorder
            // 
            resources.ApplyResources(this._checkRecorder, "_checkRecorder");
            this._checkRecorder.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkRecorder, resources.GetString("_checkRecorder.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkRecorder, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkRecorder.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkRecorder, resources.GetString("_checkRecorder.HelpString"));
            this._checkRecorder.Name = "_checkRecorder";
            this._hlpProvider.SetShowHelp(this._checkRecorder, ((bool)(resources.GetObject("_checkRecorder.ShowHelp"))));
            this._checkRecorder.UseVisualStyleBackColor = true;
            // 
            // _checkShadowSimulation
            // 
            resources.ApplyResources(this._checkShadowSimulation, "_checkShadowSimulation");
            this._checkShadowSimulation.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkShadowSimulation, resources.GetString("_checkShadowSimulation.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkShadowSimulation, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkShadowSimulation.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkShadowSimulation, resources.GetString("_checkShadowSimulation.HelpString"));
            this._checkShadowSimulation.Name = "_checkShadowSimulation";
            this._hlpProvider.SetShowHelp(this._checkShadowSimulation, ((bool)(resources.GetObject("_checkShadowSimulation.ShowHelp"))));
            this._checkShadowSimulation.UseVisualStyleBackColor = true;
            // 
            // _checkObjectConcealment
            // 
            resources.ApplyResources(this._checkObjectConcealment, "_checkObjectConcealment");
            this._checkObjectConcealment.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkObjectConcealment, resources.GetString("_checkObjectConcealment.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkObjectConcealment, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkObjectConcealment.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkObjectConcealment, resources.GetString("_checkObjectConcealment.HelpString"));
            this._checkObjectConcealment.Name = "_checkObjectConcealment";
            this._hlpProvider.SetShowHelp(this._checkObjectConcealment, ((bool)(resources.GetObject("_checkObjectConcealment.ShowHelp"))));
            this._checkObjectConcealment.UseVisualStyleBackColor = true;
            // 
            // _checkMeasuring
            // 
            resources.ApplyResources(this._checkMeasuring, "_checkMeasuring");
            this._checkMeasuring.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkMeasuring, resources.GetString("_checkMeasuring.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkMeasuring, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkMeasuring.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkMeasuring, resources.GetString("_checkMeasuring.HelpString"));
            this._checkMeasuring.Name = "_checkMeasuring";
            this._hlpProvider.SetShowHelp(this._checkMeasuring, ((bool)(resources.GetObject("_checkMeasuring.ShowHelp"))));
            this._checkMeasuring.UseVisualStyleBackColor = true;
            // 
            // _checkObjectSearch
            // 
            resources.ApplyResources(this._checkObjectSearch, "_checkObjectSearch");
            this._checkObjectSearch.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkObjectSearch, resources.GetString("_checkObjectSearch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkObjectSearch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkObjectSearch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkObjectSearch, resources.GetString("_checkObjectSearch.HelpString"));
            this._checkObjectSearch.Name = "_checkObjectSearch";
            this._hlpProvider.SetShowHelp(this._checkObjectSearch, ((bool)(resources.GetObject("_checkObjectSearch.ShowHelp"))));
            this._checkObjectSearch.UseVisualStyleBackColor = true;
            // 
            // _checkAddressSearch
            // 
            resources.ApplyResources(this._checkAddressSearch, "_checkAddressSearch");
            this._checkAddressSearch.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkAddressSearch, resources.GetString("_checkAddressSearch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkAddressSearch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkAddressSearch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkAddressSearch, resources.GetString("_checkAddressSearch.HelpString"));
            this._checkAddressSearch.Name = "_checkAddressSearch";
            this._hlpProvider.SetShowHelp(this._checkAddressSearch, ((bool)(resources.GetObject("_checkAddressSearch.ShowHelp"))));
            this._checkAddressSearch.UseVisualStyleBackColor = true;
            // 
            // _checkAddressInfo
            // 
            resources.ApplyResources(this._checkAddressInfo, "_checkAddressInfo");
            this._checkAddressInfo.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkAddressInfo, resources.GetString("_checkAddressInfo.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkAddressInfo, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkAddressInfo.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkAddressInfo, resources.GetString("_checkAddressInfo.HelpString"));
            this._checkAddressInfo.Name = "_checkAddressInfo";
            this._hlpProvider.SetShowHelp(this._checkAddressInfo, ((bool)(resources.GetObject("_checkAddressInfo.ShowHelp"))));
            this._checkAddressInfo.UseVisualStyleBackColor = true;
            // 
            // _checkStereo
            // 
            resources.ApplyResources(this._checkStereo, "_checkStereo");
            this._checkStereo.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkStereo, resources.GetString("_checkStereo.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkStereo, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkStereo.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkStereo, resources.GetString("_checkStereo.HelpString"));
            this._checkStereo.Name = "_checkStereo";
            this._hlpProvider.SetShowHelp(this._checkStereo, ((bool)(resources.GetObject("_checkStereo.ShowHelp"))));
            this._checkStereo.UseVisualStyleBackColor = true;
            // 
            // _checkPoi
            // 
            resources.ApplyResources(this._checkPoi, "_checkPoi");
            this._checkPoi.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkPoi, resources.GetString("_checkPoi.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkPoi, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkPoi.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkPoi, resources.GetString("_checkPoi.HelpString"));
            this._checkPoi.Name = "_checkPoi";
            this._hlpProvider.SetShowHelp(this._checkPoi, ((bool)(resources.GetObject("_checkPoi.ShowHelp"))));
            this._checkPoi.UseVisualStyleBackColor = true;
            // 
            // _checkOverlays
            // 
            resources.ApplyResources(this._checkOverlays, "_checkOverlays");
            this._checkOverlays.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkOverlays, resources.GetString("_checkOverlays.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkOverlays, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkOverlays.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkOverlays, resources.GetString("_checkOverlays.HelpString"));
            this._checkOverlays.Name = "_checkOverlays";
            this._hlpProvider.SetShowHelp(this._checkOverlays, ((bool)(resources.GetObject("_checkOverlays.ShowHelp"))));
            this._checkOverlays.UseVisualStyleBackColor = true;
            // 
            // _checkPointcloud
            // 
            resources.ApplyResources(this._checkPointcloud, "_checkPointcloud");
            this._checkPointcloud.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkPointcloud, resources.GetString("_checkPointcloud.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkPointcloud, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkPointcloud.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkPointcloud, resources.GetString("_checkPointcloud.HelpString"));
            this._checkPointcloud.Name = "_checkPointcloud";
            this._hlpProvider.SetShowHelp(this._checkPointcloud, ((bool)(resources.GetObject("_checkPointcloud.ShowHelp"))));
            this._checkPointcloud.UseVisualStyleBackColor = true;
            // 
            // _checkPanorama
            // 
            resources.ApplyResources(this._checkPanorama, "_checkPanorama");
            this._checkPanorama.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkPanorama, resources.GetString("_checkPanorama.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkPanorama, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkPanorama.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkPanorama, resources.GetString("_checkPanorama.HelpString"));
            this._checkPanorama.Name = "_checkPanorama";
            this._hlpProvider.SetShowHelp(this._checkPanorama, ((bool)(resources.GetObject("_checkPanorama.ShowHelp"))));
            this._checkPanorama.UseVisualStyleBackColor = true;
            // 
            // _checkDisplayFilter
            // 
            resources.ApplyResources(this._checkDisplayFilter, "_checkDisplayFilter");
            this._checkDisplayFilter.AutoCheck = false;
            this._hlpProvider.SetHelpKeyword(this._checkDisplayFilter, resources.GetString("_checkDisplayFilter.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkDisplayFilter, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkDisplayFilter.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkDisplayFilter, resources.GetString("_checkDisplayFilter.HelpString"));
            this._checkDisplayFilter.Name = "_checkDisplayFilter";
            this._checkDisplayFilter.UseVisualStyleBackColor = true;
            // 
            // _htmlLicense
            // 
            resources.ApplyResources(this._htmlLicense, "_htmlLicense");
            this._htmlLicense.Content = "";
            this._hlpProvider.SetHelpKeyword(this._htmlLicense, resources.GetString("_htmlLicense.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._htmlLicense, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_htmlLicense.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._htmlLicense, resources.GetString("_htmlLicense.HelpString"));
            this._htmlLicense.Name = "_htmlLicense";
            this._hlpProvider.SetShowHelp(this._htmlLicense, ((bool)(resources.GetObject("_htmlLicense.ShowHelp"))));
            // 
            // _lblSRID
            // 
            resources.ApplyResources(this._lblSRID, "_lblSRID");
            this._hlpProvider.SetHelpKeyword(this._lblSRID, resources.GetString("_lblSRID.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblSRID, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblSRID.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblSRID, resources.GetString("_lblSRID.HelpString"));
            this._lblSRID.Name = "_lblSRID";
            this._hlpProvider.SetShowHelp(this._lblSRID, ((bool)(resources.GetObject("_lblSRID.ShowHelp"))));
            // 
            // _textSRID
            // 
            resources.ApplyResources(this._textSRID, "_textSRID");
            this._textSRID.BackColor = System.Drawing.SystemColors.Control;
            this._textSRID.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textSRID, resources.GetString("_textSRID.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textSRID, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textSRID.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textSRID, resources.GetString("_textSRID.HelpString"));
            this._textSRID.Name = "_textSRID";
            this._textSRID.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textSRID, ((bool)(resources.GetObject("_textSRID.ShowHelp"))));
            // 
            // ModelInfoForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._tloInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "ModelInfoForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Controls.SetChildIndex(this._tloInfo, 0);
            this._tloInfo.ResumeLayout(false);
            this._tloInfo.PerformLayout();
            this._tloPermissions.ResumeLayout(false);
            this._tloPermissions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Label _lblModelName;
        private System.Windows.Forms.Label _lblModelDescription;
        private System.Windows.Forms.Label _lblLicenseText;
        private System.Windows.Forms.Label _lblModelLength;
        private System.Windows.Forms.Label _lblModelWidth;
        private System.Windows.Forms.Label _lblModelHeight;
        private System.Windows.Forms.Label _lblModelArea;
        private System.Windows.Forms.Label _lblModelExpirationDate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TableLayoutPanel _tloInfo;
        private System.Windows.Forms.CheckBox _cbUserPassword;
        private System.Windows.Forms.CheckBox _cbGlobalPassword;
        private System.Windows.Forms.TextBox _textDescription;
        private System.Windows.Forms.TextBox _textName;
        private System.Windows.Forms.TextBox _textLength;
        private System.Windows.Forms.TextBox _textWidth;
        private System.Windows.Forms.TextBox _textHeight;
        private System.Windows.Forms.TextBox _textArea;
        private System.Windows.Forms.TextBox _textExpiration;
        private System.Windows.Forms.TableLayoutPanel _tloPermissions;
        private System.Windows.Forms.CheckBox _checkObjectId;
        private System.Windows.Forms.CheckBox _checkRecorder;
        private System.Windows.Forms.CheckBox _checkShadowSimulation;
        private System.Windows.Forms.CheckBox _checkObjectConcealment;
        private System.Windows.Forms.CheckBox _checkMeasuring;
        private System.Windows.Forms.CheckBox _checkObjectSearch;
        private System.Windows.Forms.CheckBox _checkAddressSearch;
        private System.Windows.Forms.CheckBox _checkAddressInfo;
        private System.Windows.Forms.CheckBox _checkStereo;
        private System.Windows.Forms.CheckBox _checkPoi;
        private System.Windows.Forms.Label _lblPermissions;
        private System.Windows.Forms.CheckBox _checkOverlays;
        private System.Windows.Forms.CheckBox _checkPointcloud;
        private System.Windows.Forms.CheckBox _checkPanorama;
        private Shared.UI.Controls.HtmlControl _htmlLicense;
        private System.Windows.Forms.Label _lblSRID;
        private System.Windows.Forms.TextBox _textSRID;
        private System.Windows.Forms.CheckBox _checkDisplayFilter;
    }
}
