/*
 * Shapes one merge log record for the UI. It carries branch descriptions, changeset ids, merge
 * type, merged, checked-in and conflict flags, and the linked work item. It also holds the source
 * and target Branch objects.
 */
using Cordova.DB;
using System;

namespace Cordova.Utility
{
    /// <summary>
    /// Utility class used to show the Merge Log in the UI
    /// </summary>
    public class UMergeLog : IComparable<UMergeLog>
    {
        public int MergeLogId { get; set; }
        public int BatchId { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string SourceBranchDesc { get; set; }
        public int SourceChangesetId { get; set; }
        public string TargetBranchDesc { get; set; }
        public int? TargetChangesetId { get; set; }
        public string MergeType { get; set; }
        public int MergeTypeId { get; set; }
        public bool Merged { get; set; }
        public bool CheckedIn { get; set; }
        public bool Conflicts { get; set; }
        public string ChangesetComments { get; set; }
        public int? WorkItemId { get; set; }
        public string WorkItemDescription { get; set; }
        public Branch SourceBranch { get; set; }
        public Branch TargetBranch { get; set; }


        /// <summary>
        /// Orders entries by MergeLogId ascending. Any instance sorts after null, which gives a
        /// positive result.
        /// </summary>
        public int CompareTo(UMergeLog uMergeLog)
        {
            if (uMergeLog == null)
                return 1;
            return MergeLogId.CompareTo(uMergeLog.MergeLogId);
        }
    }
}
