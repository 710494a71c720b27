/*
 * Validates a USettings object by testing each setting against the real resources it names: a SQL
 * Server connection, the Azure DevOps collection and its version control, local folders and
 * executables, and the cross-references between branches, form, report and build configurations.
 * Each Check method records a pass/fail flag for its area in the public importSettingsOptions and
 * also returns it. CheckAll runs every check in a fixed order without stopping at the first
 * failure, so all flags get filled. CheckAzureDevOpsSettings stores the VersionControlServer and
 * sets the flag that CheckProject, CheckWorkspace and CheckBranches read first, so it has to run
 * before them.
 */
using Cordova.DB;
using Cordova.UtilityClasses;
using Microsoft.IdentityModel.Tokens;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Cordova.Utility
{
    /// <summary>
    /// Check Settings for Import file validation
    /// </summary>
    public class CheckSettings
    {
        /// <summary>
        /// Source of every value checked here; the checks only read it and never write back to it.
        /// </summary>
        USettings settings;
        bool userInterface;
        /// <summary>
        /// Assigned only by CheckAzureDevOpsSettings. The later server checks use it only after
        /// seeing the AzureDevOpsSettings flag set to true, so it is never touched before a
        /// connection succeeded.
        /// </summary>
        VersionControlServer versionControlServer;
        /// <summary>
        /// Per-area results. A new instance is created in the constructor, so every flag starts
        /// false. Each Check method sets its own flag to true and then clears it on any failure, so
        /// the flags reflect the most recent run of each check.
        /// </summary>
        public UImportSettingsOptions importSettingsOptions;
        MainWindow parentWindow;

        public CheckSettings(USettings settings, bool userInterface, MainWindow parentWindow)
        {
            this.settings = settings;
            this.userInterface = userInterface;
            this.importSettingsOptions = new UImportSettingsOptions();
            this.parentWindow = parentWindow;
        }

        /// <summary>
        /// Method to check all the application settings
        /// </summary>
        /// <returns>True if all the application settings are valid; otherwise, false</returns>
        public bool CheckAll()
        {
            // Starts true and is cleared by any failing check. Every check still runs after a
            // failure because each one fills its own flag in importSettingsOptions.
            bool valid = true;
            
            if (!CheckDBSettings())
                valid = false;
            // Must come before the project, workspace and branch checks, which read the flag and
            // the version control server it produces.
            if (!CheckAzureDevOpsSettings())
                valid = false;
            if (!CheckProject())
                valid = false;
            if (!CheckWorkspace())
                valid = false;
            if (!CheckWorkingFolder())
                valid = false;
            if (!CheckPackagesFolder())
                valid = false;
            if (!CheckBuildLogFolder())
                valid = false;
            if (!CheckConflictsLogFolder())
                valid = false;
            if (!CheckTFLocation())
                valid = false;
            if (!CheckMergeToolLocation())
                valid = false;
            if (!CheckBranches())
                valid = false;
            if (!CheckFormConfiguration())
                valid = false;
            if (!CheckReportConfiguration())
                valid = false;
            if (!CheckBuildConfiguration())
                valid = false;
            return valid;
        }

        /// <summary>
        /// Method to check the SQL DB Settings
        /// </summary>
        /// <returns>True if the settings are valid; otherwise, false</returns>
        public bool CheckDBSettings()
        {
            // Optimistic start: any exception from building the string or opening the connection
            // clears the flag.
            importSettingsOptions.DBSettings = true;

            try
            {
                string connectionString = GetConnectionString();
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    // Open followed by Close only proves that the server is reachable and the
                    // login is accepted; no query is run.
                    cnn.Open();
                    cnn.Close();
                }
            }
            catch (Exception)
            {
                // An unreachable server, a rejected login or a failed password decryption is
                // reported as false rather than thrown to the caller.
                importSettingsOptions.DBSettings = false;
            }

            return importSettingsOptions.DBSettings;
        }

        /// <summary>
        /// Method to check the Azure DevOps settings
        /// </summary>
        /// <returns>True if the settings are valid; otherwise, false</returns>
        public bool CheckAzureDevOpsSettings()
        {
            importSettingsOptions.AzureDevOpsSettings = true;

            try
            {
                // A malformed URL throws here and ends up in the catch below as a false result.
                Uri tfsUri = new Uri(settings.ADOOrgURL);
                // The stored token is decrypted and passed as the password of a basic credential
                // with an empty user name.
                TfsTeamProjectCollection collection = new TfsTeamProjectCollection(tfsUri, new Microsoft.VisualStudio.Services.Common.VssBasicCredential(string.Empty, StaticMethods.DecryptString(settings.ADOPersonalAccessToken)));
                versionControlServer = collection.GetService<VersionControlServer>();

                // Reading AuthorizedIdentity makes the client contact the server, so a wrong URL
                // or token shows up here as an exception or a null identity.
                var identity = versionControlServer.AuthorizedIdentity;
                if (identity == null)
                    importSettingsOptions.AzureDevOpsSettings = false;
            }
            catch (Exception)
            {
                importSettingsOptions.AzureDevOpsSettings = false;
            }

            return importSettingsOptions.AzureDevOpsSettings;
        }

        /// <summary>
        /// Method to check the validity of the Project configured by the user
        /// </summary>
        /// <returns>True if it is valid; otherwise, false</returns>
        public bool CheckProject()
        {
            // Seeded from the Azure DevOps flag, so a failed or never-run connection check makes
            // the project invalid without any server call.
            importSettingsOptions.Project = importSettingsOptions.AzureDevOpsSettings;
            if (!importSettingsOptions.Project)
                return importSettingsOptions.Project;

            try
            {
                // Looks up the team project by its configured name; a null result or an exception
                // marks it invalid.
                var p = versionControlServer.GetTeamProject(settings.ADOProject);
                if (p == null)
                    importSettingsOptions.Project = false;
            }
            catch (Exception)
            {
                importSettingsOptions.Project = false;
            }

            return importSettingsOptions.Project;
        }

        /// <summary>
        /// Method to check the validity of the workspace configured by the user
        /// </summary>
        /// <returns>True if the workspace is valid; otherwise, false</returns>
        public bool CheckWorkspace()
        {
            // Same gating as CheckProject: with no valid connection the workspace fails at once.
            importSettingsOptions.Workspace = importSettingsOptions.AzureDevOpsSettings;
            if (!importSettingsOptions.Workspace)
                return importSettingsOptions.Workspace;

            try
            {
                // Filters by workspace name and the current machine name, with null for the owner.
                // A workspace that exists only on another computer does not count, and zero
                // matches means invalid.
                Microsoft.TeamFoundation.VersionControl.Client.Workspace[] wp = versionControlServer.QueryWorkspaces(settings.Workspace, null, Environment.MachineName);
                if (wp.Length == 0)
                    importSettingsOptions.Workspace = false;
            }
            catch (Exception)
            {
                importSettingsOptions.Workspace = false;
            }

            return importSettingsOptions.Workspace;
        }

        /// <summary>
        /// Method to check the validity of the Working folder configured by the user
        /// </summary>
        /// <returns>True if the folder is valid; otherwise, false</returns>
        public bool CheckWorkingFolder()
        {
            importSettingsOptions.WorkingFolder = true;
            // An empty path fails without touching the file system. Otherwise the directory must
            // already exist, because nothing is created here.
            if (settings.WorkingFolder == "")
            {
                importSettingsOptions.WorkingFolder = false;
                return importSettingsOptions.WorkingFolder;
            }

            DirectoryInfo dir = new DirectoryInfo(settings.WorkingFolder);
            if (!dir.Exists)
                importSettingsOptions.WorkingFolder = false;

            return importSettingsOptions.WorkingFolder;
        }

        /// <summary>
        /// Method to check the validity of the Packages folder configured by the user
        /// </summary>
        /// <returns>True if the folder is valid; otherwise, false</returns>
        public bool CheckPackagesFolder()
        {
            importSettingsOptions.PackagesFolder = true;
            // Same rule as the working folder: the path must be non-empty and the directory must
            // already exist.
            if (settings.PackagesFolder == "")
            {
                importSettingsOptions.PackagesFolder = false;
                return importSettingsOptions.PackagesFolder;
            }

            DirectoryInfo dir = new DirectoryInfo(settings.PackagesFolder);
            if (!dir.Exists)
                importSettingsOptions.PackagesFolder = false;

            return importSettingsOptions.PackagesFolder;
        }

        /// <summary>
        /// Method to check the build log folder configured by the user
        /// </summary>
        /// <returns>True if the folder is valid; otherwise, false</returns>
        public bool CheckBuildLogFolder()
        {
            importSettingsOptions.BuildLogFolder = true;
            // A null or empty path fails. Otherwise it must name an existing directory.
            if (settings.BuildLogFolder.IsNullOrEmpty())
            {
                importSettingsOptions.BuildLogFolder = false;
                return importSettingsOptions.BuildLogFolder;
            }

            DirectoryInfo dir = new DirectoryInfo(settings.BuildLogFolder);
            if (!dir.Exists)
                importSettingsOptions.BuildLogFolder = false;

            return importSettingsOptions.BuildLogFolder;
        }

        /// <summary>
        /// Method to check the merge log folder configured by the user
        /// </summary>
        /// <returns>True if the folder is valid; otherwise, false</returns>
        public bool CheckConflictsLogFolder()
        {
            importSettingsOptions.ConflictsLogFolder = true;
            // Same rule as the build log folder, applied to the conflicts log path.
            if (settings.ConflictsLogFolder.IsNullOrEmpty())
            {
                importSettingsOptions.ConflictsLogFolder = false;
                return importSettingsOptions.ConflictsLogFolder;
            }

            DirectoryInfo dir = new DirectoryInfo(settings.ConflictsLogFolder);
            if (!dir.Exists)
                importSettingsOptions.ConflictsLogFolder = false;

            return importSettingsOptions.ConflictsLogFolder;
        }

        /// <summary>
        /// Method to check the tf.exe file configured by the user
        /// </summary>
        /// <returns>True if the tf.exe file is valid; otherwise, false</returns>
        public bool CheckTFLocation()
        {
            importSettingsOptions.TFLocation = true;
            if (settings.TFLocation.IsNullOrEmpty())
            {
                importSettingsOptions.TFLocation = false;
                return importSettingsOptions.TFLocation;
            }

            // FileInfo.Exists is true only for an existing file, so a path that points to a
            // directory fails.
            FileInfo fi = new FileInfo(settings.TFLocation);
            if (!fi.Exists)
                importSettingsOptions.TFLocation = false;

            return importSettingsOptions.TFLocation;
        }

        /// <summary>
        /// Method to check the valid location of the Merge tool
        /// </summary>
        public bool CheckMergeToolLocation()
        {
            importSettingsOptions.MergeToolLocation = true;
            // Same rule as the tf.exe check: the path must be non-empty and name an existing file.
            if (settings.MergeToolLocation.IsNullOrEmpty())
            {
                importSettingsOptions.MergeToolLocation = false;
                return importSettingsOptions.MergeToolLocation;
            }

            FileInfo fi = new FileInfo(settings.MergeToolLocation);
            if (!fi.Exists)
                importSettingsOptions.MergeToolLocation = false;

            return importSettingsOptions.MergeToolLocation;
        }

        /// <summary>
        /// Method to check the branches configuration
        /// </summary>
        public bool CheckBranches()
        {
            // Starts true and any failing branch clears it, so an empty Branches list passes.
            // Every branch is checked even after one fails.
            importSettingsOptions.Branches = true;

            foreach (Branch branch in settings.Branches)
            {
                // Trim runs before the emptiness test, so a description made only of whitespace
                // counts as missing.
                if (branch.BranchDesc.Trim().IsNullOrEmpty())
                    importSettingsOptions.Branches = false;
                if (branch.Path.Trim().IsNullOrEmpty())
                    importSettingsOptions.Branches = false;
                else
                {
                    try
                    {
                        // When the Azure DevOps check failed, each branch with a path fails
                        // without a server call. GetItems with RecursionType.None returns only the
                        // item at that path, and the branch passes only if at least one returned
                        // item is a folder. A file path, a missing path or an exception fails it.
                        if (!importSettingsOptions.AzureDevOpsSettings || versionControlServer.GetItems(branch.Path.Trim(), RecursionType.None).Items.Where(item => item.ItemType == ItemType.Folder).ToArray().Length == 0)
                            importSettingsOptions.Branches = false;
                    }
                    catch (Exception)
                    {
                        importSettingsOptions.Branches = false;
                    }
                }
                // The local path is optional and is checked only when it is not blank; when given,
                // it must be an existing directory.
                if (!branch.LocalPath.Trim().IsNullOrEmpty())
                {
                    DirectoryInfo dir = new DirectoryInfo(branch.LocalPath.Trim());
                    if (!dir.Exists)
                        importSettingsOptions.Branches = false;
                }
            }
            return importSettingsOptions.Branches;
        }

        /// <summary>
        /// Method to check the form configuration
        /// </summary>
        public bool CheckFormConfiguration()
        {
            // Starts true; an empty FormConfigurations list passes. An id of 0 is treated as
            // unset.
            importSettingsOptions.FormConfiguration = true;
            
            foreach (FormConfiguration formConfiguration in settings.FormConfigurations)
            {
                if (formConfiguration.FormConfigId == 0)
                    importSettingsOptions.FormConfiguration = false;
                if (formConfiguration.SourceBranchId == 0)
                    importSettingsOptions.FormConfiguration = false;
                else
                {
                    // The source branch id must match the BranchId of some entry in
                    // settings.Branches.
                    var b = settings.Branches.Where(x => x.BranchId == formConfiguration.SourceBranchId).FirstOrDefault();
                    if (b == null)
                    {
                        importSettingsOptions.FormConfiguration = false;
                    }
                }
                // A target branch is required only when ReportTypeId is 1. Then a null or 0 target
                // fails, and a positive target must match an existing branch. For example,
                // ReportTypeId 2 with a target of 7 and no branch 7 still passes this step.
                if ((formConfiguration.TargetBranchId == 0 || formConfiguration.TargetBranchId == null) && formConfiguration.ReportTypeId == 1)
                {
                    importSettingsOptions.FormConfiguration = false;
                }
                else if (formConfiguration.ReportTypeId == 1 && formConfiguration.TargetBranchId > 0 && settings.Branches.Where(x => x.BranchId == formConfiguration.TargetBranchId).FirstOrDefault() == null)
                {
                    importSettingsOptions.FormConfiguration = false;
                }
                // The description is required; a blank one fails.
                if (formConfiguration.FormConfigDesc.Trim().IsNullOrEmpty())
                    importSettingsOptions.FormConfiguration = false;
            }
            return importSettingsOptions.FormConfiguration;
        }

        /// <summary>
        /// Method to check the report configuration
        /// </summary>
        public bool CheckReportConfiguration()
        {
            // One flag covers both the report configurations and the report tabs.
            importSettingsOptions.ReportConfiguration = true;

            foreach (ReportConfiguration reportConfiguration in settings.ReportConfigurations)
            {
                // Each report configuration needs a non-zero id and a non-blank description.
                if (reportConfiguration.ReportConfigId == 0)
                    importSettingsOptions.ReportConfiguration = false;
                if (reportConfiguration.ReportConfigDesc.Trim().IsNullOrEmpty())
                    importSettingsOptions.ReportConfiguration = false;
            }
            foreach (ReportTab reportTab in settings.ReportTabs)
            {
                // Each tab needs a non-zero id and a non-blank description, and it must point to
                // an existing report configuration and source branch.
                if (reportTab.ReportTabId == 0)
                    importSettingsOptions.ReportConfiguration = false;
                if (reportTab.ReportTabDesc.Trim().IsNullOrEmpty())
                    importSettingsOptions.ReportConfiguration = false;
                if (reportTab.ReportConfigId == 0)
                    importSettingsOptions.ReportConfiguration = false;
                else
                {
                    // The tab's report config id must match a ReportConfigId in
                    // settings.ReportConfigurations.
                    var r = settings.ReportConfigurations.Where(x => x.ReportConfigId == reportTab.ReportConfigId).FirstOrDefault();
                    if (r == null)
                    {
                        importSettingsOptions.ReportConfiguration = false;
                    }
                }
                if (reportTab.SourceBranchId == 0)
                    importSettingsOptions.ReportConfiguration = false;
                else
                {
                    // The source branch id must match a BranchId in settings.Branches.
                    var b = settings.Branches.Where(x => x.BranchId == reportTab.SourceBranchId).FirstOrDefault();
                    if (b == null)
                    {
                        importSettingsOptions.ReportConfiguration = false;
                    }
                }
                // The target rule is the same as for form configurations: it is enforced only when
                // ReportTypeId is 1.
                if ((reportTab.TargetBranchId == 0 || reportTab.TargetBranchId == null) && reportTab.ReportTypeId == 1)
                {
                    importSettingsOptions.ReportConfiguration = false;
                }
                else if (reportTab.ReportTypeId == 1 && reportTab.TargetBranchId > 0 && settings.Branches.Where(x => x.BranchId == reportTab.TargetBranchId).FirstOrDefault() == null)
                {
                    importSettingsOptions.ReportConfiguration = false;
                }
            }
            return importSettingsOptions.ReportConfiguration;
        }

        /// <summary>
        /// Method to check the build configuration
        /// </summary>
        public bool CheckBuildConfiguration()
        {
            // Starts true; each build configuration needs a non-zero id, an existing branch and a
            // description.
            importSettingsOptions.BuildConfiguration = true;

            foreach (BuildConfiguration buildConfiguration in settings.BuildConfigurations)
            {
                if (buildConfiguration.BuildConfigId == 0)
                    importSettingsOptions.BuildConfiguration = false;
                if (buildConfiguration.BranchId == 0)
                    importSettingsOptions.BuildConfiguration = false;
                else
                {
                    // The branch id must match a BranchId in settings.Branches.
                    var b = settings.Branches.Where(x => x.BranchId == buildConfiguration.BranchId).FirstOrDefault();
                    if (b == null)
                    {
                        importSettingsOptions.BuildConfiguration = false;
                    }
                }
                if (buildConfiguration.BuildConfigDesc.Trim().IsNullOrEmpty())
                    importSettingsOptions.BuildConfiguration = false;
                // The metadata path is optional and is checked only when it is not blank; when
                // given, it must be an existing directory.
                if (!buildConfiguration.MetadataPath.Trim().IsNullOrEmpty())
                {
                    DirectoryInfo dir = new DirectoryInfo(buildConfiguration.MetadataPath.Trim());
                    if (!dir.Exists)
                        importSettingsOptions.BuildConfiguration = false;
                }
            }
            return importSettingsOptions.BuildConfiguration;
        }

        /// <summary>
        /// Method to configure the SQL Connection String
        /// </summary>
        public string GetConnectionString()
        {
            // A SQLAuthentication value of 0 selects Windows integrated login, and any other value
            // selects a SQL login. The setting values are concatenated into the string unchanged.
            if (settings.SQLAuthentication == 0)
            {
                // For example, server "db1" and database "main" give
                // "Server=db1;Database=main;Trusted_Connection=True;".
                return "Server=" + settings.SQLDatabaseServer + ";Database=" + settings.SQLDatabase + ";Trusted_Connection=True;";
            }
            else
            {
                // The stored password is decrypted each time the string is built, and user name
                // and password go in as User ID and Password.
                return "Data Source=" + settings.SQLDatabaseServer + ";Initial Catalog=" + settings.SQLDatabase + ";User ID=" + settings.SQLUsername + ";Password=" + StaticMethods.DecryptString(settings.SQLPassword) + ";";
            }
        }
    }
}
