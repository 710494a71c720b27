/*
 * Holds the tool's whole configuration: SQL Server connection values, Azure DevOps URL, token,
 * project and workspace, local folders, tf.exe and merge tool paths, and the lists of branches,
 * form, report and build configurations. CheckSettings reads all of it. The lists reference each
 * other by id, and the checks expect form configs, report tabs and build configs to point at
 * BranchId values in Branches.
 */
using Cordova.DB;
using System.Collections.Generic;

namespace Cordova.Utility
{
    /// <summary>
    /// Utility class for the tool settings
    /// </summary>
    public class USettings
    {
        /// <summary>
        /// Every list starts empty rather than null, so the validation loops over them pass
        /// trivially until entries are added.
        /// </summary>
        public USettings()
        {
            Branches = new List<Branch>();
            FormConfigurations = new List<FormConfiguration>();
            ReportConfigurations = new List<ReportConfiguration>();
            ReportTabs = new List<ReportTab>();
            BuildConfigurations = new List<BuildConfiguration>();
        }

        //Database Connection
        public int SQLAuthentication { get; set; }
        public string SQLDatabaseServer { get; set; }
        public string SQLDatabase { get; set; }
        /// <summary>
        /// Used only when SQLAuthentication is non-zero.
        /// </summary>
        public string SQLUsername { get; set; }
        /// <summary>
        /// Stored encrypted and decrypted with StaticMethods.DecryptString when the connection
        /// string is built.
        /// </summary>
        public string SQLPassword { get; set; }

        //ADO connection
        public string ADOOrgURL { get; set; }
        /// <summary>
        /// Stored encrypted and decrypted when the Azure DevOps basic credential is created.
        /// </summary>
        public string ADOPersonalAccessToken { get; set; }
        public string ADOProject { get; set; }
        /// <summary>
        /// Matched by name against the workspaces on the current machine.
        /// </summary>
        public string Workspace { get; set; }

        //Cordova tool settings
        public string WorkingFolder { get; set; }
        public string PackagesFolder { get; set; }
        public string BuildLogFolder { get; set; }
        public string ConflictsLogFolder { get; set; }

        //TFS files
        public string TFLocation { get; set; }
        public int MergeTool { get; set; }
        public string MergeToolLocation { get; set; }

        //Lists
        public List<Branch> Branches { get; set; }
        public List<FormConfiguration> FormConfigurations { get; set; }
        public List<ReportConfiguration> ReportConfigurations { get; set; }
        public List<ReportTab> ReportTabs { get; set; }
        public List<BuildConfiguration> BuildConfigurations { get; set; }
    }
}
