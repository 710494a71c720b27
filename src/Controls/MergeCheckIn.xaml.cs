/*
 * Steps through the selected merge candidates one changeset at a time, running each as a merge,
 * force merge or discard into the target branch and then checking it in. Each candidate takes two
 * clicks of the same button. The first click merges and records a merge-log row; the second checks
 * in the pending changes, updates that row and moves on to the next candidate. When the list runs
 * out or a merge fails, this pane is replaced by a merge-log pane for the whole batch. Unloading
 * while a logged merge is not checked in undoes its pending changes and deletes its log row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.TeamFoundation.VersionControl.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using Telerik.Windows.Controls;
using Cordova.DB;
using Cordova.Utility;
using Cordova.UtilityClasses;

namespace Cordova.Controls
{
    /// <summary>
    /// Interaction logic for MergeCheckIn.xaml
    /// </summary>
    public partial class MergeCheckIn : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Candidates in processing order; elementNum indexes the one shown, and each item's Merged
        /// flag is true between its merge and its check-in.
        /// </summary>
        private List<UMergeCandidate> uSelectedMergeCandidates;
        private int elementNum;
        private UMergeCandidate mergeCandidate;
        private bool baseless;
        private Workspace workspace;
        private Branch sourceBranch;
        private Branch targetBranch;
        private MergeCandidatesControl mergeCandidatesControl;
        private RadPane pane;
        private RadPaneGroup paneGroup;
        private MainWindow parentWindow;
        /// <summary>
        /// One batch id is taken per control, so every log row written here and the final merge-log
        /// pane share it.
        /// </summary>
        private int batchId;
        /// <summary>
        /// Log row of the most recent saved merge; it is zero until one is saved and is not reset
        /// when the next candidate is shown.
        /// </summary>
        private int mergeLogId;
        private MergeType mergeType;

        public MergeCheckIn(List<UMergeCandidate> uSelectedMergeCandidates, bool baseless, Branch sourceBranch, Branch targetBranch,
            MergeCandidatesControl mergeCandidatesControl, RadPane pane, RadPaneGroup paneGroup, MainWindow parentWindow,
            MergeType mergeType)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            this.uSelectedMergeCandidates = uSelectedMergeCandidates;
            this.baseless = baseless;
            
            workspace = this.parentWindow.Tasks.vcsWrapper.GetWorkspace();

            this.sourceBranch = sourceBranch;
            this.targetBranch = targetBranch;
            this.mergeCandidatesControl = mergeCandidatesControl;
            
            this.pane = pane;
            this.paneGroup = paneGroup;

            batchId = parentWindow.MergeLogTasks.getBatchId();

            this.mergeType = mergeType;

            // Clearing Merged on every candidate makes the first click on each one a merge, even
            // if the same objects were flagged earlier.
            elementNum = 0;
            foreach (UMergeCandidate uMergeCandidate in uSelectedMergeCandidates)
            {
                uMergeCandidate.Merged = false;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            
            switch (mergeType)
            {
                case MergeType.Merge:
                    this.pane.Header = "Merge";
                    break;

                case MergeType.Force:
                    this.pane.Header = "Force merge";
                    break;

                case MergeType.Discard:
                    this.pane.Header = "Discard";
                    break;

            }
            // Shows the first candidate; with an empty list this immediately swaps the pane for
            // the merge log.
            GetNewMergeCandidate();
            lblWorkspaceName.Content = workspace.Name;

            Mouse.OverrideCursor = null;

        }

        private void GetNewMergeCandidate()
        { 
            // An index still in range means there is another candidate to show; otherwise the
            // batch is finished.
            if (elementNum <= (uSelectedMergeCandidates.Count - 1))
            {
                Mouse.OverrideCursor = Cursors.Wait;
            
                mergeCandidate = uSelectedMergeCandidates.ElementAt(elementNum);
                switch (mergeType)
                {
                    case MergeType.Merge:
                        lblOperationType.Content = "Merge"; 
                        cmdExecute.Content = "Merge";
                        break;

                    case MergeType.Force:
                        lblOperationType.Content = "Force merge";
                        cmdExecute.Content = "Force merge";
                        break;

                    case MergeType.Discard:
                        lblOperationType.Content = "Discard";
                        cmdExecute.Content = "Discard";
                        break;

                }
                lblChangesetNumber.Content = "Changeset " + mergeCandidate.ChangesetId;
                txtComment.Text = mergeCandidate.Comments;
                // Reloads the comment and change tree from the server for this changeset, which
                // overwrites the comment just taken from the candidate.
                RefreshTreeMerge(mergeCandidate.ChangesetId);

                Mouse.OverrideCursor = null;
            }
            else
            {
                // The new pane goes into the main window's paneGroupA, and this pane is removed
                // from its own group.
                RadPane newPane = new RadPane();
                newPane.Content = new MergeLogControl(batchId, newPane, parentWindow.paneGroupA, parentWindow);
                newPane.Header = "Merge log";
                parentWindow.paneGroupA.Items.Add(newPane);
                paneGroup.Items.Remove(pane);
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void cmdExecute_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Merged false means this click performs the merge; true means the merge is already
            // pending and this click checks it in.
            if (!mergeCandidate.Merged)
            {
                // The conflict list is reset before each merge, so conflicts recorded for one
                // changeset are not carried into the next.
                parentWindow.MergeLogTasks.MergeLogConflicts = new List<MergeLogConflict>();

                MergeOptionsEx mergeOptionsEx = MergeOptionsEx.None;
                switch(mergeType)
                {
                    case MergeType.Merge:
                        mergeOptionsEx = MergeOptionsEx.None;
                        break;
                    
                    case MergeType.Force:
                        mergeOptionsEx = MergeOptionsEx.ForceMerge;
                        break;
                    
                    case MergeType.Discard:
                        mergeOptionsEx = MergeOptionsEx.AlwaysAcceptMine;
                        break;
                }

                if (baseless)
                {
                    // Baseless is added on top of the chosen option, e.g. a baseless force merge
                    // sends ForceMerge | Baseless.
                    mergeOptionsEx = mergeOptionsEx | MergeOptionsEx.Baseless;
                }

                // Start and end are the same changeset, so exactly one changeset is merged per
                // candidate.
                if (parentWindow.Tasks.Merge(sourceBranch, targetBranch, mergeCandidate.ChangesetId, 
                    mergeCandidate.ChangesetId, mergeOptionsEx))
                {
                    mergeLogId = parentWindow.MergeLogTasks.saveMergeOperation(
                        sourceBranch.BranchId, targetBranch.BranchId,
                        mergeCandidate.ChangesetId, batchId, mergeType);

                    // The candidate switches to check-in mode only when the log row is saved with
                    // a positive id; otherwise it stays in merge mode with the merge's pending
                    // changes left in the workspace.
                    if (mergeLogId > 0)
                    {
                        mergeCandidate.Merged = true;
                        lblOperationType.Content = "Check-in";
                        cmdExecute.Content = "Check-in";
                        RefreshTreeCheckIn();
                    }
                }
                else
                {
                    // After a failed merge, every pending change under the target branch path is
                    // undone, not just this merge's, and the batch ends at the merge log.
                    PendingChange[] pendingChanges = parentWindow.Tasks.GetPendingChanges(targetBranch.Path);
                    foreach (PendingChange pendingChange in pendingChanges)
                    {
                        parentWindow.Tasks.Undo(pendingChange.LocalItem);
                    }

                    Mouse.OverrideCursor = null;
                    RadPane newPane = new RadPane();
                    newPane.Content = new MergeLogControl(batchId, newPane, parentWindow.paneGroupA, parentWindow);
                    newPane.Header = "Merge log";
                    parentWindow.paneGroupA.Items.Add(newPane);
                    paneGroup.Items.Remove(pane);
                }
            }
            else
            {
                int checkInNumber;
                // Checks in using the comment as edited in the text box, linked to the candidate's
                // work item; a non-positive result leaves the candidate in check-in mode, so the
                // button can be clicked again.
                checkInNumber = parentWindow.Tasks.CheckIn(targetBranch.Path, txtComment.Text,
                    mergeCandidate.WorkItemId);

                if (checkInNumber > 0)
                {
                    parentWindow.MergeLogTasks.updateCheckInOperation(mergeLogId,
                        checkInNumber, txtComment.Text, mergeCandidate.WorkItemId);

                    // The index advances only after a successful check-in; the candidates grid is
                    // then refreshed and the same candidates are reselected.
                    elementNum++;
                    GetNewMergeCandidate();
                    mergeCandidatesControl.RefreshControl();
                    mergeCandidatesControl.ReselectRows(uSelectedMergeCandidates);
                }
 
            }
            Mouse.OverrideCursor = null;
        }

        private void RefreshTreeCheckIn()
        {
            // After a merge, the tree shows the workspace's pending changes under the target
            // branch rather than the changeset's own changes.
            PendingChange[] pendingChanges =
                parentWindow.Tasks.GetPendingChanges(targetBranch.Path);
            FileTreeView fileTreeView = new FileTreeView(ctlTree);
            fileTreeView.RefreshTreePendingChanges(pendingChanges);
        }

        private void RefreshTreeMerge(int changesetId)
        {
            Microsoft.TeamFoundation.SourceControl.WebApi.TfvcChangeset changesetInfo = 
                parentWindow.Tasks.GetChangesetInfo(changesetId);
            lblChangesetNumber.Content = "Changeset " + changesetId.ToString();
            txtComment.Text = changesetInfo.Comment;

            List<Microsoft.TeamFoundation.SourceControl.WebApi.TfvcChange> tfsChangeList =
                parentWindow.Tasks.GetChangesetChanges(changesetId);
             
            FileTreeView fileTreeView = new FileTreeView(ctlTree);
            fileTreeView.RefreshChangesetChanges(tfsChangeList);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Zero means no merge was logged by this control, so there is nothing to roll back.
            if (mergeLogId != 0)
            {
                // A logged merge that is not checked in is rolled back: pending changes under the
                // target path are undone and its log row is deleted.
                if (!parentWindow.MergeLogTasks.IsCheckedIn(mergeLogId))
                {
                    PendingChange[] pendingChanges = parentWindow.Tasks.GetPendingChanges(targetBranch.Path);
                    foreach (PendingChange pendingChange in pendingChanges)
                    {
                        parentWindow.Tasks.Undo(pendingChange.LocalItem);
                    }

                    parentWindow.MergeLogTasks.DeleteRecord(mergeLogId);
                }
            }
        }
    }
}
