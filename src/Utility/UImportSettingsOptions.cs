/*
 * Holds one pass/fail flag per settings area, which CheckSettings fills as its checks run. Every
 * flag defaults to false, so an area whose check has not run reads as invalid.
 */
namespace Cordova.Utility
{
    /// <summary>
    /// Utility class for the Import/Export options
    /// </summary>
    public class UImportSettingsOptions
    {
        public bool DBSettings { get; set; }
        /// <summary>
        /// Used by CheckProject, CheckWorkspace and CheckBranches as a gate before they call the
        /// version control server.
        /// </summary>
        public bool AzureDevOpsSettings { get; set; }
        public bool Project { get; set; }
        public bool Workspace { get; set; }
        public bool WorkingFolder { get; set; }
        public bool PackagesFolder { get; set; }
        public bool BuildLogFolder { get; set; }
        public bool ConflictsLogFolder { get; set; }
        public bool TFLocation { get; set; }
        public bool MergeTool { get; set; }
        public bool MergeToolLocation { get; set; }
        public bool Branches { get; set; }
        public bool FormConfiguration { get; set; }
        public bool ReportConfiguration { get; set; }
        public bool BuildConfiguration { get; set; }
    }
}
