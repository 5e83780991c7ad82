/*
 * Keeps its own selection list beside TreeView's single SelectedNode and marks that list by
 * painting its nodes in the system highlight colours. Each node click either toggles one node
 * (Ctrl held with Multiselect on) or replaces the list with the clicked node, and Highlight
 * repaints whatever enters or leaves the list.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace privilix.mivonex.ui.SecureFileDialogs
{
    /// <summary>
    /// A TreeView that, with Multiselect on, keeps several nodes picked with Ctrl+click in
    /// SelectedNodes; a plain click picks one node.
    /// </summary>
    internal class MultiSelectTreeView : TreeView
    {
        private ArrayList _SelectedNodes = new ArrayList();

        public bool Multiselect { get; set; }

        public ArrayList SelectedNodes
        {
            get => _SelectedNodes;
            // Unpaints the old list before swapping it, so a caller can replace the selection
            // wholesale; value must not be null, because Highlight enumerates it.
            set
            {
                Highlight(_SelectedNodes, false);
                _SelectedNodes = value;
                Highlight(_SelectedNodes, true);
            }
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            // The base call raises NodeMouseClick first, so handlers of that event still see the
            // selection from before this click.
            base.OnNodeMouseClick(e);

            if (Multiselect && (ModifierKeys & Keys.Control) == Keys.Control)
            {
                if (_SelectedNodes.Contains(e.Node))
                {
                    _SelectedNodes.Remove(e.Node);
                    Highlight(new[] { e.Node }, false);
                }
                else
                {
                    _SelectedNodes.Add(e.Node);
                    Highlight(new[] { e.Node }, true);
                }
            }
            else
            {
                // Going through the property rather than the field unpaints the previously
                // selected nodes.
                SelectedNodes = new ArrayList { e.Node };
            }
        }

        private void Highlight(IEnumerable nodes, bool on)
        {
            foreach (TreeNode node in nodes)
            {
                // Turning highlighting off resets each node to the tree's own BackColor and
                // ForeColor, so a colour set on the node beforehand is not restored.
                node.BackColor = on ? SystemColors.Highlight : BackColor;
                node.ForeColor = on ? SystemColors.HighlightText : ForeColor;
            }
        }
    }
}
