/*
 * Shows a branch's pending changes as a file tree and lets the user check them in with a comment
 * and work item, or undo single files or whole folders. The hosting pane and its group are passed
 * in so the control can remove its own pane when nothing is left to do, and an optional grid
 * control is refreshed after a successful check-in. Right-clicking a tree item remembers it and
 * opens the context menu; the undo handler then acts on that remembered item. After any undo the
 * pending changes are fetched again and the tree is rebuilt, or the pane is closed when none
 * remain.
 */
using Cordova.DB;
using Cordova.Forms;
using Cordova.Utility;
using Cordova.UtilityClasses;
using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Cordova.Controls
{
    public partial class PendingChanges : UserControl
    {
        private RadPane pane;
        private RadPaneGroup paneGroup;
        private MainWindow parentWindow;
        private Branch branch;
        /// <summary>
        /// Replaced after each undo, so it always holds the latest list fetched for the branch.
        /// </summary>
        private PendingChange[] pendingChanges;
        /// <summary>
        /// Set on right-click and read by the undo menu handler.
        /// </summary>
        private RadTreeViewItem selectedItem;
        private IGridControl gridControl;

        /// <summary>
        /// gridControl may be null when no grid needs refreshing after a check-in.
        /// </summary>
        public PendingChanges(Branch branch, PendingChange[] pendingChanges, RadPane pane, RadPaneGroup paneGroup, MainWindow parentWindow, IGridControl gridControl = null)
        {
            InitializeComponent();

            this.pane = pane;
            this.paneGroup = paneGroup;
            this.parentWindow = parentWindow;
            this.branch = branch;
            this.pendingChanges = pendingChanges;
            this.gridControl = gridControl;
        }

        /// <summary>
        /// The tree is built on Loaded rather than in the constructor, from the array passed in.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lblRepositoryName.Content = branch.BranchDesc;
            lblStatusBar.Text = branch.BranchDesc + " (" + branch.Path + ")";

            FileTreeView fileTreeView = new FileTreeView(ctlTree);
            fileTreeView.RefreshTreePendingChanges(pendingChanges);
        }

        private void cmdCheckIn_Click(object sender, RoutedEventArgs e)
        {
            int workItemId = GetWorkItemId();
            // All pending changes under the branch path are checked in with the typed comment and
            // work item.
            int changesetId = parentWindow.Tasks.CheckIn(branch.Path, txtComment.Text, workItemId);

            // Only a positive changeset id is recorded in the merge log; the pane then closes, so
            // a failed check-in leaves it open for another try.
            if (changesetId > 0)
            {
                parentWindow.MergeLogTasks.PendingChangesCheckIn(branch.BranchId, changesetId, txtComment.Text, workItemId);

                paneGroup.Items.Remove(pane);

                if (gridControl != null)
                {
                    gridControl.RefreshControl();
                }
            }
        }

        private int GetWorkItemId()
        {
            // Any text that does not convert to an integer, such as "abc" or an empty box, falls
            // back to 0 through the caught exception.
            int workItemId = 0;
            try
            {
                workItemId = Convert.ToInt32(txtWorkItem.Text);
            }
            catch { }

            return workItemId;
        }

        private void ctlTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is RadTreeViewItem)
            {
                // This local shadows the field, and the field is set only after the menu is open.
                RadTreeViewItem selectedItem = (e.Source as RadTreeViewItem);
                ContextMenu contextMenu = this.FindResource("mnuContext") as ContextMenu;
                contextMenu.PlacementTarget = selectedItem;
                contextMenu.IsOpen = true;

                this.selectedItem = selectedItem;
            }

        }

        private void cmdSelectWorkItem_Click(object sender, RoutedEventArgs e)
        {
            // The selector starts from the work item currently typed, or 0.
            WorkItemSelector workItemSelector = new WorkItemSelector(GetWorkItemId());
            workItemSelector.Owner = parentWindow;
            if (workItemSelector.ShowDialog() == true)
            {
                if (workItemSelector.selectedItem != null)
                {
                    txtWorkItem.Text = workItemSelector.selectedItem.WorkItemId.ToString();
                    // An existing comment is never overwritten.
                    if (txtComment.Text.Length == 0)
                    {
                        // Skips the id plus three characters at the start of the description and
                        // appends " - "; for id 1234 and description "1234 - Fix login" it skips
                        // seven characters, giving "Fix login - ".
                        txtComment.Text = workItemSelector.selectedItem.ExtDescription.Substring(txtWorkItem.Text.Length + 3, workItemSelector.selectedItem.ExtDescription.Length - (txtWorkItem.Text.Length + 3)) + " - ";
                    }
                }
            }
        }

        private void mnuUndo_Click(object sender, RoutedEventArgs e)
        {
            Boolean changed = false;
            if (selectedItem != null)
            {
                //Folder selected
                if ((string)selectedItem.DefaultImageSrc == "/images/FolderClosed.png")
                {
                    ObservableCollection<UUndoPendingChanges> undoPendingChanges = new ObservableCollection<UUndoPendingChanges>();

                    //Find changed files marked for add or edit operation
                    FindChildItems(this.selectedItem, undoPendingChanges);

                    if (undoPendingChanges.Count > 0)
                    {
                        //Select files to undo
                        UndoPendingChanges undoPendingChangesWindow = new UndoPendingChanges(undoPendingChanges);
                        undoPendingChangesWindow.Owner = parentWindow;
                        if (undoPendingChangesWindow.ShowDialog() == true)
                        {
                            // Only the rows the user selected in the dialog grid are undone;
                            // closing without confirming undoes nothing.
                            foreach (UUndoPendingChanges undoPendingChange in undoPendingChangesWindow.grdMain.SelectedItems)
                            {
                                parentWindow.Tasks.Undo(undoPendingChange.Path);
                                changed = true;

                            }
                        }
                    }
                }
                else if (MessageBox.Show("Are you sure you want to undo changes to " + this.selectedItem.Header, "Undo", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    parentWindow.Tasks.Undo(this.selectedItem.FullPath);
                    changed = true;
                }

                // The tree is refreshed only when something was undone.
                if (changed)
                {
                    //Get pending changes
                    this.pendingChanges = parentWindow.Tasks.GetPendingChanges(this.branch.Path);

                    //If there still are pending changes refresh control
                    if (this.pendingChanges.Length > 0)
                    {
                        FileTreeView fileTreeView = new FileTreeView(ctlTree);
                        fileTreeView.RefreshTreePendingChanges(pendingChanges);
                    }
                    else
                    {
                        //No more changes return to parent window
                        paneGroup.Items.Remove(this.pane);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first: folder items are descended into, and every other item is
        /// added as a file path, so files in nested folders are included.
        /// </summary>
        private void FindChildItems(RadTreeViewItem parentItem, ObservableCollection<UUndoPendingChanges> treeViewItemList)
        {

            foreach (RadTreeViewItem treeViewItem in parentItem.Items)
            {
                // Folder i.e. RadTreeViewItem
                if ((string)treeViewItem.DefaultImageSrc == "/images/FolderClosed.png")
                {
                    FindChildItems(treeViewItem, treeViewItemList);
                }
                else
                {
                    // Files
                    UUndoPendingChanges ch = new UUndoPendingChanges();
                    ch.Path = treeViewItem.FullPath;
                    treeViewItemList.Add(ch);
                }
            }
        }
    }
}
