// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Collections.ObjectModel;

namespace DevExpress.XtraEditors.Controls
{
    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons)
        {
            foreach (var b in buttons) Add(b);
        }
    }
}
