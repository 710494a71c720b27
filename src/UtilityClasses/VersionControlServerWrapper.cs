/*
 * Opens one connection to the configured Azure DevOps collection using the saved org URL and the
 * decrypted personal access token, then exposes its version control and work item services. The
 * constructor connects only when both settings are non-empty. If either is empty, or the
 * connection fails, the services stay null. GetWorkspace checks for that state and for the saved
 * workspace name, showing a message and returning null when either is missing.
 */
using log4net;
using Microsoft.IdentityModel.Tokens;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Windows;

namespace Cordova.UtilityClasses
{
    public class VersionControlServerWrapper
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const string ConnectionSettingsMessage = "Couldn't connect to the version control server. Please check the 'Org URL' and 'Personal access token' settings in the 'Azure DevOps' tab in 'General settings'";

        /// <summary>
        /// These fields stay null unless the constructor connected successfully.
        /// </summary>
        TfsTeamProjectCollection       tpc;
        VersionControlServer        versionControlServer;
        WorkItemStore               workItemStore;
        public VersionControlServerWrapper()
        {
            try 
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.ADOOrgURL) && !string.IsNullOrEmpty(Properties.Settings.Default.ADOPersonalAccessToken)) 
                {
                    // Basic authentication with an empty user name and the decrypted token as the
                    // password. The token setting is stored encrypted and is decrypted only here.
                    tpc = new TfsTeamProjectCollection(new Uri(Properties.Settings.Default.ADOOrgURL), new VssBasicCredential(string.Empty, StaticMethods.DecryptString(Properties.Settings.Default.ADOPersonalAccessToken)));
                    versionControlServer = tpc.GetService<VersionControlServer>();
                    workItemStore = tpc.GetService<WorkItemStore>();
                }
            }
            catch (Exception ex) 
            {
                logger.Error(ex.Message, ex);
                MessageBox.Show(ConnectionSettingsMessage);
            }
        }
        /// <summary>
        /// Returns null when the constructor did not connect.
        /// </summary>
        public VersionControlServer GetVersionControlServer()
        {
            return versionControlServer;
        }
        public WorkItemStore GetWorkItemStore()
        {
            return workItemStore;

        }
        public Workspace GetWorkspace() 
        {
            if (versionControlServer == null)
            {
                MessageBox.Show(ConnectionSettingsMessage);
                return null;
            }
            if (Properties.Settings.Default.Workspace.IsNullOrEmpty()) 
            {
                MessageBox.Show("Workspace hasn't been configured correctly. Please check the 'Workspace' setting in the 'Azure DevOps' tab in 'General settings'");
                return null;
            }
            // Matches workspaces by the saved name on this machine, for any owner (the null
            // argument), and returns the first match.
            Workspace[] myWorkspaces = versionControlServer.QueryWorkspaces(Properties.Settings.Default.Workspace, null, System.Environment.MachineName);
            if (myWorkspaces.Length == 0)
            {
                MessageBox.Show("Workspace hasn't been configured correctly. Please check the 'Workspace' setting in the 'Azure DevOps' tab in 'General settings'");
                return null;
            }


            return myWorkspaces[0];
        }
        
        public void Test() 
        {
        }

    }
}
