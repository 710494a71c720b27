namespace Cordova.Utility
{
    /// <summary>
    /// Utility class used to show the conflicts of a merge log record in the UI
    /// </summary>
    public class UMergeLogConflict
    {
        /// <summary>
        /// One conflict belonging to the merge log record MergeLogId.
        /// </summary>
        public int MergeLogConflictId { get; set; }
        public int MergeLogId { get; set; }
        public int MergeTypeId { get; set; }
        public int ConflictResolutionTypeId { get; set; }
        /// <summary>
        /// Display text shown alongside ConflictResolutionTypeId.
        /// </summary>
        public string ConflictResolutionType { get; set; }
        public string FileName { get; set; }
        public string FileNameBase { get; set; }
        public string FileNameSourceServer { get; set; }
        public string FileNameTargetLocal { get; set; }
        public string FileNameResult { get; set; }
    }
}
