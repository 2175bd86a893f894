using System;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.DesktopViewer.Properties;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch {
    partial class CriteriaControl {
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
            this._comboAttribute = new System.Windows.Forms.ComboBox();
            this._btnDelete = new System.Windows.Forms.Button();
            this._cbActive = new System.Windows.Forms.CheckBox();
            this._pnlLeft = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this._Criteria = new MelnoNo.DesktopViewer.UI.Tools.ObjectSearch.SemanticCriteria();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cbo_compositeOperator = new MelnoNo.DesktopViewer.UI.Tools.ObjectSearch.CombinationControl();
            this._pnlLeft.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // _comboAttribute
            // 
            this._comboAttribute.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboAttribute.Location = new System.Drawing.Point( 20, 2 );
            this._comboAttribute.Name = "_comboAttribute";
            this._comboAttribute.Size = new System.Drawing.Size( 89, 21 );
            this._comboAttribute.TabIndex = 0;
            this._comboAttribute.SelectedIndexChanged += new System.EventHandler( this.OnMetadataSelectedIndexChanged );
            this._comboAttribute.DropDown += new System.EventHandler( this.OnMetadataDropDown );
            // 
            // _btnDelete
            // 
            this._btnDelete.Dock = System.Windows.Forms.DockStyle.Top;
            this._btnDelete.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgDelete16;
            this._btnDelete.Location = new System.Drawing.Point( 0, 1 );
            this._btnDelete.Name = "_btnDelete";
            this._btnDelete.Size = new System.Drawing.Size( 24, 23 );
            this._btnDelete.TabIndex = 3;
            this._btnDelete.UseVisualStyleBackColor = true;
            this._btnDelete.Click += new System.EventHandler( this.OnDeleteButtonClick );
            // 
            // _cbActive
            // 
            this._cbActive.AutoSize = true;
            this._cbActive.Checked = true;
            this._cbActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this._cbActive.Dock = System.Windows.Forms.DockStyle.Top;
            this._cbActive.Location = new System.Drawing.Point( 0, 4 );
            this._cbActive.Name = "_cbActive";
            this._cbActive.Size = new System.Drawing.Size( 18, 14 );
            this._cbActive.TabIndex = 4;
            this._cbActive.UseVisualStyleBackColor = true;
            this._cbActive.CheckedChanged += new System.EventHandler( this.OnActiveCheckCheckedChanged );
            // 
            // _pnlLeft
            // 
            this._pnlLeft.Controls.Add( this._comboAttribute );
            this._pnlLeft.Controls.Add( this.panel2 );
            this._pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this._pnlLeft.Location = new System.Drawing.Point( 0, 0 );
            this._pnlLeft.Name = "_pnlLeft";
            this._pnlLeft.Padding = new System.Windows.Forms.Padding( 2, 2, 4, 0 );
            this._pnlLeft.Size = new System.Drawing.Size( 113, 26 );
            this._pnlLeft.TabIndex = 6;
            // 
            // panel2
            // 
            this.panel2.Controls.Add( this._cbActive );
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point( 2, 2 );
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding( 0, 4, 0, 0 );
            this.panel2.Size = new System.Drawing.Size( 18, 24 );
            this.panel2.TabIndex = 7;
            // 
            // panel1
            // 
            this.panel1.Controls.Add( this._Criteria );
            this.panel1.Controls.Add( this.panel3 );
            this.panel1.Controls.Add( this._pnlLeft );
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point( 0, 15 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size( 313, 26 );
            this.panel1.TabIndex = 7;
            // 
            // _Criteria
            // 
            this._Criteria.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Criteria.Location = new System.Drawing.Point( 113, 0 );
            this._Criteria.Name = "_Criteria";
            this._Criteria.Padding = new System.Windows.Forms.Padding( 2 );
            this._Criteria.Size = new System.Drawing.Size( 176, 26 );
            this._Criteria.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add( this._btnDelete );
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point( 289, 0 );
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding( 0, 1, 0, 0 );
            this.panel3.Size = new System.Drawing.Size( 24, 26 );
            this.panel3.TabIndex = 7;
            // 
            // cbo_compositeOperator
            // 
            this.cbo_compositeOperator.Dock = System.Windows.Forms.DockStyle.Top;
            this.cbo_compositeOperator.Location = new System.Drawing.Point( 0, 0 );
            this.cbo_compositeOperator.MaximumSize = new System.Drawing.Size( 185, 15 );
            this.cbo_compositeOperator.MinimumSize = new System.Drawing.Size( 185, 15 );
            this.cbo_compositeOperator.Name = "cbo_compositeOperator";
            this.cbo_compositeOperator.Size = new System.Drawing.Size( 185, 15 );
            this.cbo_compositeOperator.TabIndex = 5;
            // 
            // CriteriaControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.cbo_compositeOperator );
            this.Name = "CriteriaControl";
            this.Size = new System.Drawing.Size( 313, 41 );
            this._pnlLeft.ResumeLayout( false );
            this.panel2.ResumeLayout( false );
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout( false );
            this.panel3.ResumeLayout( false );
            this.ResumeLayout( false );
        }


        #endregion
    }
}
