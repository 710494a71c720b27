/*
 * Records merge and check-in operations in the MergeLog and MergeLogConflict tables. A caller
 * fills MergeLogConflicts and then calls saveMergeOperation with a batch number, which getBatchId
 * can supply. saveMergeOperation writes the MergeLog row through AddMergeRecord and then its
 * conflicts through AddConflicts, and updateCheckInOperation later marks that row as checked in.
 * PendingChangesCheckIn instead writes a single row that is already checked in. Most methods catch
 * their own exceptions, show them in a message box and log them, then fall back to 0, false or no
 * change.
 */
using Cordova.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using log4net;
using System.Reflection;
using System.Windows;

namespace Cordova.UtilityClasses
{
    public class MergeLogTasks
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
        /// <summary>
        /// Holds conflicts for the next saveMergeOperation call. They must be added before that
        /// call, because AddMergeRecord sets the Conflicts flag from this list. saveMergeOperation
        /// then replaces the list with a new empty one.
        /// </summary>
        public List<MergeLogConflict> MergeLogConflicts = new List<MergeLogConflict>();
        
        /// <summary>
        /// Gets/creates a batchId for the mergelog
        /// </summary>
        /// <returns></returns>
        public int getBatchId()
        {
            // Stays 0 when the connection or query fails, so 0 signals an error to callers.
            int batchId = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(UtilityFunctions.GetConnectionString()))
                {
                    conn.Open();
                    // The next batch is one past the highest stored BatchId: with a maximum of 41
                    // the result is 42.
                    SqlCommand cmd = new SqlCommand("SELECT MAX(BatchId) FROM MergeLog", conn); 
                    object result = cmd.ExecuteScalar();
                    // MAX over an empty table yields SQL NULL, which arrives as DBNull, so the
                    // first batch is 1.
                    if (result is System.DBNull)
                    {
                        batchId = 1;
                    }
                    else
                    {
                        batchId = Convert.ToInt32(result) + 1;
                    }
                    conn.Close();
                }                
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(errMessage, "Error");
                logger.Error(errMessage, ex);
            }
            return batchId;
        }

        /// <summary>
        /// Saves merge information to MergeLog and MergeLogConflict tables
        /// </summary>
        /// <param name="sourceBranchId"></param>
        /// <param name="targetBranchId"></param>
        /// <param name="sourceChangeset"></param>
        /// <param name="batchId"></param>
        /// <param name="mergeType"></param>
        /// <returns></returns>
        public int saveMergeOperation(int sourceBranchId, int targetBranchId, int sourceChangeset, int batchId, MergeType mergeType = MergeType.Merge)
        {
            int mergeLogId = 0;
            try
            {
                // mergeLogId is assigned before AddConflicts runs. If saving the conflicts throws,
                // the MergeLog row already exists and its id is still returned.
                mergeLogId = AddMergeRecord(sourceBranchId, targetBranchId, sourceChangeset, batchId, mergeType);
                AddConflicts(mergeLogId);
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(errMessage, "Error");
                logger.Error(errMessage, ex);
            }
            finally
            {
                // Runs on success and failure alike, so conflicts from this merge never carry over
                // into the next one.
                MergeLogConflicts = new List<MergeLogConflict>();
            }
            return mergeLogId;
        }

        /// <summary>
        /// Adds record to MergeLog table
        /// called by SaveMergeOperation
        /// </summary>
        /// <param name="sourceBranchId"></param>
        /// <param name="targetBranchId"></param>
        /// <param name="sourceChangeset"></param>
        /// <param name="batchId"></param>
        /// <param name="mergeType"></param>
        /// <returns></returns>
        public int AddMergeRecord(int sourceBranchId, int targetBranchId, int sourceChangeset, int batchId, MergeType mergeType)
        {
            using (Entities ctx = new Entities())
            {
                DB.MergeLog mergeLog = new DB.MergeLog();
                mergeLog.CreatedDateTime = DateTime.Now;
                mergeLog.SourceBranchId = sourceBranchId;
                mergeLog.TargetBranchId = targetBranchId;
                mergeLog.SourceChangeset = sourceChangeset;
                mergeLog.BatchId = batchId;
                // Conflicts is left at its default when the list is empty, while Merged is set
                // true for every row written here.
                if (MergeLogConflicts.Count > 0)
                {
                    mergeLog.Conflicts = true;
                }
                mergeLog.Merged = true;
                // Stores the enum's integer value. The default argument of saveMergeOperation
                // makes this MergeType.Merge when no type is given.
                mergeLog.MergeTypeId = Convert.ToInt32(mergeType);
                ctx.MergeLogs.Add(mergeLog);
                ctx.SaveChanges();
                // The key is read after SaveChanges, so the id of the saved row is returned for
                // AddConflicts to use.
                return mergeLog.MergeLogId;
            }
        }

        /// <summary>
        /// Adds a record to the MergeLogConflict table
        /// called by SaveMergeOperation
        /// </summary>
        /// <param name="mergeLogId"></param>
        public void AddConflicts(int mergeLogId)
        {
            using (Entities ctx = new Entities())
            {
                // Each conflict gets the new row's MergeLogId, and all are saved in one
                // SaveChanges call. Exceptions are not caught here and propagate to
                // saveMergeOperation.
                foreach (MergeLogConflict mlc in this.MergeLogConflicts)
                {
                    mlc.MergeLogId = mergeLogId;
                    ctx.MergeLogConflicts.Add(mlc);
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// updates the MergeLog record at the end of the checkin process
        /// called by CheckIn
        /// </summary>
        /// <param name="mergeLogId"></param>
        /// <param name="targetChangeset"></param>
        /// <param name="comments"></param>
        /// <param name="workItemId"></param>
        public void updateCheckInOperation(int mergeLogId, int targetChangeset, string comments, int? workItemId)
        {
            try
            {
                using (Entities ctx = new Entities())
                {
                    // SingleOrDefault gives null for an unknown id, and then nothing is changed.
                    // It throws when more than one row matches, and the catch reports that.
                    DB.MergeLog mergeLogRecord = ctx.MergeLogs.SingleOrDefault(x => x.MergeLogId == mergeLogId);
                    if (mergeLogRecord != null)
                    {
                        mergeLogRecord.TargetChangeset = targetChangeset;
                        mergeLogRecord.CheckedIn = true;
                        mergeLogRecord.Comments = comments;
                        mergeLogRecord.WorkItemId = workItemId;
                        ctx.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(errMessage, "Error");
                logger.Error(errMessage, ex);
            }
        }

        /// <summary>
        /// checks to see if a record has already been checked in
        /// </summary>
        /// <param name="mergeLogId"></param>
        /// <returns></returns>
        public bool IsCheckedIn(int mergeLogId)
        {
            bool isCheckedIn = false;
            try
            {
                using (Entities ctx = new Entities())
                {

                    // false is returned both for an unknown id and after an error.
                    DB.MergeLog mergeLogRecord = ctx.MergeLogs.SingleOrDefault(x => x.MergeLogId == mergeLogId);
                    if (mergeLogRecord != null)
                    {
                        isCheckedIn = mergeLogRecord.CheckedIn;
                    }
                }
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(errMessage, "Error");
                logger.Error(errMessage, ex);
            }
            return isCheckedIn;
        }

        /// <summary>
        /// removes a record from the MergeLog table
        /// </summary>
        /// <param name="mergeLogId"></param>
        public void DeleteRecord(int mergeLogId)
        {
            using (Entities ctx = new Entities())
            {
                try
                {
                    // Attaches an object carrying only the key and removes it, so the row is
                    // deleted without being read first. If no row has that id, SaveChanges fails
                    // and the catch reports it.
                    DB.MergeLog mergeLog = new DB.MergeLog() { MergeLogId = mergeLogId };
                    ctx.MergeLogs.Attach(mergeLog);
                    ctx.MergeLogs.Remove(mergeLog);
                    ctx.SaveChanges();
                }
                catch (Exception ex)
                {
                    string errMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                    MessageBox.Show(errMessage, "Error");
                    logger.Error(errMessage, ex);
                }
            }
        }

        /// <summary>
        /// Writes one MergeLog row for checking in pending changes without a merge. Source and
        /// target branch are both BranchId, both changesets are changesetId, and the row is marked
        /// checked in at once. Returns the new id, or 0 on failure.
        /// </summary>
        public int PendingChangesCheckIn(int BranchId, int changesetId, string comments, int workItemId)
        {
            int mergeLogId = 0;
            try
            {
                using (Entities ctx = new Entities())
                {
                    DB.MergeLog mergeLogRecord = new DB.MergeLog();
                    mergeLogRecord.CreatedDateTime = DateTime.Now;
                    mergeLogRecord.SourceBranchId = BranchId;
                    mergeLogRecord.TargetBranchId = BranchId;
                    mergeLogRecord.SourceChangeset = changesetId;
                    mergeLogRecord.TargetChangeset = changesetId;
                    mergeLogRecord.CheckedIn = true;
                    mergeLogRecord.Comments = comments;
                    mergeLogRecord.WorkItemId = workItemId;
                    // getBatchId opens its own connection and handles its own errors. If it fails,
                    // its message is shown and this row is saved with BatchId 0.
                    mergeLogRecord.BatchId = getBatchId();
                    mergeLogRecord.MergeTypeId = Convert.ToInt32(MergeType.PendingChanges);
                    ctx.MergeLogs.Add(mergeLogRecord);
                    ctx.SaveChanges();
                    mergeLogId = mergeLogRecord.MergeLogId;
                }
            }
            catch (Exception ex)
            {
                string errMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(errMessage, "Error");
                logger.Error(errMessage, ex);
            }
            return mergeLogId;
        }
    }
}
