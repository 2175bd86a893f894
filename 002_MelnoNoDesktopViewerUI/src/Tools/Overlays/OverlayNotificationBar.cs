/*
 * A notification strip for the overlay form. It shows text in a markup label, and when another bar
 * replaces it, it unchecks the parent form's mouse-positioning check box.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GFramework.WinForm;
using BruTile.Web;
using MelnoNo.BasicRuntime;
using SlimMath;
using MelnoNo.DesktopViewer.UI.General;
using Shared.Assembly;
using Shared.Classes;
using MelnoNo.BasicRuntime.CCF;

namespace MelnoNo.DesktopViewer.UI.Tools.Overlays {
	internal class OverlayNotificationBar : TemplateNotificationBar {
		private readonly OverlayForm _parent;
		private IContainer components;
		private GMarkupLabel _gmlNotification;

		public OverlayNotificationBar(OverlayForm parent, Image logo)
			: base(logo) {
			InitializeComponent();
			_parent = parent;
		}

		/// <summary>
		/// A non-null value is wrapped in a size-10 font tag, so reading the property back returns
		/// that markup rather than the plain string. Null is passed through unwrapped.
		/// </summary>
		public string Text {
			get { return _gmlNotification.Text; }
			set {
				if (value != null) {
					_gmlNotification.Text = "<font size=\"" + 
						10.ToString() + "\">" +
						value +
						"</font>";
				} else {
					_gmlNotification.Text = value;
				}
			}
		}

		public override void OnNotificationBarReplaced(TemplateNotificationBar barReplacedBy) {
			_parent._checkMousePositioning.Checked = false;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this._gmlNotification = new GFramework.WinForm.GMarkupLabel();
			this.SuspendLayout();
			// 
			// _gmlNotification
			// 
			this._gmlNotification.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this._gmlNotification.BackColor = System.Drawing.SystemColors.Info;
			this._gmlNotification.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._gmlNotification.Location = new System.Drawing.Point(51, 3);
			this._gmlNotification.Name = "_gmlNotification";
			this._gmlNotification.Size = new System.Drawing.Size(546, 54);
			this._gmlNotification.TabIndex = 1;
			this._gmlNotification.Text = "gMarkupLabel1";
			// 
			// OverlayNotificationBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this._gmlNotification);
			this.Name = "MeasurementNotificationBar";
			this.Controls.SetChildIndex(this._gmlNotification, 0);
			this.ResumeLayout(false);
		}
	}
}
