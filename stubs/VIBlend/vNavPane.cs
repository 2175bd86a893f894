// Stand-in for VIBlend WinForms Controls' vNavPane (not served): an accordion of vNavPaneItems on plain
// Windows Forms. Each item shows a header button; clicking a header expands that item's ItemPanel and
// collapses the others.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using VIBlend.Utilities;

namespace VIBlend.WinForms.Controls
{
    public class vNavPane : Panel
    {
        private vNavPaneItem _expanded;

        public vNavPane()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        public VIBLEND_THEME VIBlendTheme { get; set; }

        /// <summary>The item whose panel is shown.</summary>
        public vNavPaneItem SelectedItem
        {
            get { return _expanded; }
            set { Expand(value); }
        }

        internal void Expand(vNavPaneItem item)
        {
            _expanded = item;
            foreach (var i in Items) i.IsExpanded = i == item;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (_expanded == null && Items.Count > 0) { Expand(Items[0]); return; }
            int headers = 0;
            foreach (var i in Items) headers += i.HeaderHeight;
            int y = 0;
            foreach (var i in Items)
            {
                int h = i.IsExpanded ? Math.Max(i.HeaderHeight, ClientSize.Height - headers + i.HeaderHeight) : i.HeaderHeight;
                i.SetBounds(0, y, ClientSize.Width, h);
                y += h;
            }
        }

        public class ItemCollection : Collection<vNavPaneItem>
        {
            private readonly vNavPane _owner;

            internal ItemCollection(vNavPane owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, vNavPaneItem item)
            {
                // Designer code adds an item both to Controls and to Items: it is listed once.
                if (Contains(item)) return;
                base.InsertItem(index, item);
                item.Owner = _owner;
                if (!_owner.Controls.Contains(item)) _owner.Controls.Add(item);
                _owner.PerformLayout();
            }

            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                _owner.Controls.Remove(item);
                if (_owner._expanded == item) _owner._expanded = null;
                _owner.PerformLayout();
            }
        }
    }
}
