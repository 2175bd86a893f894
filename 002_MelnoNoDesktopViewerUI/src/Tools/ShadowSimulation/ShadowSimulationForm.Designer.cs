using System;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.ShadowSimulation
{
    internal partial class ShadowSimulationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShadowSimulationForm));
            this._ttRange = new System.Windows.Forms.ToolTip(this.components);
            this._grpOptions = new System.Windows.Forms.GroupBox();
            this._checkRenderAlways = new System.Windows.Forms.CheckBox();
            this._grpOpacity = new System.Windows.Forms.GroupBox();
            this._trackOpacity = new System.Windows.Forms.TrackBar();
            this._lblStrong = new System.Windows.Forms.Label();
            this._lblWeak = new System.Windows.Forms.Label();
            this._checkActivate = new System.Windows.Forms.CheckBox();
            this._grpSmoothing = new System.Windows.Forms.GroupBox();
            this._trackSmooting = new System.Windows.Forms.TrackBar();
            this._lblSmoothing = new System.Windows.Forms.Label();
            this._lblPerformance = new System.Windows.Forms.Label();
            this._grpRange = new System.Windows.Forms.GroupBox();
            this._trackRange = new System.Windows.Forms.TrackBar();
            this._lblRange = new System.Windows.Forms.Label();
            this._lblPrecision = new System.Windows.Forms.Label();
            this._grpSolarAltitude = new System.Windows.Forms.GroupBox();
            this._trackTime = new System.Windows.Forms.TrackBar();
            this._trackWeek = new System.Windows.Forms.TrackBar();
            this._lblTime = new System.Windows.Forms.Label();
            this._lblDate = new System.Windows.Forms.Label();
            this._ttDate = new System.Windows.Forms.ToolTip(this.components);
            this._ttTime = new System.Windows.Forms.ToolTip(this.components);
            this._pnlContent.SuspendLayout();
            this._grpOptions.SuspendLayout();
            this._grpOpacity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackOpacity)).BeginInit();
            this._grpSmoothing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackSmooting)).BeginInit();
            this._grpRange.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackRange)).BeginInit();
            this._grpSolarAltitude.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackWeek)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            // 
            // _lblTitle
            // 
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _pnlContent
            // 
            this._pnlContent.Controls.Add(this._grpOptions);
            this._pnlContent.Controls.Add(this._grpOpacity);
            this._pnlContent.Controls.Add(this._checkActivate);
            this._pnlContent.Controls.Add(this._grpSmoothing);
            this._pnlContent.Controls.Add(this._grpRange);
            this._pnlContent.Controls.Add(this._grpSolarAltitude);
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            // 
            // _grpOptions
            // 
            resources.ApplyResources(this._grpOptions, "_grpOptions");
            this._grpOptions.Controls.Add(this._checkRenderAlways);
            this._grpOptions.Name = "_grpOptions";
            this._hlpProvider.SetShowHelp(this._grpOptions, ((bool)(resources.GetObject("_grpOptions.ShowHelp"))));
            this._grpOptions.TabStop = false;
            // 
            // _checkRenderAlways
            // 
            resources.ApplyResources(this._checkRenderAlways, "_checkRenderAlways");
            this._checkRenderAlways.Name = "_checkRenderAlways";
            this._hlpProvider.SetShowHelp(this._checkRenderAlways, ((bool)(resources.GetObject("_checkRenderAlways.ShowHelp"))));
            this._checkRenderAlways.UseVisualStyleBackColor = true;
            this._checkRenderAlways.Click += new System.EventHandler(this.OnRenderAlwaysCheckClick);
            // 
            // _grpOpacity
            // 
            this._grpOpacity.Controls.Add(this._trackOpacity);
            this._grpOpacity.Controls.Add(this._lblStrong);
            this._grpOpacity.Controls.Add(this._lblWeak);
            resources.ApplyResources(this._grpOpacity, "_grpOpacity");
            this._grpOpacity.Name = "_grpOpacity";
            this._hlpProvider.SetShowHelp(this._grpOpacity, ((bool)(resources.GetObject("_grpOpacity.ShowHelp"))));
            this._grpOpacity.TabStop = false;
            // 
            // _trackOpacity
            // 
            resources.ApplyResources(this._trackOpacity, "_trackOpacity");
            this._trackOpacity.Maximum = 100;
            this._trackOpacity.Name = "_trackOpacity";
            this._hlpProvider.SetShowHelp(this._trackOpacity, ((bool)(resources.GetObject("_trackOpacity.ShowHelp"))));
            this._trackOpacity.TickFrequency = 10;
            this._trackOpacity.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackOpacity.Scroll += new System.EventHandler(this.OnOpacityTrackScroll);
            // 
            // _lblStrong
            // 
            resources.ApplyResources(this._lblStrong, "_lblStrong");
            this._lblStrong.Name = "_lblStrong";
            this._hlpProvider.SetShowHelp(this._lblStrong, ((bool)(resources.GetObject("_lblStrong.ShowHelp"))));
            // 
            // _lblWeak
            // 
            resources.ApplyResources(this._lblWeak, "_lblWeak");
            this._lblWeak.Name = "_lblWeak";
            this._hlpProvider.SetShowHelp(this._lblWeak, ((bool)(resources.GetObject("_lblWeak.ShowHelp"))));
            // 
            // _checkActivate
            // 
            resources.ApplyResources(this._checkActivate, "_checkActivate");
            this._checkActivate.Name = "_checkActivate";
            this._hlpProvider.SetShowHelp(this._checkActivate, ((bool)(resources.GetObject("_checkActivate.ShowHelp"))));
            this._checkActivate.UseVisualStyleBackColor = true;
            this._checkActivate.Click += new System.EventHandler(this.OnActivateCheckClick);
            // 
            // _grpSmoothing
            // 
            this._grpSmoothing.Controls.Add(this._trackSmooting);
            this._grpSmoothing.Controls.Add(this._lblSmoothing);
            this._grpSmoothing.Controls.Add(this._lblPerformance);
            resources.ApplyResources(this._grpSmoothing, "_grpSmoothing");
            this._grpSmoothing.Name = "_grpSmoothing";
            this._hlpProvider.SetShowHelp(this._grpSmoothing, ((bool)(resources.GetObject("_grpSmoothing.ShowHelp"))));
            this._grpSmoothing.TabStop = false;
            // 
            // _trackSmooting
            // 
            resources.ApplyResources(this._trackSmooting, "_trackSmooting");
            this._trackSmooting.Maximum = 3;
            this._trackSmooting.Name = "_trackSmooting";
            this._hlpProvider.SetShowHelp(this._trackSmooting, ((bool)(resources.GetObject("_trackSmooting.ShowHelp"))));
            this._trackSmooting.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackSmooting.Scroll += new System.EventHandler(this.OnSmoothingTrackScroll);
            // 
            // _lblSmoothing
            // 
            resources.ApplyResources(this._lblSmoothing, "_lblSmoothing");
            this._lblSmoothing.Name = "_lblSmoothing";
            this._hlpProvider.SetShowHelp(this._lblSmoothing, ((bool)(resources.GetObject("_lblSmoothing.ShowHelp"))));
            // 
            // _lblPerformance
            // 
            resources.ApplyResources(this._lblPerformance, "_lblPerformance");
            this._lblPerformance.Name = "_lblPerformance";
            this._hlpProvider.SetShowHelp(this._lblPerformance, ((bool)(resources.GetObject("_lblPerformance.ShowHelp"))));
            // 
            // _grpRange
            // 
            this._grpRange.Controls.Add(this._trackRange);
            this._grpRange.Controls.Add(this._lblRange);
            this._grpRange.Controls.Add(this._lblPrecision);
            resources.ApplyResources(this._grpRange, "_grpRange");
            this._grpRange.Name = "_grpRange";
            this._hlpProvider.SetShowHelp(this._grpRange, ((bool)(resources.GetObject("_grpRange.ShowHelp"))));
            this._grpRange.TabStop = false;
            // 
            // _trackRange
            // 
            resources.ApplyResources(this._trackRange, "_trackRange");
            this._trackRange.Maximum = 200;
            this._trackRange.Minimum = 50;
            this._trackRange.Name = "_trackRange";
            this._hlpProvider.SetShowHelp(this._trackRange, ((bool)(resources.GetObject("_trackRange.ShowHelp"))));
            this._trackRange.TickFrequency = 50;
            this._trackRange.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackRange.Value = 100;
            this._trackRange.Scroll += new System.EventHandler(this.OnRangeTrackScroll);
            // 
            // _lblRange
            // 
            resources.ApplyResources(this._lblRange, "_lblRange");
            this._lblRange.Name = "_lblRange";
            this._hlpProvider.SetShowHelp(this._lblRange, ((bool)(resources.GetObject("_lblRange.ShowHelp"))));
            // 
            // _lblPrecision
            // 
            resources.ApplyResources(this._lblPrecision, "_lblPrecision");
            this._lblPrecision.Name = "_lblPrecision";
            this._hlpProvider.SetShowHelp(this._lblPrecision, ((bool)(resources.GetObject("_lblPrecision.ShowHelp"))));
            // 
            // _grpSolarAltitude
            // 
            resources.ApplyResources(this._grpSolarAltitude, "_grpSolarAltitude");
            this._grpSolarAltitude.Controls.Add(this._trackTime);
            this._grpSolarAltitude.Controls.Add(this._trackWeek);
            this._grpSolarAltitude.Controls.Add(this._lblTime);
            this._grpSolarAltitude.Controls.Add(this._lblDate);
            this._grpSolarAltitude.Name = "_grpSolarAltitude";
            this._hlpProvider.SetShowHelp(this._grpSolarAltitude, ((bool)(resources.GetObject("_grpSolarAltitude.ShowHelp"))));
            this._grpSolarAltitude.TabStop = false;
            // 
            // _trackTime
            // 
            resources.ApplyResources(this._trackTime, "_trackTime");
            this._trackTime.Maximum = 34;
            this._trackTime.Name = "_trackTime";
            this._hlpProvider.SetShowHelp(this._trackTime, ((bool)(resources.GetObject("_trackTime.ShowHelp"))));
            this._trackTime.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackTime.Value = 1;
            this._trackTime.Scroll += new System.EventHandler(this.OnDateTrackScroll);
            // 
            // _trackWeek
            // 
            resources.ApplyResources(this._trackWeek, "_trackWeek");
            this._trackWeek.Maximum = 52;
            this._trackWeek.Name = "_trackWeek";
            this._hlpProvider.SetShowHelp(this._trackWeek, ((bool)(resources.GetObject("_trackWeek.ShowHelp"))));
            this._trackWeek.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackWeek.Scroll += new System.EventHandler(this.OnDateTrackScroll);
            // 
            // _lblTime
            // 
            resources.ApplyResources(this._lblTime, "_lblTime");
            this._lblTime.Name = "_lblTime";
            this._hlpProvider.SetShowHelp(this._lblTime, ((bool)(resources.GetObject("_lblTime.ShowHelp"))));
            // 
            // _lblDate
            // 
            resources.ApplyResources(this._lblDate, "_lblDate");
            this._lblDate.Name = "_lblDate";
            this._hlpProvider.SetShowHelp(this._lblDate, ((bool)(resources.GetObject("_lblDate.ShowHelp"))));
            // 
            // ShadowSimulationForm
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Darstellung Schlagschatten";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "ShadowSimulationForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._pnlContent.ResumeLayout(false);
            this._pnlContent.PerformLayout();
            this._grpOptions.ResumeLayout(false);
            this._grpOptions.PerformLayout();
            this._grpOpacity.ResumeLayout(false);
            this._grpOpacity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackOpacity)).EndInit();
            this._grpSmoothing.ResumeLayout(false);
            this._grpSmoothing.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackSmooting)).EndInit();
            this._grpRange.ResumeLayout(false);
            this._grpRange.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackRange)).EndInit();
            this._grpSolarAltitude.ResumeLayout(false);
            this._grpSolarAltitude.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackWeek)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private ToolTip _ttRange;
        private GroupBox _grpOptions;
        private CheckBox _checkRenderAlways;
        private GroupBox _grpOpacity;
        private TrackBar _trackOpacity;
        private Label _lblStrong;
        private Label _lblWeak;
        private CheckBox _checkActivate;
        private GroupBox _grpSmoothing;
        private TrackBar _trackSmooting;
        private Label _lblSmoothing;
        private Label _lblPerformance;
        private GroupBox _grpRange;
        private TrackBar _trackRange;
        private Label _lblRange;
        private Label _lblPrecision;
        private GroupBox _grpSolarAltitude;
        private Label _lblTime;
        private Label _lblDate;
        private TrackBar _trackWeek;
        private ToolTip _ttDate;
        private TrackBar _trackTime;
        private ToolTip _ttTime;
    }
}
