using Cordova.DB;

namespace Cordova.Utility
{
    /// <summary>
    /// Conflict parameters: Source branch and target branch
    /// </summary>
    public class ConflictParms
    {
        /// <summary>
        /// Both fields are public and stay null until the caller assigns them.
        /// </summary>
        public Branch sourceBranch;
        public Branch targetBranch;
    }
}
