/*
 * Lists the changesets waiting to go from a configured source branch to a target branch, adds
 * details of each one's linked work item from the local database, and lets the user preview a
 * TF.exe script for the selected rows or merge, force-merge or discard them. RefreshControl loads
 * the configuration, both branches and the candidates, and rebinds the grid. Every action reads
 * the branch, baseless and description fields that RefreshControl sets. The merge buttons either
 * open a MergeCheckIn pane when Prompt is checked, or run Merge, MergeForce or MergeDiscard
 * directly. Each direct run gets latest, refuses if the target has pending changes, asks for
 * confirmation, and processes the sorted selection as one merge-log batch. It stops and undoes at
 * the first failed merge, then reloads the grid and opens the merge log.
 */
using Cordova.DB;
using Cordova.Forms;
using Cordova.Properties;
using Cordova.Utility;
using Cordova.UtilityClasses;
using log4net;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.VersionControl.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Cordova.Controls
{
    public partial class MergeCandidatesControl : UserControl, IGridControl
    {
        /// <summary>
        /// Class-wide log4net logger; in this control it records only the errors caught by
        /// ReselectRows.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key of the FormConfiguration row. It is set once in the constructor and read again on
        /// every RefreshControl.
        /// </summary>
        private int formConfigId;
        /// <summary>
        /// Both branches are loaded by RefreshControl. Their Path, LocalPath and BranchId feed the
        /// script preview, the merge calls and the merge-log entries.
        /// </summary>
        private Branch sourceBranch;
        private Branch targetBranch;
        /// <summary>
        /// Item source of grdMain. RefreshControl replaces it with a new collection each time, so
        /// row objects from an earlier load are no longer in the grid.
        /// </summary>
        private ObservableCollection<UMergeCandidate> uMergeCandidates;
        /// <summary>
        /// Pane hosting this control; RefreshControl sets its header to the configuration
        /// description.
        /// </summary>
        private RadPane pane;
        /// <summary>
        /// Preview panes open in this group, while properties, pending-change and file panes go to
        /// the main window's paneGroupB.
        /// </summary>
        private RadPaneGroup paneGroup;
        private string formConfigDesc;
        private string formConfigDescEx;
        /// <summary>
        /// Copied from the configuration. It adds /baseless to the preview script and selects
        /// MergeOptionsEx.Baseless in Merge; MergeForce and MergeDiscard do not use it.
        /// </summary>
        private bool baseless;

        private MainWindow parentWindow;
        public MainWindow ParentWindow { get { return parentWindow; } }

        /// <summary>
        /// The fields must be assigned before RefreshControl runs, because it reads formConfigId,
        /// writes pane.Header and calls parentWindow.Tasks. The grid columns are added only after
        /// the data is bound.
        /// </summary>
        public MergeCandidatesControl(int formConfigId, RadPane pane, RadPaneGroup paneGroup, MainWindow parentWindow)
        {
            InitializeComponent();
            this.formConfigId = formConfigId;
            this.pane = pane;
            this.paneGroup = paneGroup;
            this.parentWindow = parentWindow;
            RefreshControl();

            //Load columns
            DataGridViewColumns o = new DataGridViewColumns(grdMain, SelectionMode.Extended);
            // Adds the check-box column used for row selection; the grid allows extended
            // (multi-row) selection.
            o.AddSelectionCheckBoxCol();
            // The second argument of each column is a binding path that must match a
            // UMergeCandidate property name, or the column shows nothing.
            o.AddROTextCol("Changeset id", "ChangesetId");
            o.AddROTextCol("Owner", "Owner");
            o.AddROTextCol("Created date time", "CreatedDateTime");
            o.AddROTextCol("Changeset comments", "Comments");
            o.AddROTextCol("Work item id", "WorkItemId");
            o.AddROTextCol("Description", "Description");
            o.AddROTextCol("Assigned to", "AssignedTo");
            o.AddROTextCol("SME", "SME");
            o.AddROTextCol("Status", "Status");
            o.AddROTextCol("Tags", "Tags");
        }

        /// <summary>
        /// Clears any selection when the control is loaded, so the grid starts with no rows chosen.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            grdMain.SelectedItems.Clear();
        }

        /// <summary>
        /// Selects rows by ChangesetId, not by object reference, because a refresh builds new row
        /// objects. An empty list just leaves the grid unselected. Every grid row whose id matches
        /// is selected, so duplicate ids would all be selected.
        /// </summary>
        public void ReselectRows(List<UMergeCandidate> uSelectedMergeCandidates)
        {
            grdMain.SelectedItems.Clear();
            try
            {
                foreach (UMergeCandidate o in uSelectedMergeCandidates)
                {
                    foreach (UMergeCandidate m in grdMain.Items)
                    {
                        if (o.ChangesetId == m.ChangesetId)
                        {
                            grdMain.SelectedItems.Add(m);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Builds one message from the exception and its inner exception (empty text if
                // there is none), then shows it and logs it with the full exception.
                String msg = String.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(msg, "Error");
                logger.Error(msg, ex);
            }
        }

        /// <summary>
        /// Reload the datagrid control.
        /// </summary>
        public void RefreshControl()
        {
            // Shows the wait cursor while the database update and the candidate query run; it is
            // reset only at the end of the method.
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateDB u = new UpdateDB();
            // Runs before the queries below, which read the work item links from the same
            // database.
            u.IncrementalDBUpdate();

            uMergeCandidates = new ObservableCollection<UMergeCandidate>();
            using (Entities db = new Entities())
            {
                // Looks up the configuration by id; its branch ids, description and baseless flag
                // drive everything else in the refresh.
                FormConfiguration formConfiguration = db.FormConfigurations.Where(x => x.FormConfigId == formConfigId).FirstOrDefault();
                sourceBranch = db.Branches.Where(x => x.BranchId == formConfiguration.SourceBranchId).FirstOrDefault();
                targetBranch = db.Branches.Where(x => x.BranchId == formConfiguration.TargetBranchId).FirstOrDefault();
                formConfigDesc = formConfiguration.FormConfigDesc;
                // For example, description "Release" with paths A and B gives "Release (A to B)",
                // which is shown in the status bar and passed to the preview pane.
                formConfigDescEx = formConfiguration.FormConfigDesc +
                    " (" + sourceBranch.Path + " to " + targetBranch.Path + ")";
                pane.Header = formConfigDesc;
                lblStatusBar.Text = formConfigDescEx;

                baseless = formConfiguration.Baseless;

                // Asks the version-control tasks for the changesets that can still go from the
                // source path to the target path, and turns each one into a grid row.
                foreach (MergeCandidate m in parentWindow.Tasks.GetMergeCandidates(sourceBranch.Path, targetBranch.Path))
                {
                    UMergeCandidate o = new UMergeCandidate();
                    o.ChangesetId = m.Changeset.ChangesetId;
                    o.Comments = m.Changeset.Comment;
                    o.Owner = m.Changeset.Owner;
                    o.CreatedDateTime = m.Changeset.CreationDate;

                    // Only the first linked work item is used. A changeset with no link, or with a
                    // missing work item row, keeps the default work item fields.
                    WorkItemChangeset wic = db.WorkItemChangesets.Where(x => x.ChangesetId == o.ChangesetId).FirstOrDefault();
                    if (wic != null)
                    {
                        WorkItem wi = db.WorkItems.Where(x => x.WorkItemId == wic.WorkItemId).FirstOrDefault();
                        if (wi != null)
                        {
                            o.WorkItemId = wi.WorkItemId;
                            o.Description = wi.Description;
                            o.AssignedTo = wi.AssignedTo;
                            o.SME = wi.SME;
                            o.Status = wi.Status;
                            o.Tags = wi.Tags;
                        }
                    }
                    uMergeCandidates.Add(o);
                }
            }

            // Sort descending
            uMergeCandidates = new ObservableCollection<UMergeCandidate>(uMergeCandidates
                    .OrderByDescending(x => x.ChangesetId).ToList());

            grdMain.ItemsSource = uMergeCandidates;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Commits any edit still open in the grid before an action reads the selection. Any
        /// exception from the commit is ignored, so the action still goes ahead.
        /// </summary>
        private void Save()
        {
            try
            {
                grdMain.CommitEdit();
            }
            catch { }
        }

        #region Messages

        /// <summary>
        /// Builds a command script from the selected rows and shows it in a CodePreviewControl;
        /// nothing is run against version control here.
        /// </summary>
        private void cmdPreviewMergeScript_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            Save();

            List<UMergeCandidate> uSelectedMergeCandidates = new List<UMergeCandidate>();
            foreach (UMergeCandidate o in grdMain.SelectedItems)
            {
                uSelectedMergeCandidates.Add(o);
            }

            // Sort ascending
            uSelectedMergeCandidates.Sort();

            //Check if TF.exe exists
            if (String.IsNullOrEmpty(Properties.Settings.Default.TFLocation) || !new FileInfo(Properties.Settings.Default.TFLocation).Exists)
            {
                MessageBox.Show("TF.exe location hasn't been configured properly. Please check the 'Executables' tab in 'General settings'.");
                return;
            }

            // With no rows selected, the method returns without opening a pane.
            if (uSelectedMergeCandidates.Count > 0)
            {
                string sBaseless = "";
                if (baseless)
                {
                    sBaseless = " /baseless";
                }

                // The script first changes into the target branch's local folder, so the TF
                // commands that follow run inside that workspace.
                sb.AppendLine(@"cd """ + targetBranch.LocalPath + @"""");
                foreach (UMergeCandidate o in uSelectedMergeCandidates)
                {
                    // For changeset 1234 this writes "merge /recursive /version:C1234~C1234", a
                    // range that starts and ends at the same changeset, so exactly one changeset
                    // is merged per line. After each merge line comes a checkin line.
                    sb.AppendLine(@"""" + Properties.Settings.Default.TFLocation + @""" merge /recursive /version:C" + o.ChangesetId.ToString() + "~C" + o.ChangesetId.ToString() + sBaseless + @" """ + sourceBranch.Path
                    + @""" """ + targetBranch.Path + @"""");

                    // The checkin comment cannot have doublequotes, or we'll get an error 0x80133033
                    sb.AppendLine(@"""" + Properties.Settings.Default.TFLocation + @""" checkin """ + @targetBranch.LocalPath +
                        @""" /comment:""" + o.Comments.Replace(@"""", @"'") + @""" /recursive /noprompt");
                }

                // The preview opens as a new pane in this control's own pane group.
                RadPane r = new RadPane();
                r.Header = formConfigDesc;
                r.Content = new CodePreviewControl(sb.ToString(), formConfigDesc, formConfigDescEx);
                paneGroup.Items.Add(r);
            }
        }

        /// <summary>
        /// Returns true only when the target branch has no pending changes. Otherwise it shows a
        /// message, opens a pending-changes pane in paneGroupB and returns false, and every caller
        /// then stops.
        /// </summary>
        private bool CheckPendingChanges()
        {
            PendingChange[] Changes = parentWindow.Tasks.GetPendingChanges(targetBranch.Path);

            if (Changes.Length > 0)
            {
                MessageBox.Show("The target branch has items waiting to be checked in. Check in these items or undo them.");
                RadPane r = new RadPane();
                r.Header = "Pending changes";
                r.Content = new PendingChanges(targetBranch, Changes, r, parentWindow.paneGroupB, parentWindow);
                parentWindow.paneGroupB.Items.Add(r);
                return false;
            }
            else
            {
                return true;
            }
        }

        private void cmdRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshControl();
        }

        /// <summary>
        /// Only the first selected item is shown. Nothing happens when no row is selected.
        /// </summary>
        private void cmdProperties_Click(object sender, RoutedEventArgs e)
        {
            if (grdMain.SelectedItems.Count > 0)
            {
                UMergeCandidate u = grdMain.SelectedItems[0] as UMergeCandidate;
                RadPane r = new RadPane();
                r.Header = "Changeset " + u.ChangesetId.ToString();
                r.Content = new ChangesetProperties(u.ChangesetId, r, parentWindow.paneGroupB, parentWindow);
                parentWindow.paneGroupB.Items.Add(r);

            }
        }

        /// <summary>
        /// Writes the string into a MemoryStream and rewinds it to position 0, so a reader starts
        /// at the beginning. The writer is flushed but not disposed, because disposing a
        /// StreamWriter also closes the stream it wraps; the caller owns the returned stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private void CopyTable_Click(object sender, RoutedEventArgs e)
        {
            // Hands the whole grid to CopyHTMLTablesToClipboard, which reads the changeset and
            // work item data from it.
            CopyHTMLTablesToClipboard ch = new CopyHTMLTablesToClipboard();
            ch.CopyChangesetWorkItemInfo(grdMain);
        }

        private void LinkChangesetToWorkItem_Click(object sender, RoutedEventArgs e)
        {
            // Rows with ChangesetId 0 are skipped. If none remain, the user gets a message instead
            // of the dialog.
            List<UHistory> uSelectedHistory = new List<UHistory>();
            foreach (UHistory o in grdMain.SelectedItems)
            {
                if (o.ChangesetId != 0)
                {
                    uSelectedHistory.Add(o);
                }
            }
            // Sort ascending
            uSelectedHistory.Sort();

            if (uSelectedHistory.Count > 0)
            {
                Cordova.Forms.LinkChangesetToWorkItem linkChangesetToWorkItem = new Cordova.Forms.LinkChangesetToWorkItem(this, uSelectedHistory, parentWindow);
                linkChangesetToWorkItem.Owner = parentWindow;
                // Shown as a modal dialog owned by the main window, so this call blocks until the
                // dialog closes.
                linkChangesetToWorkItem.ShowDialog();
            }
            else
            {
                MessageBox.Show("No changesets have been selected.");
            }

        }

        private void cmdFilesInChangeset_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other actions, there is no empty-selection check, so the pane opens even
            // when no row is selected.
            List<UHistory> uSelectedHistory = new List<UHistory>();
            foreach (UHistory o in grdMain.SelectedItems)
            {
                uSelectedHistory.Add(o);
            }
            // Sort ascending
            uSelectedHistory.Sort();
            RadPane r = new RadPane();
            r.Header = "Files in changesets";
            r.Content = new ChangesetFileGrid(uSelectedHistory, r, parentWindow.paneGroupB, parentWindow);
            parentWindow.paneGroupB.Items.Add(r);
        }

        /// <summary>
        /// Discards each selected changeset in turn: it is merged with discard into the target
        /// branch and checked in with a "DISCARDED" comment, and each successful check-in is
        /// recorded in the merge log.
        /// </summary>
        private void MergeDiscard()
        {
            List<UHistory> uSelectedHistories = new List<UHistory>();
            // Starts a new, empty conflict list on the shared merge-log tasks before this run.
            parentWindow.MergeLogTasks.MergeLogConflicts = new List<MergeLogConflict>();
            foreach (UHistory o in grdMain.SelectedItems)
            {
                uSelectedHistories.Add(o);
            }

            // Sort ascending
            uSelectedHistories.Sort();

            if (uSelectedHistories.Count > 0)
            {
                // Gets latest on the target branch before checking for pending changes and before
                // any merge.
                parentWindow.Tasks.GetLatest(targetBranch.Path);
                if (CheckPendingChanges())
                {
                    if (MessageBox.Show("Are you sure you want to discard the selected changesets?", "Discard", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // One batch id groups every operation of this run; the merge log pane
                        // opened at the end shows that batch.
                        int batchId = parentWindow.MergeLogTasks.getBatchId();

                        foreach (UHistory i in uSelectedHistories)
                        {
                            // The same changeset id is passed as both ends of the range, so each
                            // call covers one changeset.
                            if (parentWindow.Tasks.MergeDiscard(sourceBranch, targetBranch, i.ChangesetId, i.ChangesetId))
                            {
                                // For example, changeset 1234 with comment "fix" gives "DISCARDED
                                // CS:1234 - fix".
                                string checkinComment = "DISCARDED CS:" + i.ChangesetId + " - " + i.Comments;
                                int checkinChangesetId = parentWindow.Tasks.CheckIn(targetBranch.Path, checkinComment, i.WorkItemId);
                                // A check-in id above zero counts as success. Only then are the
                                // merge operation and its check-in written to the merge log;
                                // otherwise the loop goes on to the next changeset without a log
                                // entry.
                                if (checkinChangesetId > 0)
                                {
                                    int mergelogId = parentWindow.MergeLogTasks.saveMergeOperation(sourceBranch.BranchId, targetBranch.BranchId, i.ChangesetId, batchId, MergeType.Discard);

                                    parentWindow.MergeLogTasks.updateCheckInOperation(mergelogId, checkinChangesetId, checkinComment, i.WorkItemId);
                                }
                            }
                            else
                            {
                                // On a failed merge, every pending change in the target is undone
                                // and the remaining changesets are skipped. Changesets already
                                // checked in earlier in the loop stay checked in.
                                foreach (PendingChange p in parentWindow.Tasks.GetPendingChanges(targetBranch.Path))
                                {
                                    // Undo the merge
                                    parentWindow.Tasks.Undo(p.LocalItem);
                                }
                                break;
                            }
                        }
                        // Reloads the candidates, so the changesets just processed drop out of the
                        // grid.
                        RefreshControl();

                        // Open merge log
                        RadPane r = new RadPane();
                        r.Content = new MergeLogControl(batchId, r, parentWindow.paneGroupA, parentWindow);
                        r.Header = "Merge log";
                        parentWindow.paneGroupA.Items.Add(r);

                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as MergeDiscard but calls MergeForce, appends " (forced)" to the
        /// original comment and logs MergeType.Force.
        /// </summary>
        private void MergeForce()
        {
            List<UHistory> uSelectedHistories = new List<UHistory>();
            parentWindow.MergeLogTasks.MergeLogConflicts = new List<MergeLogConflict>();
            foreach (UHistory o in grdMain.SelectedItems)
            {
                uSelectedHistories.Add(o);
            }

            // Sort ascending
            uSelectedHistories.Sort();

            if (uSelectedHistories.Count > 0)
            {
                parentWindow.Tasks.GetLatest(targetBranch.Path);
                if (CheckPendingChanges())
                {
                    if (MessageBox.Show("Are you sure you want to force merge the selected changesets?", "Force merge", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        int batchId = parentWindow.MergeLogTasks.getBatchId();

                        foreach (UHistory i in uSelectedHistories)
                        {
                            if (parentWindow.Tasks.MergeForce(sourceBranch, targetBranch, i.ChangesetId, i.ChangesetId))
                            {
                                string checkinComment = i.Comments + " (forced)";
                                int checkinChangesetId = parentWindow.Tasks.CheckIn(targetBranch.Path, checkinComment, i.WorkItemId);
                                if (checkinChangesetId > 0)
                                {
                                    int mergelogId = parentWindow.MergeLogTasks.saveMergeOperation(sourceBranch.BranchId, targetBranch.BranchId, i.ChangesetId, batchId, MergeType.Force);

                                    parentWindow.MergeLogTasks.updateCheckInOperation(mergelogId, checkinChangesetId, checkinComment, i.WorkItemId);
                                }
                            }
                            else
                            {
                                foreach (PendingChange p in parentWindow.Tasks.GetPendingChanges(targetBranch.Path))
                                {
                                    // Undo the merge
                                    parentWindow.Tasks.Undo(p.LocalItem);
                                }
                                break;
                            }
                        }

                        RefreshControl();

                        // Open merge log
                        RadPane r = new RadPane();
                        r.Content = new MergeLogControl(batchId, r, parentWindow.paneGroupA, parentWindow);
                        r.Header = "Merge log";
                        parentWindow.paneGroupA.Items.Add(r);

                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as MergeDiscard but does a normal merge, baseless when the
        /// configuration says so. It checks in with the changeset's original comment and logs
        /// MergeType.Merge.
        /// </summary>
        private void Merge()
        {
            List<UHistory> uSelectedHistories = new List<UHistory>();
            parentWindow.MergeLogTasks.MergeLogConflicts = new List<MergeLogConflict>();
            foreach (UHistory o in grdMain.SelectedItems)
            {
                uSelectedHistories.Add(o);
            }

            // Sort ascending
            uSelectedHistories.Sort();

            if (uSelectedHistories.Count > 0)
            {
                parentWindow.Tasks.GetLatest(targetBranch.Path);
                if (CheckPendingChanges())
                {
                    if (MessageBox.Show("Are you sure you want to merge the selected changesets?", "Merge", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        int batchId = parentWindow.MergeLogTasks.getBatchId();

                        foreach (UHistory i in uSelectedHistories)
                        {
                            if (parentWindow.Tasks.Merge(sourceBranch, targetBranch, i.ChangesetId, i.ChangesetId, baseless ? MergeOptionsEx.Baseless : MergeOptionsEx.None))
                            {
                                string checkinComment = i.Comments;
                                int checkinChangesetId = parentWindow.Tasks.CheckIn(targetBranch.Path, checkinComment, i.WorkItemId);
                                if (checkinChangesetId > 0)
                                {
                                    int mergelogId = parentWindow.MergeLogTasks.saveMergeOperation(sourceBranch.BranchId, targetBranch.BranchId, i.ChangesetId, batchId, MergeType.Merge);

                                    parentWindow.MergeLogTasks.updateCheckInOperation(mergelogId, checkinChangesetId, checkinComment, i.WorkItemId);
                                }
                            }
                            else
                            {
                                foreach (PendingChange p in parentWindow.Tasks.GetPendingChanges(targetBranch.Path))
                                {
                                    // Undo the merge
                                    parentWindow.Tasks.Undo(p.LocalItem);
                                }
                                break;
                            }
                        }

                        RefreshControl();

                        // Open merge log
                        RadPane r = new RadPane();
                        r.Content = new MergeLogControl(batchId, r, parentWindow.paneGroupA, parentWindow);
                        r.Header = "Merge log";
                        parentWindow.paneGroupA.Items.Add(r);

                    }
                }
            }
        }

        /// <summary>
        /// When Prompt is checked, the sorted selection goes to a MergeCheckIn pane that handles
        /// the merge, with no confirmation box and no get-latest here. Otherwise Merge runs the
        /// whole batch directly.
        /// </summary>
        private void cmdMerge_Click(object sender, RoutedEventArgs e)
        {
            Save();
            if (Prompt.IsChecked == true)
            {
                List<UMergeCandidate> uSelectedMergeCandidates = new List<UMergeCandidate>();
                foreach (UMergeCandidate o in grdMain.SelectedItems)
                {
                    uSelectedMergeCandidates.Add(o);
                }
                // Sort ascending
                uSelectedMergeCandidates.Sort();

                // Count is tested first, so with nothing selected CheckPendingChanges is not
                // called and no pending-changes pane opens.
                if (uSelectedMergeCandidates.Count > 0 && CheckPendingChanges())
                {
                    RadPane r = new RadPane();
                    r.Content = new MergeCheckIn(uSelectedMergeCandidates, baseless, sourceBranch, targetBranch, this, r, parentWindow.paneGroupB, parentWindow, MergeType.Merge);
                    parentWindow.paneGroupB.Items.Add(r);
                }
            }
            else
            {
                Merge();
            }
        }

        /// <summary>
        /// Same branching as cmdMerge_Click, passing MergeType.Discard to MergeCheckIn or calling
        /// MergeDiscard.
        /// </summary>
        private void cmdDiscard_Click(object sender, RoutedEventArgs e)
        {
            Save();
            if (Prompt.IsChecked == true)
            {
                List<UMergeCandidate> uSelectedMergeCandidates = new List<UMergeCandidate>();
                foreach (UMergeCandidate o in grdMain.SelectedItems)
                {
                    uSelectedMergeCandidates.Add(o);
                }
                // Sort ascending
                uSelectedMergeCandidates.Sort();

                if (uSelectedMergeCandidates.Count > 0 && CheckPendingChanges())
                {
                    RadPane r = new RadPane();
                    r.Content = new MergeCheckIn(uSelectedMergeCandidates, baseless, sourceBranch, targetBranch, this, r, parentWindow.paneGroupB, parentWindow, MergeType.Discard);
                    parentWindow.paneGroupB.Items.Add(r);
                }
            }
            else
            {
                MergeDiscard();
            }
        }

        /// <summary>
        /// Same branching as cmdMerge_Click, passing MergeType.Force to MergeCheckIn or calling
        /// MergeForce.
        /// </summary>
        private void cmdForceMerge_Click(object sender, RoutedEventArgs e)
        {
            Save();
            if (Prompt.IsChecked == true)
            {
                List<UMergeCandidate> uSelectedMergeCandidates = new List<UMergeCandidate>();
                foreach (UMergeCandidate o in grdMain.SelectedItems)
                {
                    uSelectedMergeCandidates.Add(o);
                }
                // Sort ascending
                uSelectedMergeCandidates.Sort();

                if (uSelectedMergeCandidates.Count > 0 && CheckPendingChanges())
                {
                    RadPane r = new RadPane();
                    r.Content = new MergeCheckIn(uSelectedMergeCandidates, baseless, sourceBranch, targetBranch, this, r, parentWindow.paneGroupB, parentWindow, MergeType.Force);
                    parentWindow.paneGroupB.Items.Add(r);
                }
            }
            else
            {
                MergeForce();
            }

        }

        #endregion

        /// <summary>
        /// Flips the Prompt check state. The three merge buttons read this state to choose between
        /// the MergeCheckIn pane and the direct batch run.
        /// </summary>
        private void Prompt_Click(object sender, RoutedEventArgs e)
        {
            Prompt.IsChecked = !Prompt.IsChecked;
        }

    }
}
