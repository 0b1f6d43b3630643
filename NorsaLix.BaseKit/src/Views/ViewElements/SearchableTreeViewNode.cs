/*
 * Base types for searchable tree nodes. MatchingSearch is a plain auto-property that raises
 * nothing when set, so each SearchFor implementation raises its change itself. The generic class
 * exposes Content cast to T, which is null when Content is another type, and holds the SfTreeView
 * used for expanding.
 */
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;

namespace NorsaLix.BaseKit.Views.ViewElements
{
    public abstract class SearchableTreeViewNode : TreeViewNode, ISearchService
    {
        public bool MatchingSearch { get; set; }

        public void UpdateUI()
        {
            this.RaisedOnPropertyChanged("DataContent.Name");
        }

        public abstract void SearchFor(string text, object sender);
    }

    public abstract class SearchableTreeViewNode<T> : SearchableTreeViewNode where T : class
    {
        public T DataContent
        {
            get
            {
                return this.Content as T;
            }
        }

        public SfTreeView Tree { get; set; }

        /// <summary>
        /// Expands node, then its parent, and so on up to the root. Tree must be set before this is
        /// called.
        /// </summary>
        public void ExpandNodesRecursive(TreeViewNode node)
        {
            if (node != null)
            {
                this.Tree.ExpandNode(node);
                if (node.ParentNode != null)
                {
                    ExpandNodesRecursive(node.ParentNode);
                }
            }
        }
    }
}
