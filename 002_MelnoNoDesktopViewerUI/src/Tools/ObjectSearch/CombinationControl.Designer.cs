namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch {
    partial class CombinationControl {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose( bool disposing ) {
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CombinationControl));
            this.rad_and = new System.Windows.Forms.RadioButton();
            this.rad_or = new System.Windows.Forms.RadioButton();
            this._lblConnection = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // rad_and
            // 
            this.rad_and.AccessibleDescription = null;
            this.rad_and.AccessibleName = null;
            resources.ApplyResources(this.rad_and, "rad_and");
            this.rad_and.BackgroundImage = null;
            this.rad_and.Checked = true;
            this.rad_and.Font = null;
            this.rad_and.Name = "rad_and";
            this.rad_and.TabStop = true;
            this.rad_and.UseVisualStyleBackColor = true;
            // 
            // rad_or
            // 
            this.rad_or.AccessibleDescription = null;
            this.rad_or.AccessibleName = null;
            resources.ApplyResources(this.rad_or, "rad_or");
            this.rad_or.BackgroundImage = null;
            this.rad_or.Font = null;
            this.rad_or.Name = "rad_or";
            this.rad_or.UseVisualStyleBackColor = true;
            // 
            // _lblConnection
            // 
            this._lblConnection.AccessibleDescription = null;
            this._lblConnection.AccessibleName = null;
            resources.ApplyResources(this._lblConnection, "_lblConnection");
            this._lblConnection.Font = null;
            this._lblConnection.Name = "_lblConnection";
            // 
            // CombinationControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this._lblConnection);
            this.Controls.Add(this.rad_or);
            this.Controls.Add(this.rad_and);
            this.Font = null;
            this.MaximumSize = new System.Drawing.Size(185, 15);
            this.MinimumSize = new System.Drawing.Size(185, 15);
            this.Name = "CombinationControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.Windows.Forms.RadioButton rad_and;
        private System.Windows.Forms.RadioButton rad_or;
        private System.Windows.Forms.Label _lblConnection;
        #endregion
    }
}
