/*
 * Notification bar for the measuring tool that shows a markup message and stops the parent form's
 * measuring service when another bar replaces it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.WebViewer.UI.Tools.Measuring;

namespace MelnoNo.DesktopViewer.UI.Tools.Measuring
{
	internal class MeasurementNotificationBar : TemplateNotificationBar
	{
		private readonly MeasuringForm _parent;
		private IContainer components;
		private GFramework.WinForm.GMarkupLabel _gmlNotification;

		public String Text
		{
			get { return _gmlNotification.Text; }
			// Non-null text is wrapped in a size 10 font tag for the markup label, so the getter
			// returns the markup, not the plain value; for example, "Done" reads back as <font
			// size="10">Done</font>.
			set { _gmlNotification.Text = (value != null) ? ("<font size=\"" + 10.ToString() + "\">" + value + "</font>") : value; }
		}

		public MeasurementNotificationBar(MeasuringForm parent, Image logo)
			: base(logo)
		{
			InitializeComponent();
			_parent = parent;
		}

		public override void OnNotificationBarReplaced(TemplateNotificationBar barReplacedBy)
		{
			// The null check lets the bar be replaced when the parent has no measuring service.
			if (_parent._svcMeasuring != null)
				_parent._svcMeasuring.Stop();
		}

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
			this._gmlNotification = new GFramework.WinForm.GMarkupLabel();
			this.SuspendLayout();
			// 
			// _gmlNotification
			// 
			this._gmlNotification.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
			this._gmlNotification.BackColor = System.Drawing.SystemColors.Info;
			this._gmlNotification.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._gmlNotification.Location = new Point(51, 3);
			this._gmlNotification.Name = "_gmlNotification";
			this._gmlNotification.Size = new Size(546, 54);
			this._gmlNotification.TabIndex = 1;
			this._gmlNotification.Text = "gMarkupLabel1";
			// 
			// MeasurementNotificationBar
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.Controls.Add(this._gmlNotification);
			this.Name = "MeasurementNotificationBar";
			this.Controls.SetChildIndex(this._gmlNotification, 0);
			this.ResumeLayout(false);

		}
	}
}
