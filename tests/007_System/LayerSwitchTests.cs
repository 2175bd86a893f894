/*
 * Shows a one-node layer tree in a real form and finds the node's check box by scanning hit tests
 * left of the node's text. It then sends two left clicks at that point through the tree's
 * OnNodeMouseClick: the first must check the node and set state image 1, and the second must
 * uncheck it.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Tests.SharedUI
{
    /// <summary>The layer selector's tree: a click on a node's check box switches the layer.</summary>
    public class LayerSwitchTests
    {
        [Fact]
        public void AClickOnTheCheckBoxOfANodeTogglesIt()
        {
            using (var form = new Form { ClientSize = new Size(300, 200) })
            {
                var tree = new IntelligentTreeView { Dock = DockStyle.Fill };
                var layer = new IntelligentTreeNode("buildings", 0, 0, IntelligentTreeNode.NodeType.CheckBox);
                tree.Nodes.Add(layer);
                form.Controls.Add(tree);
                form.Show();
                // The condition never holds, so this pumps messages for 200 ms to let the tree lay
                // out its nodes.
                Ui.WaitFor(() => false, 200);

                // the check box is drawn left of the node's text
                Point box = Point.Empty;
                // Scans x from 0 up to the text's left edge at the node's middle height. Adding 4
                // puts the click a few pixels inside the state image.
                for (int x = 0; x < layer.Bounds.Left && box.IsEmpty; x++)
                    if (tree.HitTest(x, layer.Bounds.Top + layer.Bounds.Height / 2).Location == TreeViewHitTestLocations.StateImage)
                        box = new Point(x + 4, layer.Bounds.Top + layer.Bounds.Height / 2);
                Assert.False(box.IsEmpty, "no check box before the node " + layer.Bounds);

                Ui.Call(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(layer, MouseButtons.Left, 1, box.X, box.Y));
                Assert.True(layer.Checked);
                Assert.Equal(1, layer.StateImageIndex);
                Ui.Call(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(layer, MouseButtons.Left, 1, box.X, box.Y));
                Assert.False(layer.Checked);
            }
        }
    }
}
