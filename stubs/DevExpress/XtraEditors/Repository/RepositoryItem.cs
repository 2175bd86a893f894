// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor (its Properties); the editor applies those it can show.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool _readOnly;

        public RepositoryItem()
        {
            Appearance = new AppearanceObject();
            LookAndFeel = new UserLookAndFeel();
            AutoHeight = true;
            AllowFocused = true;
        }

        /// <summary>The editor these settings belong to.</summary>
        public Control OwnerEdit { get; internal set; }

        public AppearanceObject Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public string AccessibleName { get; set; }
        public string AccessibleDescription { get; set; }
        public bool AutoHeight { get; set; }
        public bool AllowFocused { get; set; }
        public BorderStyles BorderStyle { get; set; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; OnReadOnlyChanged(); }
        }

        protected virtual void OnReadOnlyChanged() { }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
