using Microsoft.TeamFoundation.VersionControl.Client;

namespace Cordova.Forms.ConflictSolver
{
    /// <summary>
    /// A conflict and the files of its versions kept in the conflicts log folder
    /// </summary>
    public class TmpFiles
    {
        /// <summary>
        /// Each file field holds one version of this conflict; the conflict itself is kept
        /// alongside.
        /// </summary>
        public Conflict conflict;
        public string sourceServerFile;
        public string targetLocalFile;
        public string resultFile;
        public string baseFile;
    }
}
