/*
 * Shows the version-control history of one configured source branch in a grid, joining each
 * changeset with its linked work item from the local database, and starts follow-up actions on the
 * selected rows. RefreshControl runs from the constructor and the refresh button. It stores the
 * form configuration and source branch in fields that the other handlers read, so they rely on it
 * having run. Handlers open new panes in the main window's pane groups, open a linking dialog, or
 * copy the grid as a table. The rollback handler rolls back the selected changesets and logs each
 * successful rollback under one shared batch id before showing the merge log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Cordova.DB;
using Cordova.UtilityClasses;
using Telerik.Windows.Controls;
using Cordova.Utility;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Windows.Threading;
using Microsoft.TeamFoundation.VersionControl.Common;
using System.Collections.ObjectModel;
using Cordova.Forms;

namespace Cordova.Controls
{
    public partial class HistoryControl : UserControl, IGridControl
    {
        /// <summary>
        /// Key of the FormConfiguration row that is read again on every refresh.
        /// </summary>
        private int formConfigId;
        /// <summary>
        /// Rebuilt from scratch on each refresh and then assigned to the grid as its source.
        /// </summary>
        private ObservableCollection<UHistory> uHistoryList;
        private RadPane pane;
        private RadPaneGroup paneGroup;
        private MainWindow parentWindow;
        private FormConfiguration formConfiguration;
        /// <summary>
        /// Set by RefreshControl; the rollback and pending-changes handlers use its Path and
        /// BranchId.
        /// </summary>
        private Branch sourceBranch;

        public MainWindow ParentWindow
        {
          get
          {
            return parentWindow;
          }
        }

        public HistoryControl(int formConfigId, RadPane pane, RadPaneGroup paneGroup, MainWindow parentWindow)
        {

          // Must run first so that grdMain, lblStatusBar and the other named elements exist before
          // RefreshControl uses them.
          InitializeComponent();

          this.formConfigId = formConfigId;
          this.pane = pane;
          this.paneGroup = paneGroup;
          this.parentWindow = parentWindow;
          // Loads the data before the columns are added, so the constructor waits on the database
          // update and the history query.
          RefreshControl();


          //Add the custom columns to the Radgridview
          DataGridViewColumns dataGridCol = new DataGridViewColumns(grdMain, SelectionMode.Extended);
          // The checkbox column and SelectionMode.Extended let several rows be selected, which the
          // handlers below work on as a set.
          dataGridCol.AddSelectionCheckBoxCol();

          // The second argument is the UHistory property the column binds to, so these strings
          // must match the property names exactly.
          dataGridCol.AddROTextCol("Changeset id", "ChangesetId");
          dataGridCol.AddROTextCol("Owner", "Owner");
          dataGridCol.AddROTextCol("Created date time", "CreatedDateTime");
          dataGridCol.AddROTextCol("Changeset comments", "Comments");
          dataGridCol.AddROTextCol("Work item id", "WorkItemId");
          dataGridCol.AddROTextCol("Description", "Description");
          dataGridCol.AddROTextCol("Assigned to", "AssignedTo");
          dataGridCol.AddROTextCol("SME", "SME");
          dataGridCol.AddROTextCol("Status", "Status");
          dataGridCol.AddROTextCol("Tags", "Tags");
        }

        public void RefreshControl()
        {
          Mouse.OverrideCursor = Cursors.Wait;

          UpdateDB updateDB = new UpdateDB();
          // Brings the local database up to date before it is read, so the work item columns
          // reflect current data.
          updateDB.IncrementalDBUpdate(null);

          uHistoryList = new ObservableCollection<UHistory>();
          using (Entities ctx = new Entities())
          {
            // If no configuration matches, FirstOrDefault gives null and the following lines
            // throw; the same holds for a missing branch.
            formConfiguration = ctx.FormConfigurations.Where(x => x.FormConfigId == formConfigId).FirstOrDefault();
            sourceBranch = ctx.Branches.Where(x => x.BranchId == formConfiguration.SourceBranchId).FirstOrDefault();
            pane.Header = formConfiguration.FormConfigDesc;
            lblStatusBar.Text = $"{formConfiguration.FormConfigDesc} ({sourceBranch.Path})";

            // Produces one grid row per changeset that GetHistory returns for the branch path,
            // kept in that order.
            foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset changeset in parentWindow.Tasks.GetHistory(sourceBranch.Path))
            {
              UHistory uHistoryItem = new UHistory();
              uHistoryItem.ChangesetId = changeset.ChangesetId;
              uHistoryItem.Comments = changeset.Comment;
              uHistoryItem.Owner = changeset.Owner;
              uHistoryItem.CreatedDateTime = changeset.CreationDate;

              // Only the first link found for a changeset is used, so a changeset linked to
              // several work items shows just one of them. Rows with no link keep default work
              // item fields.
              WorkItemChangeset workItemChangeset = ctx.WorkItemChangesets.Where(x =>
                x.ChangesetId == uHistoryItem.ChangesetId).FirstOrDefault();
              if (workItemChangeset != null)
              {
                Cordova.DB.WorkItem workItem = ctx.WorkItems.Where(x => x.WorkItemId == workItemChangeset.WorkItemId).FirstOrDefault();
                if (workItem != null)
                {
                  uHistoryItem.WorkItemId = workItem.WorkItemId;
                  uHistoryItem.Description = workItem.Description;
                  uHistoryItem.AssignedTo = workItem.AssignedTo;
                  uHistoryItem.SME = workItem.SME;
                  uHistoryItem.Status = workItem.Status;
                  uHistoryItem.Tags = workItem.Tags;
                }
              }
              uHistoryList.Add(uHistoryItem);
            }
          }
          // Assigned after the loop, so the grid receives the complete collection in one step.
          grdMain.ItemsSource = uHistoryList;
          Mouse.OverrideCursor = null;
        }

        private void cmdRefresh_Click(object sender, RoutedEventArgs e)
        {
          RefreshControl();
        }

        private void cmdProperties_Click(object sender, RoutedEventArgs e)
        {
          // Only the first selected row is opened; with no selection the click does nothing.
          if (grdMain.SelectedItems.Count > 0)
          {
            UHistory history = (UHistory)grdMain.SelectedItems[0];
            RadPane pane = new RadPane();
            pane.Header = $"Changeset {history.ChangesetId.ToString()}";
            pane.Content = new ChangesetProperties(history.ChangesetId, pane,
              parentWindow.paneGroupB, parentWindow);
            parentWindow.paneGroupB.Items.Add(pane);
          }
        }

        private void CopyTable_Click(object sender, RoutedEventArgs e)
        {
          CopyHTMLTablesToClipboard convert = new CopyHTMLTablesToClipboard();
          convert.CopyChangesetWorkItemInfo(grdMain);
        }

        private void LinkChangesetToWorkItem_Click(object sender, RoutedEventArgs e)
        {
          List<UHistory> historyItems = new List<UHistory>();
          foreach (object historyItem in grdMain.SelectedItems)
          {
            UHistory history = (UHistory)historyItem;
            // Rows whose changeset id is 0 are left out; if none remain, a message is shown
            // instead of the dialog.
            if (history.ChangesetId != 0)
              historyItems.Add(history);
          }
          // Orders the rows by UHistory's own default comparison.
          historyItems.Sort();
          if (historyItems.Count > 0)
          {
            Cordova.Forms.LinkChangesetToWorkItem linkChangesetToWorkItem =
                  new Cordova.Forms.LinkChangesetToWorkItem(this, historyItems, parentWindow);
            linkChangesetToWorkItem.Owner = parentWindow;
            // Shown modally and owned by the main window; this control is passed in so the dialog
            // can refer back to it.
            linkChangesetToWorkItem.ShowDialog();
          }
          else
            MessageBox.Show("No changesets have been selected.");
        }

        private void cmdFilesInChangeset_Click(object sender, RoutedEventArgs e)
        {
          List<UHistory> historyItems = new List<UHistory>();
          foreach (object historyItem in grdMain.SelectedItems)
          {
            UHistory history = (UHistory)historyItem;
            historyItems.Add(history);
          }
          historyItems.Sort();
          var radPane = new RadPane();
          radPane.Header = "Files in changesets";
          // Unlike the other handlers, this one opens a pane even when no rows are selected.
          radPane.Content = new ChangesetFileGrid(historyItems, radPane, parentWindow.paneGroupB, parentWindow);
          parentWindow.paneGroupB.Items.Add(radPane);
        }

        private void cmdRollback_Click(object sender, RoutedEventArgs e)
        {
          List<UHistory> historyItems = new List<UHistory>();
          // Clears the conflict list before a new rollback run.
          parentWindow.MergeLogTasks.MergeLogConflicts = new List<MergeLogConflict>();
          foreach (object historyItem in grdMain.SelectedItems)
          {
            UHistory history = (UHistory)historyItem;
            historyItems.Add(history);
          }
          historyItems.Sort();
          // Reversing the default sort makes the rollbacks run in the opposite of UHistory's
          // default order.
          historyItems.Reverse();

          if (historyItems.Count > 0)
          {
            // Fetches the latest version first, then checks for pending changes. Any pending
            // change stops the rollback and opens a pane that lists them; null is passed there,
            // where the pending-changes button passes this control.
            parentWindow.Tasks.GetLatest(sourceBranch.Path);
            PendingChange[] pendingChanges = parentWindow.Tasks.GetPendingChanges(sourceBranch.Path);
            if (pendingChanges.Length > 0)
            {
              MessageBox.Show("The target branch has items waiting to be checked in. Check in these items or undo them.");
              RadPane radPane = new RadPane();
              radPane.Header = "Pending changes";
              radPane.Content = new PendingChanges(sourceBranch, pendingChanges, radPane,
                parentWindow.paneGroupB, parentWindow, null);
              parentWindow.paneGroupB.Items.Add(radPane);
            }
            else
            {
              if (MessageBox.Show("Are you sure you want to rollback the selected changeset(s)?", "Rollback", MessageBoxButton.YesNo, MessageBoxImage.Question)
                  == MessageBoxResult.Yes)
              {
                // One batch id groups every rollback of this run, so that the merge log pane can
                // show them together.
                int batchId = parentWindow.MergeLogTasks.getBatchId();
                foreach (UHistory historyItem in historyItems)
                {
                  // Rolls back a range that both starts and ends at the same changeset. A failed
                  // rollback is skipped, and a check-in that returns 0 or less writes no log
                  // entry.
                  if (parentWindow.Tasks.Rollback(historyItem.ChangesetId, historyItem.ChangesetId))
                  {
                    // For example, changeset 1234 with the comment "Fix typo" gives "ROLLBACK
                    // CS:1234 - Fix typo".
                    string comment = $"ROLLBACK CS:{historyItem.ChangesetId.ToString()} - {historyItem.Comments}";
                    int newChangesetId = parentWindow.Tasks.CheckIn(sourceBranch.Path, comment, historyItem.WorkItemId);
                    if (newChangesetId > 0)
                    {
                      // Source and target are the same branch, because a rollback stays within one
                      // branch.
                      int mergeLogId = parentWindow.MergeLogTasks.saveMergeOperation(sourceBranch.BranchId,
                        sourceBranch.BranchId, historyItem.ChangesetId, batchId, MergeType.Rollback);
                      parentWindow.MergeLogTasks.updateCheckInOperation(mergeLogId, newChangesetId,
                        comment, historyItem.WorkItemId);
                    }
                  }
                }
                // Reloads the history so that the new rollback changesets appear. The merge log
                // opens in paneGroupA, while the other panes here go to paneGroupB.
                RefreshControl();
                RadPane tabMergeLogResults = new RadPane();
                tabMergeLogResults.Content = new MergeLogControl(batchId, tabMergeLogResults, parentWindow.paneGroupA, parentWindow);
                tabMergeLogResults.Header = "Merge log";
                parentWindow.paneGroupA.Items.Add(tabMergeLogResults);
              }
            }
          }
        }

        private void cmdPendingChanges_Click(object sender, RoutedEventArgs e)
        {
          // Unlike the rollback handler, this reads pending changes without getting the latest
          // version first.
          PendingChange[] pendingChanges = parentWindow.Tasks.GetPendingChanges(sourceBranch.Path);
          if (pendingChanges.Length > 0)
          {
            RadPane radPane = new RadPane();
            radPane.Header = "Pending changes";
            radPane.Content = new PendingChanges(sourceBranch, pendingChanges, radPane,
              parentWindow.paneGroupB, parentWindow, this);
            parentWindow.paneGroupB.Items.Add(radPane);
          }
          else
            MessageBox.Show("No pending changes", "Warning");
        }
    }
}
