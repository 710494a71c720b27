/*
 * Builds one Azure DevOps connection from the saved org URL and the decrypted personal access
 * token, and hands out TFVC and work item HTTP clients from it. The connection stays null when
 * either setting is empty. It also stays null when building it throws: the constructor catches any
 * exception, logs it and shows a message box. After that, each client getter throws
 * InvalidOperationException carrying the same settings message.
 */
using log4net;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Windows;

namespace Cordova.UtilityClasses
{
    public class VssConnectionWrapper
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const string ConnectionSettingsMessage = "Couldn't connect to Azure DevOps. Please check the 'Org URL' and 'Personal access token' settings in the 'Azure DevOps' tab in 'General settings'";

        VssConnection vssConnection;
        public VssConnectionWrapper()
        {
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.ADOOrgURL) && !string.IsNullOrEmpty(Properties.Settings.Default.ADOPersonalAccessToken))
                {
                    // The token goes in as the password of a basic credential with an empty user
                    // name. A URL that is not absolute makes new Uri throw UriFormatException,
                    // which the catch below handles.
                    vssConnection = new VssConnection(new Uri(Properties.Settings.Default.ADOOrgURL), new VssBasicCredential(string.Empty, StaticMethods.DecryptString(Properties.Settings.Default.ADOPersonalAccessToken)));
                }
            }
            catch (Exception l_exc)
            {
                logger.Error(l_exc.Message, l_exc);
                MessageBox.Show(ConnectionSettingsMessage, "Error");
            }
        }

        public TfvcHttpClient GetTfvcHttpClient()
        {
            return Connection().GetClient<TfvcHttpClient>();
        }

        public WorkItemTrackingHttpClient GetWorkItemTrackingHttpClient()
        {
            return Connection().GetClient<WorkItemTrackingHttpClient>();
        }

        // Without a connection the callers show this message instead of a null reference
        VssConnection Connection()
        {
            if (vssConnection == null)
                throw new InvalidOperationException(ConnectionSettingsMessage);
            return vssConnection;
        }
    }
}
