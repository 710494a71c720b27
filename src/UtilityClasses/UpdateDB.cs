/*
 * Fills the Changesets, WorkItemChangesets and WorkItems tables from the version-control history
 * under the ADOProject setting's path. FullDBUpdate empties the three tables and loads from
 * changeset 0, while IncrementalDBUpdate starts after the highest stored changeset not authored
 * "TBD". Both hand over to UpdateChangesets, which saves each changeset with its links and work
 * items in its own database context. It reports progress when a BackgroundWorker is passed as
 * sender. Failures are shown in a message box and logged, not thrown.
 */
using Cordova.DB;
using log4net;
using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Cordova.UtilityClasses
{
    /// <summary>
    /// Brings the project's changesets and their work items into the Changesets, WorkItemChangesets and WorkItems tables
    /// </summary>
    public class UpdateDB
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void FullDBUpdate(object sender)
        {
            try
            {
                using (Entities db = new Entities())
                {
                    // The link rows are removed before the work items and changesets they refer
                    // to.
                    db.Database.ExecuteSqlCommand("DELETE FROM WorkItemChangesets; DELETE FROM WorkItems; DELETE FROM Changesets");
                }
                // sender becomes null when it is not a BackgroundWorker, and then no progress is
                // reported.
                UpdateChangesets(0, sender as BackgroundWorker);
            }
            catch (Exception l_exc)
            {
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        public void IncrementalDBUpdate(object sender = null)
        {
            try
            {
                int lastChangesetId;
                using (Entities db = new Entities())
                {
                    // Rows authored "TBD" are left out, so they are fetched again: with changeset
                    // 10 by a real author and 11 by "TBD", the update starts after 10 and rewrites
                    // 11. An empty table gives 0 and so a full load without the deletes.
                    lastChangesetId = db.Changesets.Where(x => x.Author != "TBD").Max(x => (int?)x.ChangesetId) ?? 0;
                }
                UpdateChangesets(lastChangesetId, sender as BackgroundWorker);
            }
            catch (Exception l_exc)
            {
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        /// <summary>
        /// Stores the changesets newer than lastChangesetId, oldest first, so that an interrupted update resumes where it stopped
        /// </summary>
        private void UpdateChangesets(int lastChangesetId, BackgroundWorker worker)
        {
            // Full recursion takes the history of every item below the project's root path.
            ItemSpec itemSpec = new ItemSpec("$/" + Properties.Settings.Default.ADOProject, RecursionType.Full);
            var changesets = new VersionControlServerWrapper().GetVersionControlServer().QueryHistory(itemSpec)
                .Where(x => x.ChangesetId > lastChangesetId).OrderBy(x => x.ChangesetId).ToList();
            int done = 0;
            foreach (var changeset in changesets)
            {
                // A fresh context per changeset keeps each save small and independent of the ones
                // before it.
                using (Entities db = new Entities())
                {
                    // Existing rows are updated in place, so a refetched changeset overwrites its
                    // stored values.
                    DB.Changeset dbChangeset = db.Changesets.Find(changeset.ChangesetId);
                    if (dbChangeset == null)
                    {
                        dbChangeset = db.Changesets.Add(new DB.Changeset { ChangesetId = changeset.ChangesetId });
                    }
                    dbChangeset.Comments = changeset.Comment;
                    dbChangeset.Author = changeset.Owner;
                    dbChangeset.CreatedDateTime = changeset.CreationDate;
                    foreach (var workItem in changeset.WorkItems)
                    {
                        int workItemId = workItem.Id, changesetId = changeset.ChangesetId;
                        if (!db.WorkItemChangesets.Any(x => x.WorkItemId == workItemId && x.ChangesetId == changesetId))
                        {
                            db.WorkItemChangesets.Add(new WorkItemChangeset { WorkItemId = workItemId, ChangesetId = changesetId });
                        }
                        DB.WorkItem dbWorkItem = db.WorkItems.Find(workItemId);
                        if (dbWorkItem == null)
                        {
                            dbWorkItem = db.WorkItems.Add(new DB.WorkItem { WorkItemId = workItemId });
                        }
                        dbWorkItem.Description = workItem.Title;
                        // A field the work item lacks, or one with no value, is stored as null.
                        dbWorkItem.AssignedTo = workItem.Fields.Contains("Assigned To") ? workItem.Fields["Assigned To"].Value?.ToString() : null;
                        dbWorkItem.SME = workItem.Fields.Contains("SME") ? workItem.Fields["SME"].Value?.ToString() : null;
                        dbWorkItem.Status = workItem.State;
                        dbWorkItem.Tags = workItem.Tags;
                    }
                    db.SaveChanges();
                }
                // Integer percent: with 3 changesets the reports are 33, 66 and 100; an empty list
                // reports nothing.
                worker?.ReportProgress(++done * 100 / changesets.Count);
            }
        }
    }
}
