/*
 * Lists merge log rows in a grid, either all of them or only those of one batch, and offers force
 * merging and conflict viewing for the selected rows. RefreshControl loads the view rows, all
 * branches and all merge types in one context, then joins them in memory into UMergeLog items
 * bound to the grid. Force merge first gets latest on each selected target branch and stops,
 * opening a pending-changes pane, if any target has uncommitted changes. After confirmation it
 * merges, checks in and logs each changeset under a new batch id, then reloads this grid and opens
 * a new merge log pane for that batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cordova.DB;
using Cordova.UtilityClasses;
using Telerik.Windows.Controls;
using Cordova.Utility;
using Cordova.Forms.Conflicts;
using Cordova.Forms;

namespace Cordova.Controls
{
    public partial class MergeLogControl : UserControl
    {
        /// <summary>
        /// Zero means the grid shows every merge log; any other value limits it to that batch.
        /// </summary>
        private int batchId;
        private ObservableCollection<UMergeLog> uMergeLogList;
        private RadPane pane;
        private RadPaneGroup paneGroup;
        private MainWindow parentWindow;

        public MergeLogControl(int batchId, RadPane pane, RadPaneGroup paneGroup, MainWindow parentWindow)
        {
            InitializeComponent();

            this.batchId = batchId;
            this.pane = pane;
            this.paneGroup = paneGroup;
            this.parentWindow = parentWindow;

            // Extended selection lets several rows be picked for a force merge; each column binds
            // by property name to UMergeLog.
            DataGridViewColumns cols = new DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Extended);
            cols.AddSelectionCheckBoxCol();
            cols.AddROTextCol("Log id", "MergeLogId");
            cols.AddROTextCol("Batch id", "BatchId");
            cols.AddROTextCol("Created date time", "CreatedDateTime");
            cols.AddROTextCol("Source branch", "SourceBranchDesc");
            cols.AddROTextCol("Source Changeset id", "SourceChangesetId");
            cols.AddROTextCol("Target branch", "TargetBranchDesc");
            cols.AddROTextCol("Target Changeset id", "TargetChangesetId");
            cols.AddROTextCol("Comments", "ChangesetComments");
            cols.AddROTextCol("Work item id", "WorkItemId");
            cols.AddROTextCol("Work item descrtiption", "WorkItemDescription");
            cols.AddROTextCol("Merge type", "MergeType");
            cols.AddCheckBoxCol("Merged", "Merged");
            cols.AddCheckBoxCol("Checked in", "CheckedIn");
            cols.AddCheckBoxCol("Conflicts", "Conflicts");

            RefreshControl();
        }

        public void RefreshControl()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            List<MergeLogView> mergeLogs;
            List<DB.MergeType> mergeTypes;
            List<Branch> branches;

            using (Entities context = new Entities())
            {
                // Both branches sort by MergeLogId descending, so the newest log comes first.
                if (batchId == 0)
                {
                    mergeLogs = context.MergeLogViews.OrderByDescending(x => x.MergeLogId).ToList();
                }
                else
                {
                    mergeLogs = context.MergeLogViews.Where(x => x.BatchId == batchId).OrderByDescending(x => x.MergeLogId).ToList();
                }
                // Branches and merge types are loaded in full before the context is disposed, so
                // the per-row lookups below run in memory, not as queries.
                branches = context.Branches.ToList();
                mergeTypes = context.MergeTypes.ToList();
            }

            uMergeLogList = new ObservableCollection<UMergeLog>();
            foreach (MergeLogView mergeLog in mergeLogs)
            {
                UMergeLog u = new UMergeLog();
                u.MergeLogId = mergeLog.MergeLogId;
                u.CreatedDateTime = mergeLog.CreatedDateTime;
                u.BatchId = mergeLog.BatchId;
                // The branch objects are kept for the merge commands, and their descriptions are
                // copied into flat properties for the grid columns.
                u.SourceBranch = branches.Where(x => x.BranchId == mergeLog.SourceBranchId).FirstOrDefault();
                u.SourceBranchDesc = u.SourceBranch.BranchDesc;
                u.SourceChangesetId = mergeLog.SourceChangeset;
                u.TargetBranch = branches.Where(x => x.BranchId == mergeLog.TargetBranchId).FirstOrDefault();
                u.TargetBranchDesc = u.TargetBranch.BranchDesc;
                u.TargetChangesetId = mergeLog.TargetChangeset;
                u.MergeTypeId = mergeLog.MergeTypeId;
                u.MergeType = mergeTypes.Where(x => x.MergeTypeId == mergeLog.MergeTypeId).FirstOrDefault().MergeTypeDesc;
                u.Merged = mergeLog.Merged;
                u.CheckedIn = mergeLog.CheckedIn;
                u.Conflicts = mergeLog.Conflicts;
                u.ChangesetComments = mergeLog.Comments;
                u.WorkItemId = mergeLog.WorkItemId;
                u.WorkItemDescription = mergeLog.Description;
                uMergeLogList.Add(u);
            }

            grdMain.ItemsSource = uMergeLogList;
            Mouse.OverrideCursor = null;
        }

        private void cmdCopyTable_Click(object sender, RoutedEventArgs e)
        {
            CopyHTMLTablesToClipboard cb = new CopyHTMLTablesToClipboard();
            cb.CopyMergeLogInfo(grdMain);
        }

        #region Commands

        private void cmdForceMerge_Click(object sender, RoutedEventArgs e)
        {
            List<UMergeLog> selectedItems = new List<UMergeLog>();
            // The conflict list is reset before this run.
            parentWindow.MergeLogTasks.MergeLogConflicts = new List<MergeLogConflict>();

            foreach (UMergeLog t in grdMain.SelectedItems)
            {
                selectedItems.Add(t);
            }

            // Orders the selection by UMergeLog's default comparison, which sets the order in
            // which changesets are merged below.
            selectedItems.Sort();
            if (selectedItems.Count > 0)
            {
                // Every target branch is checked before any merge starts, so a single branch with
                // pending changes blocks the whole selection.
                foreach (UMergeLog mergeLog in selectedItems)
                {
                    //Get target changeset          
                    parentWindow.Tasks.GetLatest(mergeLog.TargetBranch.Path);

                    //Check if target branch has uncommitted changes
                    Microsoft.TeamFoundation.VersionControl.Client.PendingChange[] PendingChanges = parentWindow.Tasks.GetPendingChanges(mergeLog.TargetBranch.Path);

                    //If target branch has uncommitted changes immit merge process and let user handle these changes
                    if (PendingChanges.Length > 0)
                    {
                        MessageBox.Show("The target branch has items waiting to be checked in. Check in these items or undo them.");

                        // The return below ends the command entirely; the new pane in group B lets
                        // the user check in or undo those changes first.
                        RadPane pane = new RadPane();
                        pane.Header = "Pending changes";
                        Controls.PendingChanges pendingChanges = new Controls.PendingChanges(mergeLog.TargetBranch, PendingChanges, pane, parentWindow.paneGroupB, parentWindow);
                        pane.Content = pendingChanges;
                        parentWindow.paneGroupB.Items.Add(pane);                        
                        return;
                    }
                }

                if (MessageBox.Show("Are you sure you want to force merge the selected changesets?", "Force merge", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Init merge operation
                    int batchId = parentWindow.MergeLogTasks.getBatchId();

                    foreach (UMergeLog mergeLog in selectedItems)
                    {
                        // The source changeset is given as both bounds, so exactly one changeset
                        // is merged per row.
                        if (parentWindow.Tasks.MergeForce(mergeLog.SourceBranch, mergeLog.TargetBranch, mergeLog.SourceChangesetId, mergeLog.SourceChangesetId))
                        {
                            // The original comment is kept and marked as forced for the new
                            // check-in.
                            string comments = mergeLog.ChangesetComments + " (forced)";

                            //Check in merged content into target repository
                            int ChangesetId = parentWindow.Tasks.CheckIn(mergeLog.TargetBranch.Path, comments, mergeLog.WorkItemId);

                            // A changeset id above zero means the check-in produced a changeset;
                            // only then is the merge logged with type Force and updated with the
                            // new changeset, comment and work item.
                            if (ChangesetId > 0)
                            {
                                int mergeLogId = parentWindow.MergeLogTasks.saveMergeOperation(mergeLog.SourceBranch.BranchId, mergeLog.TargetBranch.BranchId, mergeLog.SourceChangesetId, batchId, MergeType.Force);
                                parentWindow.MergeLogTasks.updateCheckInOperation(mergeLogId, ChangesetId, comments, mergeLog.WorkItemId);
                            }
                        }
                        else
                        {
                            // On a failed merge all pending changes in the target are undone and
                            // the loop stops; rows merged earlier in this run stay checked in and
                            // logged, and later rows are not attempted.
                            foreach (Microsoft.TeamFoundation.VersionControl.Client.PendingChange pendingChange in parentWindow.Tasks.GetPendingChanges(mergeLog.TargetBranch.Path))
                            {
                                parentWindow.Tasks.Undo(pendingChange.LocalItem);
                            }
                            break;
                        }
                    }

                    //Refresh grid view
                    RefreshControl();

                    //Display merge log             
                    RadPane pane = new RadPane();
                    // The new pane is built with this run's batch id, so it shows only the merges
                    // just logged.
                    MergeLogControl mergeLogControl = new MergeLogControl(batchId, pane, parentWindow.paneGroupA, parentWindow);
                    pane.Content = mergeLogControl;
                    pane.Header = "Merge log";
                    parentWindow.paneGroupA.Items.Add(pane);
                }
            }
        }

        private void cmdViewConflicts_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when exactly one row is selected; with none or several the click does
            // nothing.
            if (grdMain.SelectedItems.Count == 1)
            {
                UMergeLog uMergeLog = (UMergeLog)grdMain.SelectedItems[0];

                if (uMergeLog != null)
                {
                    if (uMergeLog.Conflicts)
                    {
                        // The dialog is modal and owned by the main window, and it is given the
                        // log id and merge type id of the selected row.
                        Conflicts conflictsWindow = new Conflicts(uMergeLog.MergeLogId, uMergeLog.MergeTypeId);
                        conflictsWindow.Owner = parentWindow;
                        conflictsWindow.ShowDialog();
                    } else
                    {
                        MessageBox.Show("Operation doesn't have any conflicts.");
                    }
                }
            }
            
        }

        #endregion
    }
}
