// Stand-in for WeifenLuo DockPanelSuite's DockContent: a Form that a DockPanel hosts inside one of its
// areas (as a child control) or shows floating (as a top-level tool window). See DockEnums.cs.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class DockContent : Form, IDockContent
    {
        private DockPanel _dockPanel;
        private DockState _dockState = DockState.Unknown;
        private string _tabText;

        public DockContent()
        {
            // Hosted as a child from the start: Mono recreates the handles of a form and of all its
            // controls when TopLevel changes (Windows only reparents them), and a content's control
            // handle may already be in native hands when it is docked (the 3D view's render target).
            // Shown on its own (Show/ShowDialog without a panel) it becomes a top-level window again.
            TopLevel = false;
            ShowHint = DockState.Document;
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
        }

        public event EventHandler DockStateChanged;

        protected override void SetVisibleCore(bool value)
        {
            if (value && !TopLevel && Parent == null)
                TopLevel = true;
            base.SetVisibleCore(value);
        }

        public new DialogResult ShowDialog()
        {
            if (!TopLevel && Parent == null)
                TopLevel = true;
            return base.ShowDialog();
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            if (!TopLevel && Parent == null)
                TopLevel = true;
            return base.ShowDialog(owner);
        }

        /// <summary>The state used when Show(DockPanel) is called without one.</summary>
        [DefaultValue(DockState.Document)]
        public DockState ShowHint { get; set; }

        public DockAreas DockAreas { get; set; }

        /// <summary>Close only hides the content, which then can be shown again.</summary>
        [DefaultValue(false)]
        public bool HideOnClose { get; set; }

        public string TabText
        {
            get { return string.IsNullOrEmpty(_tabText) ? Text : _tabText; }
            set { _tabText = value; }
        }

        [Browsable(false)]
        public DockPanel DockPanel
        {
            get { return _dockPanel; }
            set
            {
                SetDockPanel(value);
                // as the library's content handler does (it positions the docked form's window), the
                // handle exists from then on, also while the content is hidden. Show does not come this
                // way: Mono recreates a form's handle when its parent changes, so a handle made before
                // the content is placed would be made twice.
                if (_dockPanel != null && !IsHandleCreated) CreateHandle();
            }
        }

        private void SetDockPanel(DockPanel value)
        {
            if (_dockPanel == value) return;
            if (_dockPanel != null) _dockPanel.Detach(this);
            _dockPanel = value;
            if (_dockPanel != null) _dockPanel.Register(this);
        }

        /// <summary>Where the content is shown; setting Hidden hides it, another state shows it there.</summary>
        [Browsable(false)]
        public DockState DockState
        {
            get { return _dockState; }
            set
            {
                if (value == DockState.Unknown || value == _dockState) return;
                if (value == DockState.Hidden) { Hide(); return; }
                if (_dockPanel == null) throw new InvalidOperationException("The content has no DockPanel.");
                Show(_dockPanel, value);
            }
        }

        /// <summary>True when the content is not shown in its panel.</summary>
        [Browsable(false)]
        public bool IsHidden
        {
            get { return _dockState == DockState.Hidden || _dockState == DockState.Unknown; }
        }

        /// <summary>Shows the content in its panel as Show(DockPanel) does; without a panel as a form of its own.</summary>
        public new void Show()
        {
            if (_dockPanel == null) base.Show(); else Show(_dockPanel);
        }

        /// <summary>Shows the content where it was last shown, or else as ShowHint says.</summary>
        public void Show(DockPanel dockPanel)
        {
            var state = LastShownState != DockState.Unknown ? LastShownState : ShowHint;
            Show(dockPanel, state == DockState.Unknown || state == DockState.Hidden ? DockState.Document : state);
        }

        public void Show(DockPanel dockPanel, DockState dockState)
        {
            if (dockPanel == null) throw new ArgumentNullException(nameof(dockPanel));
            SetDockPanel(dockPanel);
            if (dockState == DockState.Unknown || dockState == DockState.Hidden) dockState = ShowHint;
            _dockPanel.Place(this, dockState);
            SetState(dockState);
            base.Visible = true;
            _dockPanel.Activate(this);
        }

        /// <summary>Hides the content; it keeps its panel and can be shown again with its last state.</summary>
        public new void Hide()
        {
            if (_dockPanel != null && _dockState != DockState.Unknown)
            {
                _dockPanel.Take(this);
                SetState(DockState.Hidden);
            }
            base.Hide();
        }

        /// <summary>The state it had before it was hidden (what Show() without a state restores).</summary>
        internal DockState LastShownState { get; private set; } = DockState.Unknown;

        /// <summary>The string SaveAsXml stores for this content.</summary>
        protected internal virtual string GetPersistString()
        {
            return GetType().ToString();
        }

        internal void SetState(DockState state)
        {
            if (_dockState == state) return;
            if (state != DockState.Hidden && state != DockState.Unknown) LastShownState = state;
            _dockState = state;
            OnDockStateChanged(EventArgs.Empty);
        }

        protected virtual void OnDockStateChanged(EventArgs e)
        {
            DockStateChanged?.Invoke(this, e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A docked content closed from its panel or a floating one closed by the user: with
            // HideOnClose it is only hidden.
            if (HideOnClose && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (_dockPanel != null)
            {
                _dockPanel.Detach(this);
                _dockPanel = null;
                SetState(DockState.Unknown);
            }
        }

        /// <summary>Closes a content that is hosted as a child control (Form.Close does not apply to it).</summary>
        internal void CloseFromPanel()
        {
            if (HideOnClose)
            {
                Hide();
                return;
            }
            var args = new FormClosingEventArgs(CloseReason.UserClosing, false);
            base.OnFormClosing(args);
            if (args.Cancel) return;
            OnFormClosed(new FormClosedEventArgs(CloseReason.UserClosing));
            Dispose();
        }
    }
}
