/*
 * Reads and changes Team Foundation Version Control (TFVC) branches for a WPF window, and records
 * changesets and work-item links in the local `Entities` database. Server calls go through two
 * wrappers. `vcsWrapper` supplies the client object model (server, workspace and work-item store).
 * `vssConnection` supplies the REST clients (TFVC and work items), whose async calls are waited on
 * with `.Result`. Nearly every public method follows one pattern: set a wait cursor, make the
 * call, clear the cursor, and on any exception show a message box, log the error and return
 * whatever the result variable holds (usually null, false or 0). Merge, get-latest and check-in
 * repeat their server call until it succeeds or a `ConflictSolver` dialog ends the loop. A
 * file-type rule list built in the constructor labels the files found in changesets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cordova.Forms.ConflictSolver;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System.Reflection;
using Cordova.Utility;
using Cordova.DB;
using System.Windows.Threading;
using Microsoft.TeamFoundation.VersionControl.Common;

namespace Cordova.UtilityClasses
{
    public class TeamFoundationTasks
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection, so log entries carry
        /// this class's full name.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public MainWindow parentWindow;
        public VersionControlServerWrapper vcsWrapper;
        public VssConnectionWrapper vssConnection;
        /// <summary>
        /// Ordered classification rules filled by `LoadFileTypeDefs`. `GetFileType` returns the
        /// first rule that matches, so the order in which rules are added decides the result.
        /// </summary>
        private List<UFileType> fileTypesList;

        /// <summary>
        /// The rule list has to be loaded here, before any call to `GetFilesFromChangesets`.
        /// Otherwise `GetFileType` would find no rules and label every file "Unknown Type".
        /// </summary>
        public TeamFoundationTasks(MainWindow parentWindow)
        {
            this.vcsWrapper = new VersionControlServerWrapper();
            this.vssConnection = new VssConnectionWrapper();
            this.parentWindow = parentWindow;
            fileTypesList = new List<UFileType>();
            LoadFileTypeDefs();
        }

        public Item[] GetFolders(string path)
        {
            // A one-level query also returns the queried folder itself, so items whose server path
            // equals the argument are dropped. The `!=` is an exact, case-sensitive string
            // compare, so the parent is removed only when the server's spelling matches the
            // argument. Exceptions are not caught here and reach the caller.
            return vcsWrapper.GetVersionControlServer().GetItems(path, RecursionType.OneLevel).Items.Where<Item>((item) => (item.ItemType == ItemType.Folder && item.ServerItem != path)).ToArray<Item>();
        }

        public bool ValidateFolder(string path)
        {
            // With `RecursionType.None` the query returns at most the item at `path`. The method
            // answers true only when that item is a folder, and false when it is a file or the
            // result is empty. This method has no try/catch, so server errors propagate.
            if (vcsWrapper.GetVersionControlServer().GetItems(path, RecursionType.None).Items.Where<Item>((item) => (item.ItemType == ItemType.Folder)).ToArray<Item>().Length == 0)
            {
                return false;
            }
            return true;
        }

        public TeamProject[] GetProjects()
        {
            TeamProject[] retVal = null;
            try
            {
                // The wait cursor is set on the calling thread and cleared on both paths. The
                // catch block clears it before the message box so the dialog is not shown under an
                // hourglass.
                Mouse.OverrideCursor = Cursors.Wait;
                retVal = vcsWrapper.GetVersionControlServer().GetAllTeamProjects(true);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                // Message plus inner message. With no inner exception the text ends in an empty
                // suffix, e.g. "Timeout InnerException: ". Because REST calls are waited on with
                // `.Result`, their failures arrive as an AggregateException, and the inner message
                // carries the real cause.
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            // Null when the query failed; callers must check for it.
            return retVal;
        }

        public Workspace[] GetWorkspaces()
        {
            Workspace[] retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Null workspace name and owner with the local machine name, so the query is
                // narrowed only by this computer.
                retVal = vcsWrapper.GetVersionControlServer().QueryWorkspaces(null, null, Environment.MachineName);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        /// <summary>
        /// Builds a de-duplicated list of files touched by the given changesets. For each changeset
        /// it fetches the changes, skips folder items, splits each path into folder and file name,
        /// labels the file with `GetFileType`, and adds it unless `ContainsUFile` finds the same
        /// name and type already present. On an exception the collection is still returned, holding
        /// whatever was gathered before the failure.
        /// </summary>
        public ObservableCollection<UFile> GetFilesFromChangesets(List<UHistory> changesetList)
        {
            ObservableCollection<UFile> retVal = new ObservableCollection<UFile>();
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                TfvcHttpClient client = vssConnection.GetTfvcHttpClient();

                foreach (var i_changeset in changesetList)
                {
                    // Blocking wait on the REST call, with a null skip and a top of 999999. The UI
                    // thread stays occupied until every changeset has been fetched.
                    foreach (TfvcChange l_tfvcChange in client.GetChangesetChangesAsync(i_changeset.ChangesetId, null, 999999).Result)
                    {
                        if (l_tfvcChange.Item.IsFolder == false)
                        {
                            var newUFile = new UFile();
                            newUFile.FileName = GetFile(l_tfvcChange.Item.Path);
                            // Example: "$/P/Main/Metadata/AxClass/MyClass.xml" gives file name
                            // "MyClass.xml" and folder "$/P/Main/Metadata/AxClass". The path rule
                            // "/axclass/" is listed before the generic ".xml" rule, so the file
                            // type is "Class".
                            newUFile.FileType = GetFileType(GetFolder(l_tfvcChange.Item.Path), newUFile.FileName);
                            // A file changed in several changesets appears only once. The check is
                            // a linear scan, so total work grows with the square of the number of
                            // distinct files.
                            if (!ContainsUFile(retVal, newUFile))
                            {
                                retVal.Add(newUFile);
                            }
                        }
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        /// <summary>
        /// Match on file name and file type together, both trimmed and lower-cased. "A.cs " and
        /// "a.cs" with the same type count as one file. The same name with a different type counts
        /// as two files. A null name or type in either argument throws NullReferenceException.
        /// </summary>
        public bool ContainsUFile(ObservableCollection<UFile> retVal, UFile uFile)
        {
            foreach (UFile f_uFile in retVal)
            {
                if (f_uFile.FileName.ToLower().Trim() == uFile.FileName.ToLower().Trim() && f_uFile.FileType.ToLower().Trim() == uFile.FileType.ToLower().Trim())
                {
                    return true;
                }
            }
            return false;
        }

        public PendingChange[] GetPendingChanges(string branchPath)
        {
            PendingChange[] retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var workspace = vcsWrapper.GetWorkspace();
                // Full recursion, so pending changes in every subfolder under `branchPath` in the
                // wrapper's workspace are included.
                ItemSpec[] itemSpec = { new ItemSpec(branchPath, RecursionType.Full) };
                retVal = workspace.GetPendingChanges(itemSpec);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }


        /// <summary>
        /// Plain pass-through with no cursor handling or error catching.
        /// </summary>
        public Workspace GetWorkspace()
        {
            return this.vcsWrapper.GetWorkspace();
        }

        public Conflict[] GetConflicts()
        {
            Conflict[] retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var workspace = vcsWrapper.GetWorkspace();
                // An empty path array is passed together with recursion set to true.
                string[] item = new string[0];
                retVal = workspace.QueryConflicts(item, true);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        /// <summary>
        /// Resolves a conflict on the server, then appends a merge-log entry describing it. The
        /// caller must set `conflict.Resolution` before calling. The resolve runs first, so if it
        /// throws, no log entry is added.
        /// </summary>
        public void ResolveConflict(TmpFiles tmpFiles)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                vcsWrapper.GetWorkspace().ResolveConflict(tmpFiles.conflict);
                MergeLogConflict mlc = new MergeLogConflict();
                // Only three resolutions are mapped. Any other value leaves
                // `ConflictResolutionTypeId` at its default.
                switch (tmpFiles.conflict.Resolution)
                {
                    case Resolution.AcceptMerge:
                        mlc.ConflictResolutionTypeId = (int)ConflictResolutionTypes.ThreeWayMerge;
                        break;
                    case Resolution.AcceptTheirs:
                        mlc.ConflictResolutionTypeId = (int)ConflictResolutionTypes.KeepOrigin;
                        break;
                    case Resolution.AcceptYours:
                        mlc.ConflictResolutionTypeId = (int)ConflictResolutionTypes.KeepTarget;
                        break;

                }
                mlc.FileName = tmpFiles.conflict.FileName;
                mlc.FileNameSourceServer = tmpFiles.sourceServerFile;
                mlc.FileNameTargetLocal = tmpFiles.targetLocalFile;
                mlc.FileNameResult = tmpFiles.resultFile;
                mlc.FileNameBase = tmpFiles.baseFile;
                // The entry is added to the window's in-memory merge-log list. This method does
                // not save it to the database.
                parentWindow.MergeLogTasks.MergeLogConflicts.Add(mlc);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        public MergeCandidate[] GetMergeCandidates(string sourceBranchPath, string targetBranchPath)
        {
            MergeCandidate[] retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ItemSpec itemSpec = new ItemSpec(sourceBranchPath, RecursionType.Full);
                // Full recursion from the source branch against the target path. Null is returned
                // on failure.
                retVal = vcsWrapper.GetVersionControlServer().GetMergeCandidates(itemSpec, targetBranchPath);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        public List<Microsoft.TeamFoundation.VersionControl.Client.Changeset> GetHistory(string branchPath)
        {
            List<Microsoft.TeamFoundation.VersionControl.Client.Changeset> retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ItemSpec itemSpec = new ItemSpec(branchPath, RecursionType.Full);
                // `ToList` enumerates the whole history inside the try, so errors raised while
                // results are read are caught here too.
                retVal = vcsWrapper.GetVersionControlServer().QueryHistory(itemSpec).ToList();
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        /// <summary>
        /// Creates a changeset link on a work item through the REST API, then records the pair in
        /// the local database. The server update runs first. If it fails, nothing is saved locally.
        /// If the database save fails afterwards, the server link stays in place without a local
        /// row.
        /// </summary>
        public void LinkChangesetToWorkItem(int changesetId, int workItemId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                JsonPatchDocument jsonPatchDocument = new JsonPatchDocument();
                JsonPatchOperation jsonPatchOperation = new JsonPatchOperation();
                jsonPatchOperation.Operation = Operation.Add;
                // In JSON Patch a trailing "-" addresses the end of an array, so the relation is
                // appended after any existing relations.
                jsonPatchOperation.Path = "/relations/-";
                jsonPatchOperation.Value = new { rel = "ArtifactLink", url = "vstfs:///VersionControl/Changeset/" + changesetId, attributes = new { name = "Fixed in Changeset" } };

                jsonPatchDocument.Add(jsonPatchOperation);


                // Blocking wait. The returned work item is discarded, because only success or an
                // exception matters.
                _ = vssConnection.GetWorkItemTrackingHttpClient().UpdateWorkItemAsync(jsonPatchDocument, workItemId).Result;
                using (Entities entities = new Entities())
                {
                    WorkItemChangeset wic = new WorkItemChangeset
                    {
                        WorkItemId = workItemId,
                        ChangesetId = changesetId
                    };
                    entities.WorkItemChangesets.Add(wic);
                    entities.SaveChanges();
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        /// <summary>
        /// Removes the changeset's link from each work item the local database associates with it,
        /// then deletes those database rows. The local table is the only source for which work
        /// items to visit. A link created on the server without a local row is not found here.
        /// </summary>
        public void UnlinkChangesetFromAllWorkItems(int changesetId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // get the workitems, this is a list holder of our get
                List<WorkItemChangeset> list;
                WorkItemTrackingHttpClient workitemClient = vssConnection.GetWorkItemTrackingHttpClient();
                // This context is disposed before any HTTP call, so no database connection is held
                // during the loop.
                using (var dm = new Entities())
                {
                    list = dm.WorkItemChangesets.Where(x => x.ChangesetId == changesetId).ToList();
                }
                foreach (WorkItemChangeset wic in list)
                {
                    // Relations must be expanded explicitly, or the `Relations` list would not be
                    // loaded for matching.
                    Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem workItem = workitemClient.GetWorkItemAsync(wic.WorkItemId, null, null, WorkItemExpand.Relations, null).Result;
                    foreach (WorkItemRelation l_relation in workItem.Relations)
                    {
                        // The prefix and the "/id" suffix must both match. For changeset 12, a URL
                        // ending in "/112" does not end with "/12", so it is left alone.
                        if (l_relation.Rel == "ArtifactLink" && l_relation.Url.StartsWith("vstfs:///VersionControl/Changeset/") && l_relation.Url.EndsWith("/" + changesetId.ToString()))
                        {
                            // The patch path addresses the relation by its position in the list as
                            // just fetched. Each match is sent as its own update.
                            int relationPosition = workItem.Relations.IndexOf(l_relation);
                            JsonPatchDocument jsonPatchDocument = new JsonPatchDocument();
                            JsonPatchOperation jsonPatchOperation = new JsonPatchOperation();
                            jsonPatchOperation.Operation = Operation.Remove;
                            jsonPatchOperation.Path = "/relations/" + relationPosition;

                            jsonPatchDocument.Add(jsonPatchOperation);
                            _ = workitemClient.UpdateWorkItemAsync(jsonPatchDocument, wic.WorkItemId).Result;
                        }
                    }
                }

                // A fresh context re-queries and removes every local row for the changeset. This
                // runs only if all server updates succeeded, because any exception jumps to the
                // catch.
                using (var dm = new Entities())
                {
                    var itemsToRemove = dm.WorkItemChangesets.Where(x => x.ChangesetId == changesetId);
                    dm.WorkItemChangesets.RemoveRange(itemsToRemove);
                    dm.SaveChanges();
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        /// <summary>
        /// Gets the latest version of the whole branch into the workspace. If any conflicts,
        /// failures or warnings are reported, it opens a `ConflictSolver` dialog. The loop ends
        /// only when the dialog returns true. Otherwise, after the dialog closes, the get runs
        /// again.
        /// </summary>
        public void GetLatest(string branchPath)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                bool done = false;

                Workspace workspace = vcsWrapper.GetWorkspace();
                ItemSpec itemSpec = new ItemSpec(branchPath, RecursionType.Full);
                GetRequest gr = new GetRequest(itemSpec, VersionSpec.Latest);

                while (!done)
                {
                    GetStatus results = workspace.Get(gr, GetOptions.None);
                    if (results.NumConflicts == 0 && results.NumFailures == 0 && results.NumWarnings == 0)
                    {
                        done = true;
                    }
                    else
                    {
                        // The cursor is cleared while the modal dialog is open and restored after
                        // it closes, so the user is not shown a wait cursor while working in the
                        // dialog.
                        Mouse.OverrideCursor = null;
                        ConflictSolver conflictSolver = new ConflictSolver(this.parentWindow, ConflictType.GetLatest, null);
                        conflictSolver.Owner = this.parentWindow;
                        bool? result = conflictSolver.ShowDialog();
                        done = result == true;
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                Mouse.OverrideCursor = null;

            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        /// <summary>
        /// Baseless merge of the given changeset range, using the shared `Merge` logic.
        /// </summary>
        public bool MergeBaseless(Branch sourceBranch, Branch targetBranch, int changesetIdStart, int changesetIdEnd)
        {
            MergeOptionsEx mergeOptions = MergeOptionsEx.Baseless;
            return Merge(sourceBranch, targetBranch, changesetIdStart, changesetIdEnd, mergeOptions);
        }

        /// <summary>
        /// Merge with `AlwaysAcceptMine`, using the shared `Merge` logic.
        /// </summary>
        public bool MergeDiscard(Branch sourceBranch, Branch targetBranch, int changesetIdStart, int changesetIdEnd)
        {
            MergeOptionsEx mergeOptions = MergeOptionsEx.AlwaysAcceptMine;
            return Merge(sourceBranch, targetBranch, changesetIdStart, changesetIdEnd, mergeOptions);
        }

        /// <summary>
        /// Merge with `ForceMerge`, using the shared `Merge` logic.
        /// </summary>
        public bool MergeForce(Branch sourceBranch, Branch targetBranch, int changesetIdStart, int changesetIdEnd)
        {
            MergeOptionsEx mergeOptions = MergeOptionsEx.ForceMerge;
            return Merge(sourceBranch, targetBranch, changesetIdStart, changesetIdEnd, mergeOptions);
        }

        /// <summary>
        /// Merges the changeset range from the source branch path into the target branch path. It
        /// returns true only when a merge pass reports zero conflicts. When conflicts appear,
        /// `ConflictSolver` opens. If the dialog returns true, the method returns false at once. If
        /// it returns false or null, the merge runs again. Warnings and failures do not trigger the
        /// dialog, only conflicts do. Exceptions give false.
        /// </summary>
        public bool Merge (Branch sourceBranch, Branch targetBranch, int changesetIdStart, int changesetIdEnd, MergeOptionsEx mergeOptions = MergeOptionsEx.None)
        {
            bool retVal = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                ItemSpec itemSpec = new ItemSpec(sourceBranch.Path, RecursionType.Full);
                // Each id is turned into a version spec by parsing its decimal text. For example,
                // 1234 becomes "1234", a changeset version. The first element of each parsed array
                // is used.
                VersionSpec[] versionSpecS = VersionSpec.Parse(changesetIdStart.ToString(), "");
                VersionSpec[] versionSpecE = VersionSpec.Parse(changesetIdEnd.ToString(), "");

                bool retry = true;
                Workspace workspace = vcsWrapper.GetWorkspace();

                while (retry)
                {
                    GetStatus results = workspace.Merge(itemSpec, targetBranch.Path, versionSpecS[0], versionSpecE[0], LockLevel.None, mergeOptions);
                    if (results.NumConflicts == 0)
                    {
                        retry = false;
                    }
                    else
                    {
                        Mouse.OverrideCursor = null;
                        ConflictParms conflictParms = new ConflictParms
                        {
                            sourceBranch = sourceBranch,
                            targetBranch = targetBranch
                        };
                        ConflictSolver conflictSolver = new ConflictSolver(this.parentWindow, ConflictType.Merge, conflictParms);
                        conflictSolver.Owner = this.parentWindow;
                        bool? result = conflictSolver.ShowDialog();
                        if (result == true)
                        {
                            retry = false;
                            // This return skips the cursor reset below, so the cursor is cleared
                            // here.
                            Mouse.OverrideCursor = null;
                            return false;
                        }
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                Mouse.OverrideCursor = null;
                retVal = true;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        public void Undo(string path)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Undoes every pending change at and below `path` in the workspace.
                vcsWrapper.GetWorkspace().Undo(path, RecursionType.Full);
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }


        /// <summary>
        /// Rolls back the changeset range in the workspace with no locking. It returns true only if
        /// the call completed without throwing, and false otherwise.
        /// </summary>
        public bool Rollback(int changesetIdStart, int changesetIdEnd, RollbackOptions rollbackOptions = RollbackOptions.None)
        {
            bool retVal = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                VersionSpec[] versionSpecS = VersionSpec.Parse(changesetIdStart.ToString(), "");
                VersionSpec[] versionSpecE = VersionSpec.Parse(changesetIdEnd.ToString(), "");
                vcsWrapper.GetWorkspace().Rollback(versionSpecS[0], versionSpecE[0], LockLevel.None, rollbackOptions);
                retVal = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }



        /// <summary>
        /// Checks in all pending changes under the target branch with the given comment, optionally
        /// associating one work item. It then records the new changeset in the local database. It
        /// returns the changeset id, or 0 if an exception reached the outer catch before the
        /// check-in completed, or if the conflict dialog ended the loop first.
        /// </summary>
        public int CheckIn(string targetBranchPath, string comments, int? workItemId)
        {
            int retVal = 0;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                WorkspaceCheckInParameters myCheckinParameters = new WorkspaceCheckInParameters(
                    new ItemSpec[] {new ItemSpec(targetBranchPath, RecursionType.Full) }, comments);

                bool retry = true;
                Workspace workspace = vcsWrapper.GetWorkspace();
                // Comparing a nullable int lifts the operator, so a null `workItemId` gives false
                // and no work item is attached, just like 0 or a negative id.
                if (workItemId > 0)
                {
                    // Association uses the client object-model work-item store, not the REST
                    // client used by `LinkChangesetToWorkItem`.
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem = vcsWrapper.GetWorkItemStore().GetWorkItem((int)workItemId);
                    WorkItemCheckinInfo[] workItemCheckinInfo = new WorkItemCheckinInfo[1];
                    workItemCheckinInfo[0] = new WorkItemCheckinInfo(workItem, WorkItemCheckinAction.Associate);
                    myCheckinParameters.AssociatedWorkItems = workItemCheckinInfo;
                }
                while (retry)
                {
                    try
                    {
                        // The id is stored in `retVal` before the database write. If the save then
                        // throws, the outer catch shows the error and the method still returns the
                        // new changeset id, even though no local row was written.
                        retVal = workspace.CheckIn(myCheckinParameters);
                        using (var dm = new Entities())
                        {
                            var changeset = new Cordova.DB.Changeset
                            {
                                ChangesetId = retVal,
                                Comments = comments,
                                Author = "TBD",
                                CreatedDateTime = DateTime.Now
                            };
                            dm.Changesets.Add(changeset);
                            dm.SaveChanges();
                        }
                        retry = false;
                    }
                    catch (CheckinException)
                    {
                        Mouse.OverrideCursor = null;
                        ConflictSolver conflictSolver = new ConflictSolver(this.parentWindow, ConflictType.CheckIn, null);
                        conflictSolver.Owner = this.parentWindow;
                        bool? result = conflictSolver.ShowDialog();
                        // A true result stops retrying. False or null tries the check-in again.
                        retry = result != true;
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        public TfvcChangeset GetChangesetInfo(int changesetId)
        {
            TfvcChangeset retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                TfvcHttpClient client = vssConnection.GetTfvcHttpClient();
                // Blocking wait on the REST call. Null is returned on failure.
                retVal = client.GetChangesetAsync(changesetId).Result;
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        public List<TfvcChange> GetChangesetChanges(int changesetId)
        {
            List<TfvcChange> retVal = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                TfvcHttpClient client = vssConnection.GetTfvcHttpClient();
                // Same query as in `GetFilesFromChangesets`, but returns the raw change list,
                // including folder items.
                retVal = client.GetChangesetChangesAsync(changesetId, null, 999999).Result;
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
            return retVal;
        }

        /// <summary>
        /// Text after the last "/". For "$/A/b.cs", `LastIndexOf` is 3, so the result is
        /// `Substring(4, 8 - 3 - 1)`, which is "b.cs". With no "/", the index is -1 and the whole
        /// string is returned.
        /// </summary>
        private string GetFile(string path)
        {
            return path.Substring(path.LastIndexOf("/") + 1, path.Length - path.LastIndexOf("/") - 1);
        }

        /// <summary>
        /// Text before the last "/". For "$/A/b.cs" this gives "$/A". With no "/", the call becomes
        /// `Substring(0, -1)` and throws ArgumentOutOfRangeException, which
        /// `GetFilesFromChangesets` catches.
        /// </summary>
        private string GetFolder(string path)
        {
            return path.Substring(0, path.LastIndexOf("/"));
        }

        /// <summary>
        /// Rule order matters because `GetFileType` takes the first match. The specific extensions
        /// come first, with ".netmodule.xml" ahead of ".netmodule". Then come the folder-name
        /// rules. The generic ".xml" and ".txt" rules come last, so XML files under a known
        /// metadata folder get the folder's label rather than "XML File".
        /// </summary>
        private void LoadFileTypeDefs()
        {

            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".rnrproj", "X++ Visual Studio Project File");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".sln", "Visual Studio Solution File");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".csproj", "C# Visual Studio Project File");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".cs", "C# Code File");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".md", "MD File *");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".netmodule.xml", "Linker Input File *");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".netmodule", "Linker Input File *");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".pdb", "Program Database File *");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".runtime", "Runtime File *");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".xref", "Reference File *");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".dll", "Dynamic Link Library");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".config", "Config File");


            // The patterns carry a slash on each side, so "/axmenu/" cannot match inside
            // "/axmenuextension/". All patterns are lowercase to match the lower-cased path in
            // `GetFileType`.
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axaggregatecalculatedmeasuretemplate/", "Aggregate Calculated Measure Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axaggregatecalculatedmeasuretemplateotherperiod/", "Aggregate Calculated Measure Template Other Period");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axaggregatedataentity/", "Aggregate Data Entity");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axaggregatedimension/", "Aggregate Dimension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axaggregatemeasurement/", "Aggregate Measurement");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axclass/", "Class");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axcompositedataentityview/", "Composite Data Entity View");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axconfigurationkey/", "Configuration Key");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axconfigurationkeygroup/", "Configuration Key Group");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axdataentityview/", "Data Entity View");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axdataentityviewextension/", "Data Entity View Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axedt/", "Edt");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axedtextension/", "Edt Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axenum/", "Enum");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axenumextension/", "Enum Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axeventsubscription/", "Event Subscription");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axform/", "Form");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axformextension/", "Form Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axformpart/", "Form Part");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axignorediagnosticlist/", "Ignore Diagnostic List");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axinfopart/", "Info Part");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axkpi/", "KPI");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axlabelfile/", "Label File");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axlicensecode/", "License Code");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmacrodictionary/", "Macro Dictionary");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmap/", "Map");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmapextension/", "Map Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenu/", "Menu");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuextension/", "Menu Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuitemaction/", "Menu Item Action");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuitemactionextension/", "Menu Item Action Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuitemdisplay/", "Menu Item Display");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuitemdisplayextension/", "Menu Item Display Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuitemoutput/", "Menu Item Output");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axmenuitemoutputextension/", "Menu Item Output Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axpage/", "Page");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axpartcue/", "Part Cue");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axpartcuegroup/", "Part Cue Group");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axquery/", "Query");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axquerysimpleextension/", "Query Simple Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreference/", "Reference");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreport/", "Report");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportembeddedimage/", "Report Embedded Image");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportexternaldatasource/", "Report External Data Source");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportlayouttemplate/", "Report Layout Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportliststyletemplate/", "Report List Style Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportmatrixstyletemplate/", "Report Matrix Style Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportpiedoughnutchartstyletemplate/", "Report Pie Doughnut Chart Style Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreporttablestyletemplate/", "Report Table Style Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axreportxychartstyletemplate/", "Report XY Chart Style Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axresource/", "Resource");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axruleset/", "Rule Set");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecuritydirectaccesspermission/", "Security Direct Access Permission");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecurityduty/", "Security Duty");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecuritydutyextension/", "Security Duty Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecuritypolicy/", "Security Policy");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecurityprivilege/", "Security Privilege");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecurityrole/", "Security Role");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axsecurityroleextension/", "Security Role Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axservice/", "Service");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axservicegroup/", "Service Group");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axtable/", "Table");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axtablecollection/", "Table Collection");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axtableextension/", "Table Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axtile/", "Tile");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axtypeforwarderlist/", "Type Forwarder List");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axupdate/", "Update");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axview/", "View");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axviewextension/", "View Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowapproval/", "Workflow Approval");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowapprovalextension/", "Workflow Approval Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowautomatedtask/", "Workflow Automated Task");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowcategory/", "Workflow Category");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowduedatecalculationprovider/", "Workflow Due Date Calculation Provider");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowhierarchyassignmentprovider/", "Workflow Hierarchy Assignment Provider");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowparticipantassignmentprovider/", "Workflow Participant Assignment Provider");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowqueueassignmentprovider/", "Workflow Queue Assignment Provider");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowtask/", "Workflow Task");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowtaskextension/", "Workflow Task Extension");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowtemplate/", "Workflow Template");
            IncludeFileTypeDef(FileTypeDef.FilePathContains, "/axworkflowtemplateextension/", "Workflow Template Extension");



            // Fallback rules reached only when no earlier extension or folder rule matched.
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".xml", "XML File");
            IncludeFileTypeDef(FileTypeDef.FileNameEndsWith, ".txt", "Text File");
        }

        /// <summary>
        /// Appends one rule to the end of the list. Duplicates are not checked, and an earlier
        /// duplicate always wins.
        /// </summary>
        private void IncludeFileTypeDef(FileTypeDef fileTypeDef, string findString, string retVal)
        {
            var ufileType = new UFileType
            {
                FileTypeConfig = fileTypeDef,
                FileTypeFind = findString,
                FileType = retVal
            };
            fileTypesList.Add(ufileType);
        }

        /// <summary>
        /// Labels a file by scanning the rules in order. "Name ends with" rules test the
        /// lower-cased file name. "Path contains" rules test the lower-cased folder with a "/"
        /// appended, so the last folder segment can match a slash-wrapped pattern. For example,
        /// "$/P/AxClass" becomes "$/p/axclass/" and contains "/axclass/". Rules whose kind is
        /// neither of these are skipped.
        /// </summary>
        private string GetFileType(string filePath, string fileName)
        {
            string retVal = "";
            filePath = filePath.ToLower() + "/";
            fileName = fileName.ToLower();
            foreach (var f_ufileType in fileTypesList)
            {
                if (f_ufileType.FileTypeConfig == FileTypeDef.FileNameEndsWith)
                {
                    if (fileName.EndsWith(f_ufileType.FileTypeFind))
                    {
                        return f_ufileType.FileType;
                    }
                }
                else
                {
                    if (f_ufileType.FileTypeConfig == FileTypeDef.FilePathContains)
                    {
                        if (filePath.Contains(f_ufileType.FileTypeFind))
                        {
                            return f_ufileType.FileType;
                        }
                    }
                }
            }
            // The result is still empty whenever the loop finds no match, so an unmatched file is
            // always labelled "Unknown Type" and never an empty string.
            if (retVal == "")
            {
                retVal = "Unknown Type";
            }
            return retVal;
        }

    }
}
