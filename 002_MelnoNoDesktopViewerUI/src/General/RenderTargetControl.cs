/*
 * Provides a docking panel whose client area is a label used as a render surface, with an address
 * info panel overlaid top-right and hidden at start. The label treats arrow keys as input and
 * sends WM_SIZE to its own handle when resized. Hovering the label moves Windows focus to the
 * panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Shared.Classes;
using WeifenLuo.WinFormsUI.Docking;

namespace MelnoNo.DesktopViewer.UI.General
{
	[ComVisible(false)]
	public class RenderTargetControl : DockContent
	{
		/// <summary>
		/// These hide Control's KeyDown and KeyUp events of the same name, so code subscribing
		/// through this type gets these events, not the base ones.
		/// </summary>
		public event KeyEventHandler KeyDown;

		public event KeyEventHandler KeyUp;

		private IContainer components;
		private AddressInfoPanel _addressInfo;
		private KeyInputLabel _lblRender;

		/// <summary>
		/// Exposes the label as a plain Control whose handle can be drawn into.
		/// </summary>
		public Control RenderTarget
		{
			get
			{
				return _lblRender;
			}
		}

		public AddressInfoPanel AddressInfo
		{
			get
			{
				return _addressInfo;
			}
		}

		public bool Focussing { get; protected set; }

		public RenderTargetControl()
		{
			InitializeComponent();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void OnMouseHover(object sender, EventArgs e)
		{
			// Focussing is true only while SetFocus runs, which sends the focus messages
			// synchronously, so focus handlers can tell this hover-driven change apart.
			Focussing = true;
			Native.SetFocus(Handle);
			Focussing = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_lblRender = new KeyInputLabel();
			_addressInfo = new AddressInfoPanel();
			SuspendLayout();
			_lblRender.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_lblRender.Location = new Point(12, 9);
			_lblRender.Name = "_lblRender";
			_lblRender.Size = new Size(685, 450);
			_lblRender.TabIndex = 1;
			_lblRender.MouseHover += OnMouseHover;
			_addressInfo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_addressInfo.Enabled = false;
			_addressInfo.Location = new Point(425, 9);
			_addressInfo.Name = "_addressInfo";
			_addressInfo.Size = new Size(272, 50);
			_addressInfo.TabIndex = 0;
			_addressInfo.Visible = false;
			ClientSize = new Size(709, 468);
			Controls.Add(_addressInfo);
			Controls.Add(_lblRender);
			Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			Name = "RenderTargetControl";
			ResumeLayout(false);
		}

		private class KeyInputLabel : Label
		{
			/// <summary>
			/// The Win32 WM_SIZE message id.
			/// </summary>
			private const int WmSize = 5;
			protected override bool IsInputKey(Keys keyData)
			{
				// Arrow keys count as input keys, so they reach key events instead of moving focus
				// between controls.
				if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
				{
					return true;
				}
				return base.IsInputKey(keyData);
			}

			/// <summary>
			/// Mono sends no WM_SIZE; the runtime's RenderWindowWrapper on this handle resizes the
			/// device on it, so a size change is sent as WM_SIZE (client width and height).
			/// </summary>
			protected override void OnSizeChanged(EventArgs e)
			{
				base.OnSizeChanged(e);
				// lParam packs height into the high word and width into the low word; a 685x450
				// client gives (450 << 16) | 685.
				if (IsHandleCreated)
					Native.SendMessage(Handle, WmSize, IntPtr.Zero, (IntPtr)((ClientSize.Height << 16) | (ClientSize.Width & 0xFFFF)));
			}
		}
	}
}
