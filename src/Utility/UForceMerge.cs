/*
 * Holds one merge log entry for display: its id and creation time, plus the source and target
 * branch descriptions with their changeset ids and notes.
 */
using System;

namespace Cordova.Utility
{
    public class UForceMerge
    {
        public int MergeLogId { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string SourceBranchDesc { get; set; }
        public int SourceChangesetId { get; set; }
        public string TargetBranchDesc { get; set; }
        public int TargetChangesetId { get; set; }
        public int Notes { get; set; }
    }
}
