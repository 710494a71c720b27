namespace Cordova.Utility
{
    /// <summary>
    /// Utility class for MergeCandidate so it provides UI with next display properties
    /// </summary>
    public class UMergeCandidate : UHistory
    {
        /// <summary>
        /// Ordering is inherited from UHistory, so candidates sort by ChangesetId alone and ignore
        /// this flag.
        /// </summary>
        public bool Merged { get; set; }
    }
}
