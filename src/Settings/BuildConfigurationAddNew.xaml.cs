/*
 * Shows a dialog that edits a DB.BuildConfiguration's description, metadata folder and branch. On
 * load it opens a DB.Entities context and loads all branches into its local cache. It binds the
 * branch combo to that cache, showing Path and using BranchId as the value. Existing values of the
 * configuration prefill the fields. OK validates the fields and writes them back into the passed
 * object, and closing the window disposes the context.
 */
using System;
using System.Data.Entity;
using System.Windows;
using Microsoft.IdentityModel.Tokens;
using log4net;
using System.Reflection;
using Cordova.UtilityClasses;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for BuildConfigurationAddNew.xaml
    /// </summary>
    public partial class BuildConfigurationAddNew : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        DB.BuildConfiguration buildConfiguration;
        /// <summary>
        /// Kept open for the window's lifetime because the combo is bound to Branches.Local, the
        /// context's in-memory collection; Window_Closed disposes it.
        /// </summary>
        DB.Entities branchContext;

        public BuildConfigurationAddNew(DB.BuildConfiguration buildConfiguration)
        {
            try
            {
                InitializeComponent();

                this.buildConfiguration = buildConfiguration;
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                branchContext = new DB.Entities();
                // Load runs the query and fills Branches.Local, which the combo then binds to
                // without a second query.
                branchContext.Branches.Load();

                cboBranch.ItemsSource = branchContext.Branches.Local;
                cboBranch.DisplayMemberPath = "Path";
                // SelectedValuePath makes SelectedValue the chosen branch's BranchId, which
                // cmdOK_Click stores on the configuration.
                cboBranch.SelectedValuePath = "BranchId";

                if (!buildConfiguration.MetadataPath.IsNullOrEmpty())
                {
                    txtMetadataPath.Text = buildConfiguration.MetadataPath;
                }

                if (!buildConfiguration.BuildConfigDesc.IsNullOrEmpty())
                {
                    txtDescription.Text = buildConfiguration.BuildConfigDesc;
                }

                // A BranchId of 0 is treated as unset, as for a new configuration, leaving the
                // combo with no selection.
                if (buildConfiguration.BranchId != 0)
                {
                    cboBranch.SelectedValue = buildConfiguration.BranchId;
                }
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The null check covers a window closed before Window_Loaded created the context, or
            // one where creating it threw.
            branchContext?.Dispose();
        }

        /// <summary>
        /// Checks run in this order: description, metadata path given, metadata folder exists,
        /// branch chosen. The first failing check shows a message and returns, with the dialog open
        /// and the configuration unchanged.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtDescription.Text.Trim().IsNullOrEmpty())
                {
                    MessageBox.Show("Description is a mandatory field.");
                    return;
                }

                if (txtMetadataPath.Text.Trim().IsNullOrEmpty())
                {
                    MessageBox.Show("Metadata path is a mandatory field.");
                    return;
                }

                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(txtMetadataPath.Text);
                if (!di.Exists)
                {
                    MessageBox.Show("Metadata folder '" + txtMetadataPath.Text + "' does not exist.");
                    return;
                }

                // SelectedIndex is -1 when no branch is selected.
                if (cboBranch.SelectedIndex == -1)
                {
                    MessageBox.Show("Branch is a mandatory field.");
                    return;
                }

                buildConfiguration.BuildConfigDesc = txtDescription.Text.Trim();
                // SelectedValue is the selected branch's BranchId, as set through
                // SelectedValuePath on load.
                buildConfiguration.BranchId = Convert.ToInt32(cboBranch.SelectedValue);
                buildConfiguration.MetadataPath = txtMetadataPath.Text.Trim();

                // Fields are written only after all checks pass, and DialogResult true tells the
                // caller the object was updated.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void cmdMetadataPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StaticMethods.OpenFolderDialog(txtMetadataPath, this);
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }
    }
}
