/*
 * Tree node for a DeviceGroup that flags itself as matching when the group name contains the
 * search text, ignoring case. On a match it also expands itself and every ancestor in Tree so the
 * node is visible. Empty text or no match clears the flag. Each branch raises a MatchingSearch
 * change so bound views refresh.
 */
using System;
using NorsaLix.BaseKit.DTOs;
using Syncfusion.XForms.TreeView;

namespace NorsaLix.BaseKit.Views.ViewElements
{
    public class SearchableDeviceGroupTreeViewNode : SearchableTreeViewNode<DeviceGroup>
    {
        public SearchableDeviceGroupTreeViewNode(SfTreeView tree) : base()
        {
            this.Tree = tree;
        }

        public override void SearchFor(string text, object sender)
        {
            if (string.IsNullOrEmpty(text))
            {
                MatchingSearch = false;
                this.RaisedOnPropertyChanged("MatchingSearch");
            }
            else if (this.DataContent.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                MatchingSearch = true;
                this.RaisedOnPropertyChanged("MatchingSearch");
                ExpandNodesRecursive(this);
            }
            else
            {
                MatchingSearch = false;
                this.RaisedOnPropertyChanged("MatchingSearch");
            }
        }
    }
}
