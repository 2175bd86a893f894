using System.Windows.Forms;

namespace MelnoNo.BasicRuntime.Forms
{
    /// <summary>
    /// Shows the runtime's public state (camera, model, settings) for inspection; Refresh reads it
    /// again.
    /// </summary>
    public class DebugForm : Form
    {
        private readonly PropertyGrid _grid;

        public DebugForm(BasicRuntime runtime)
        {
            Text = "Runtime debug";
            Width = 480;
            Height = 640;
            _grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = runtime };
            var btnRefresh = new Button { Text = "Refresh", Dock = DockStyle.Bottom };
            btnRefresh.Click += delegate { _grid.Refresh(); };
            Controls.Add(_grid);
            Controls.Add(btnRefresh);
        }
    }
}
