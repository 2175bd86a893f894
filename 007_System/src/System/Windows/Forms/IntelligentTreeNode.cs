using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    /// <summary>
    /// Class for performing actions associated with IntelligentTreeNode. 
    /// </summary>
    public class IntelligentTreeNode: TreeNode
    {
        bool _bIsChecked;
        /// <summary>
        /// For a clone, the node it was cloned from; this is not the tree parent.
        /// </summary>
        protected IntelligentTreeNode _parent = null;
        public readonly List<IntelligentTreeNode> _listClones = new List<IntelligentTreeNode>();

        /// <summary>
        /// Describes the valid combinations of the checkbox and it's imageindexes.
        /// None = 0
        /// CheckBox = 1
        /// RadioButton = 2
        /// </summary>
        public enum NodeType { None = 0, CheckBox = 1, RadioButton = 2, Normal = None, Standard = None, FolderNode = None, CheckNode = CheckBox, CheckBoxOnLeft = CheckBox, RadioNode = RadioButton };

        /// <summary>
        /// Gets the type of this node. Valid values are found in IntelligentTreeNode.NodeType Enum
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public NodeType Type { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IntelligentTreeNode"/> is checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if checked; otherwise, <c>false</c>.
        /// </value>
        public new bool Checked
        {
            get
            {
                return _bIsChecked;
            }
            set
            {
                // Setting false on a radio button is ignored; it is turned off only by its parent,
                // a checked sibling radio button or the node it was cloned from.
                UpdateCheckState(value, false, false);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntelligentTreeNode"/> class.
        /// </summary>
        /// <param name="strText">Text to be shown under this node on the tree</param>
        /// <param name="iImageIndex">Image index for when node is not selected</param>
        /// <param name="iSelectedImagedIndex">Image index for when node is selected</param>
        /// <param name="type">Defines how this node will be shown under the tree.
        /// Valid options are: CheckBox, RadioButton, None</param>
        public IntelligentTreeNode(string strText, int iImageIndex, int iSelectedImagedIndex, IntelligentTreeNode.NodeType type)
            : this(strText,iImageIndex,iSelectedImagedIndex,type,null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntelligentTreeNode"/> class.
        /// </summary>
        /// <param name="strText">Text to be shown under this node on the tree</param>
        /// <param name="iImageIndex">Image index for when node is not selected</param>
        /// <param name="iSelectedImagedIndex">Image index for when node is selected</param>
        /// <param name="type">Defines how this node will be shown under the tree.
        /// Valid options are: CheckBox, RadioButton, None</param>
        /// <param name="objTag">tag stored with this node</param>
        public IntelligentTreeNode(string strText, int iImageIndex, int iSelectedImagedIndex, IntelligentTreeNode.NodeType type, object objTag)
            : this(strText, iImageIndex, iSelectedImagedIndex, type, objTag, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntelligentTreeNode" /> class.
        /// </summary>
        /// <param name="strText">The string text.</param>
        /// <param name="iImageIndex">Index of the image.</param>
        /// <param name="iSelectedImagedIndex">Index of the selected imaged.</param>
        /// <param name="type">The type.</param>
        /// <param name="objTag">The object tag.</param>
        /// <param name="bChecked">if set to <c>true</c> [checked].</param>
        public IntelligentTreeNode(string strText, int iImageIndex, int iSelectedImagedIndex, IntelligentTreeNode.NodeType type, object objTag, bool bChecked)
            : base(strText, iImageIndex, iSelectedImagedIndex)
        {
            Type = type;
            this.Tag = objTag;
            // The hidden base flag and this node's own flag start out equal; UpdateImageIndex
            // relies on Type being set above.
            _bIsChecked = base.Checked = bChecked;
            UpdateImageIndex();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as IntelligentTreeNode);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Overflow from the multiplications wraps instead of throwing in a checked build.
            unchecked
            {
                // Hashes the same four fields Equals compares, so equal nodes hash alike; tag,
                // check state and children play no part.
                int result = Type.GetHashCode();
                result = (result * 397) ^ (Text != null ? Text.GetHashCode() : 0);
                result = (result * 397) ^ ImageIndex;
                result = (result * 397) ^ SelectedImageIndex;
                return result;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="IntelligentTreeNode" />, is equal to this instance.
        /// </summary>
        /// <param name="n">The <see cref="IntelligentTreeNode" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="IntelligentTreeNode" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(IntelligentTreeNode n)
        {
            return (
                n != null &&
                Type.Equals(n.Type) &&
                String.Equals(Text, n.Text) &&
                ImageIndex == n.ImageIndex &&
                SelectedImageIndex == n.SelectedImageIndex);
        }

        /// <summary>
        /// Clone this node, used internally
        /// </summary>
        /// <returns>Clone of this node</returns>
        public override object Clone()
        {
            // The clone copies text, images, type, tag and check state, links back to this node
            // and is registered here, so a check change on either one reaches the other.
            var clone = new IntelligentTreeNode(Text, ImageIndex, SelectedImageIndex, Type, Tag, Checked) { _parent = this };
            _listClones.Add(clone);

            foreach (TreeNode childNode in Nodes)
            {
                // Children are cloned through their own Clone, so IntelligentTreeNode children
                // register their clones too.
                clone.Nodes.Add((TreeNode)childNode.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Updates the state image index based on the current
        /// Checked state.
        /// </summary>
        private void UpdateImageIndex()
        {
            try
            {
                if (Type == NodeType.None )
                {
                    StateImageIndex = -1;
                    return;
                }

                // State image layout: CheckBox uses 0 unchecked and 1 checked, RadioButton uses 2
                // and 3, and None uses -1 for no state image.
                int i = (Type == NodeType.CheckBox) ? 0 : 2;
                i += Checked ? 1 : 0;
                StateImageIndex = i;
            }
            catch (Exception)
            {
                // Any exception while setting the image is swallowed; execution stops only when a
                // debugger is attached.
                if (Diagnostics.Debugger.IsAttached)
                    Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Updates the state of the check.
        /// </summary>
        /// <param name="bState">if set to <c>true</c> [state].</param>
        /// <param name="bFromChild">if set to <c>true</c> [b from child].</param>
        /// <param name="bFromParent">if set to <c>true</c> [b from parent].</param>
        public void UpdateCheckState(bool bState, bool bFromChild, bool bFromParent)
        {
            if (_bIsChecked != bState)
            {
                //if the current node is a radiobutton, and we are turning ourselves off,
                //nothing gets updated
                if ((Type == NodeType.RadioButton && !bState) && !bFromParent)
                    return;

                // The flag is set before any propagation, so calls coming back through parents,
                // siblings or clones find the state already equal and stop at the check above.
                _bIsChecked = bState;

                //fire the before check event
                var tn = TreeView as IntelligentTreeView;
                // Events fire only when the node sits in an IntelligentTreeView; BeforeCheck
                // handlers already see the new Checked value while the state image still shows the
                // old one.
                if (tn != null)
                    tn.FireBeforeCheckEvent(this);

                UpdateImageIndex();
                
                //fire the after check event
                if (tn != null)
                    tn.FireAfterCheckEvent(this);
                

                //if the state change is from the child, we wont update the children,
                //else we would end up in an endless loop
                if (!bFromChild)
                {
                    var foundRadio = false;
                    foreach (TreeNode t in Nodes)
                    {
                        if (t is IntelligentTreeNode)
                        {
                            var child = (IntelligentTreeNode)t;
                            // When checking, only the first of consecutive radio-button children gets
                            // the state; a radio directly after another updated radio is skipped, and any
                            // other node type resets this. Example: children R1, R2, C, R3 update
                            // R1, C and R3, but not R2. When unchecking, every child gets the state.
                            if (!(child.Type == NodeType.RadioButton && foundRadio && bState))
                            {
                                child.UpdateCheckState(bState, false, true);
                                foundRadio = child.Type == NodeType.RadioButton;
                            }
                        }
                    }
                }

                //if the current node is checked, then update the parent(s).
                //NOTE: only need to update the parent if were being checked,
                //because if were being unchecked, a parent will not be unchecked.
                if (Parent != null && Parent is IntelligentTreeNode && bState)
                    ((IntelligentTreeNode)Parent).UpdateCheckState(true, true, false);


                //if the current node is a radio button, then make sure the
                //radio buttons before and after us are turned off..
                //NOTE: only need to update radio nodes if were being checked,
                //because if were being unchecked, no node would be unchecked.
                if (Type == NodeType.RadioButton && bState)
                {
                    var n = PrevNode;
                    while (n != null)
                    {
                        if (n is IntelligentTreeNode)
                        {
                            var it = (IntelligentTreeNode) n;
                            // Siblings are turned off with bFromParent set so they pass the
                            // radio-button guard; non-radio siblings are left alone.
                            if (it.Type == NodeType.RadioButton)
                                it.UpdateCheckState(false, false, true);
                        }

                        n = n.PrevNode;
                    }

                    n = NextNode;
                    while (n != null)
                    {
                        if (n is IntelligentTreeNode)
                        {
                            var it = (IntelligentTreeNode) n;
                            if (it.Type == NodeType.RadioButton)
                                it.UpdateCheckState(false, false, true);
                        }

                        n = n.NextNode;
                    }
                }

                // A clone reports to the node it was cloned from as a child would, so the source
                // does not push down to its own children; the source then updates all its clones,
                // and this one stops at the equality check.
                if (_parent != null)
                    _parent.UpdateCheckState(bState, true, false);

                foreach (var node in _listClones)
                    node.UpdateCheckState(bState, false, true);
            }
        }
    }
}
