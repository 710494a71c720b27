/*
 * Shows a dialog that edits a DB.Branch passed in by the caller. On load it copies the branch's
 * description, server path and local path into three text boxes. The server path can be picked
 * through BranchSelector and the local path through a folder picker. On OK it validates the fields
 * and writes the trimmed values back into the same branch object, then closes with DialogResult
 * true. Cancel leaves the branch as it was; this code only changes the object in memory.
 */
using System;
using System.Windows;
using Microsoft.IdentityModel.Tokens;
using log4net;
using System.Reflection;
using Cordova.UtilityClasses;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for BranchesAddNew.xaml
    /// </summary>
    public partial class BranchesAddNew : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passed on to BranchSelector for browsing, and used here to check that a server path
        /// exists.
        /// </summary>
        MainWindow parentWindow;
        /// <summary>
        /// Edited in place; the caller sees changes only after OK succeeds.
        /// </summary>
        DB.Branch branch;

        public BranchesAddNew(DB.Branch branch, MainWindow parentWindow)
        {
            try
            {
                InitializeComponent();
                this.parentWindow = parentWindow;
                this.branch = branch;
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
                txtFriendlyName.Text = branch.BranchDesc;
                txtPath.Text = branch.Path;
                txtLocalPath.Text = branch.LocalPath;
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        /// <summary>
        /// Opens the tree picker owned by this window; txtPath is replaced only when the picker
        /// returns true, so cancelling keeps the typed text.
        /// </summary>
        private void cmdPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BranchSelector branchSelector = new BranchSelector(parentWindow);
                branchSelector.Owner = this;
                if (branchSelector.ShowDialog() == true)
                {
                    txtPath.Text = branchSelector.SelectedPath();
                }
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void cmdLocalPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the local-path text box and this window to the shared folder-picker
                // helper.
                StaticMethods.OpenFolderDialog(txtLocalPath, this);
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        /// <summary>
        /// Checks run in this order: friendly name given, server path given, server path exists
        /// according to Tasks.ValidateFolder, and local folder exists if one was entered. The first
        /// failing check shows a message and returns, leaving the dialog open and the branch
        /// unchanged.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtFriendlyName.Text.Trim().IsNullOrEmpty())
                {
                    MessageBox.Show("Friendly name is a mandatory field.");
                    return;
                }

                if (txtPath.Text.Trim().IsNullOrEmpty())
                {
                    MessageBox.Show("Path is a mandatory field.");
                    return;
                }

                if (!parentWindow.Tasks.ValidateFolder(txtPath.Text.Trim()))
                {
                    MessageBox.Show("Path '" + txtPath.Text.Trim() + "' does not exist.");
                    return;
                }

                // The local path is optional; an empty value skips the check and is stored as an
                // empty string.
                if (!txtLocalPath.Text.Trim().IsNullOrEmpty())
                {
                    // Exists returns false for a missing folder; a malformed path can make the
                    // constructor throw, which ends in the catch below.
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(txtLocalPath.Text.Trim());
                    if (!di.Exists)
                    {
                        MessageBox.Show("Local folder '" + txtLocalPath.Text.Trim() + "' does not exist.");
                        return;
                    }
                }

                // Values are written only after every check passes, so the branch is either fully
                // updated or untouched.
                branch.BranchDesc = txtFriendlyName.Text.Trim();
                branch.Path = txtPath.Text.Trim();
                branch.LocalPath = txtLocalPath.Text.Trim();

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
                // DialogResult false makes the caller's ShowDialog return false, and the branch
                // has not been modified.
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
    }
}
