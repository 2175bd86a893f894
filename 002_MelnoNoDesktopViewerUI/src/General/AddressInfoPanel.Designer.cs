namespace MelnoNo.DesktopViewer.UI.General
{
    partial class AddressInfoPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddressInfoPanel));
            this._lblCity = new System.Windows.Forms.Label();
            this._lblStreet = new System.Windows.Forms.Label();
            this._tloAddress = new System.Windows.Forms.TableLayoutPanel();
            this._btnExpand = new System.Windows.Forms.Button();
            this._textCity = new System.Windows.Forms.TextBox();
            this._textStreet = new System.Windows.Forms.TextBox();
            this._gvDetails = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._tloAddress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvDetails)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblCity
            // 
            resources.ApplyResources(this._lblCity, "_lblCity");
            this._lblCity.Name = "_lblCity";
            // 
            // _lblStreet
            // 
            resources.ApplyResources(this._lblStreet, "_lblStreet");
            this._lblStreet.Name = "_lblStreet";
            // 
            // _tloAddress
            // 
            resources.ApplyResources(this._tloAddress, "_tloAddress");
            this._tloAddress.Controls.Add(this._lblCity, 0, 0);
            this._tloAddress.Controls.Add(this._lblStreet, 0, 1);
            this._tloAddress.Controls.Add(this._btnExpand, 2, 1);
            this._tloAddress.Controls.Add(this._textCity, 1, 0);
            this._tloAddress.Controls.Add(this._textStreet, 1, 1);
            this._tloAddress.Name = "_tloAddress";
            // 
            // _btnExpand
            // 
            resources.ApplyResources(this._btnExpand, "_btnExpand");
            this._btnExpand.FlatAppearance.BorderSize = 0;
            this._btnExpand.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateDown16;
            this._btnExpand.Name = "_btnExpand";
            this._btnExpand.TabStop = false;
            this._btnExpand.UseVisualStyleBackColor = true;
            this._btnExpand.Click += new System.EventHandler(this.OnExpandBtnClick);
            // 
            // _textCity
            // 
            resources.ApplyResources(this._textCity, "_textCity");
            this._textCity.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textCity.Name = "_textCity";
            this._textCity.ReadOnly = true;
            // 
            // _textStreet
            // 
            resources.ApplyResources(this._textStreet, "_textStreet");
            this._textStreet.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textStreet.Name = "_textStreet";
            this._textStreet.ReadOnly = true;
            // 
            // _gvDetails
            // 
            this._gvDetails.AllowUserToAddRows = false;
            this._gvDetails.AllowUserToDeleteRows = false;
            this._gvDetails.AllowUserToResizeRows = false;
            resources.ApplyResources(this._gvDetails, "_gvDetails");
            this._gvDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._gvDetails.ColumnHeadersVisible = false;
            this._gvDetails.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2});
            this._gvDetails.MultiSelect = false;
            this._gvDetails.Name = "_gvDetails";
            this._gvDetails.ReadOnly = true;
            this._gvDetails.RowHeadersVisible = false;
            this._gvDetails.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._gvDetails.ShowCellErrors = false;
            this._gvDetails.ShowCellToolTips = false;
            this._gvDetails.ShowEditingIcon = false;
            this._gvDetails.ShowRowErrors = false;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // AddressInfoPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._gvDetails);
            this.Controls.Add(this._tloAddress);
            this.Name = "AddressInfoPanel";
            this._tloAddress.ResumeLayout(false);
            this._tloAddress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvDetails)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label _lblCity;
        private System.Windows.Forms.Label _lblStreet;
        private System.Windows.Forms.TableLayoutPanel _tloAddress;
        private System.Windows.Forms.Button _btnExpand;
        private System.Windows.Forms.DataGridView _gvDetails;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.TextBox _textCity;
        private System.Windows.Forms.TextBox _textStreet;
    }
}
