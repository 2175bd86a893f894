/*
 * Exercises TemplateMessageBox and IntelligentTreeView. The box tests drive the boxes with
 * Ui.DialogWatcher or private members read by reflection. An error box's middle button opens the
 * feedback form. In FireFox mode the same report form shows again after it is closed. A modeless
 * question box passes the clicked answer to its callback. The tree tests cover the radio nodes:
 * checking one unchecks its siblings and checks its parent, a checked radio stays checked when set
 * to false, and unchecking the parent unchecks its checked radio.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Shared.FeedbackClient.Forms;
using Shared.UI.Forms;
using Xunit;

namespace Tests.SharedUI
{
    public class SharedUITests
    {
        [Fact]
        public void ErrorBoxOffersTheFeedbackFormOfTheFeedbackClient()
        {
            // The GUID makes the exception message distinct for each run.
            var ex = new InvalidOperationException("broken " + Guid.NewGuid());
            FeedbackForm feedback = null;
            string strButton = null;
            using (var owner = new Form())
            {
                owner.Show();
                using (new Ui.DialogWatcher(form =>
                {
                    var box = form as TemplateMessageBox;
                    if (box != null)
                    {
                        var btn = Ui.Get<SimpleButton>(box, "_btnMiddle");
                        // If the middle button is hidden, strButton stays null and the later
                        // comparison with the resource text fails.
                        strButton = btn.Visible ? btn.Text : null;
                        box.BeginInvoke((MethodInvoker)btn.PerformClick);
                        return false;
                    }
                    feedback = form as FeedbackForm;
                    // Once the feedback form has opened, every open message box is closed by a
                    // posted call so the modal ShowDialog below can return. Returning true lets
                    // the watcher close the feedback form.
                    foreach (var open in Application.OpenForms.OfType<TemplateMessageBox>().ToList())
                        open.BeginInvoke((MethodInvoker)open.Close);
                    return true;
                }))
                {
                    TemplateMessageBox.ShowDialog(owner, "Error", ex);
                }
            }
            Assert.Equal(Ui.Res(typeof(TemplateMessageBox), "strFeedback"), strButton);
            Assert.NotNull(feedback);
        }

        [Fact]
        public void InFireFoxModeTheReportFormOpensAgainAfterItWasClosed()
        {
            // FireFoxMode is static, so the finally block resets it.
            TemplateMessageBox.FireFoxMode = true;
            try
            {
                using (var owner = new Form())
                {
                    owner.Show();
                    // In this mode ShowDialog returns with the box still open, as the next line
                    // finds it among the open forms.
                    TemplateMessageBox.ShowDialog(owner, "Error", new InvalidOperationException("broken " + Guid.NewGuid()));
                    var box = Application.OpenForms.OfType<TemplateMessageBox>().Last();
                    var btn = Ui.Get<SimpleButton>(box, "_btnMiddle");
                    // The report form is read from the box's private field, so the very same
                    // instance is checked again after it is closed.
                    var feedback = Ui.Get<Form>(box, "_FeedBackForm");
                    btn.PerformClick();
                    Assert.True(Ui.WaitFor(() => feedback.Visible));
                    feedback.Close();
                    // The second click must make the closed form visible again.
                    btn.PerformClick();
                    Assert.True(Ui.WaitFor(() => feedback.Visible));
                    feedback.Dispose();
                    box.Close();
                }
            }
            finally
            {
                TemplateMessageBox.FireFoxMode = false;
            }
        }

        [Fact]
        public void ModelessBoxHandsTheClickedAnswerToItsCallback()
        {
            DialogResult? result = null;
            using (new Ui.DialogWatcher(form =>
            {
                // With YesNo buttons the middle button answers Yes, as the final assertion
                // requires.
                Ui.Get<SimpleButton>(form, "_btnMiddle").PerformClick();
                return false;
            }))
            {
                // Show returns at once, and WaitFor pumps messages so the watcher can click and
                // the callback can run.
                TemplateMessageBox.Show(null, "Question", "Go on?", null, MessageBoxButtons.YesNo, (s, r) => result = r.Result);
                Assert.True(Ui.WaitFor(() => result.HasValue));
            }
            Assert.Equal(DialogResult.Yes, result);
        }

        [Fact]
        public void CheckingARadioNodeUnchecksItsSiblingsAndChecksItsParent()
        {
            using (var tree = new IntelligentTreeView())
            {
                var parent = new IntelligentTreeNode("layers", 0, 0, IntelligentTreeNode.NodeType.CheckBox);
                var first = new IntelligentTreeNode("first", 0, 0, IntelligentTreeNode.NodeType.RadioButton, null, true);
                var second = new IntelligentTreeNode("second", 0, 0, IntelligentTreeNode.NodeType.RadioButton);
                parent.Nodes.Add(first);
                parent.Nodes.Add(second);
                tree.Nodes.Add(parent);
                int iAfterCheck = 0;
                tree.AfterCheck += delegate { iAfterCheck++; };

                second.Checked = true;
                Assert.True(second.Checked);
                Assert.False(first.Checked);
                Assert.True(parent.Checked);
                // State image 3 marks a checked radio; the next test shows 2 for an unchecked one.
                Assert.Equal(3, second.StateImageIndex);
                // One AfterCheck event is raised for each of the three nodes that changed: second,
                // first and parent.
                Assert.Equal(3, iAfterCheck);

                // A radio button is not turned off by itself.
                second.Checked = false;
                Assert.True(second.Checked);
            }
        }

        [Fact]
        public void UncheckingTheParentUnchecksItsCheckedSecondRadio()
        {
            using (var tree = new IntelligentTreeView())
            {
                var parent = new IntelligentTreeNode("layers", 0, 0, IntelligentTreeNode.NodeType.CheckBox);
                var first = new IntelligentTreeNode("first", 0, 0, IntelligentTreeNode.NodeType.RadioButton);
                var second = new IntelligentTreeNode("second", 0, 0, IntelligentTreeNode.NodeType.RadioButton);
                parent.Nodes.Add(first);
                parent.Nodes.Add(second);
                tree.Nodes.Add(parent);

                // Checking second also checks the parent, as in the test before, before the parent
                // is unchecked.
                second.Checked = true;
                parent.Checked = false;
                Assert.False(parent.Checked);
                Assert.False(second.Checked);
                // State image 2 marks the radio as unchecked again.
                Assert.Equal(2, second.StateImageIndex);
            }
        }
    }
}
