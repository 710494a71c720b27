/*
 * A WPF settings window that copies the application's stored settings
 * (Properties.Settings.Default) into its controls and writes them back on request. FillSettings
 * fills the controls and UpdateSettings writes and saves them. The password and the personal
 * access token are stored through StaticMethods.EncryptString and read back through DecryptString.
 * Most buttons call UpdateSettings first and then open a dialog, test the SQL connection, or
 * re-initialise the parent MainWindow, so whatever is on screen is saved before that work runs.
 * The admin-only menu can reset, initialise, save, load or run a database creation script. Every
 * handler catches its own exceptions, shows the message and logs it.
 */
using Cordova.UtilityClasses;
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Microsoft.IdentityModel.Tokens;
using Cordova.Properties;
using Cordova.Forms.Projects;
using Cordova.Forms.Workspaces;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : Window
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type found by reflection;
        /// every catch block in this window writes to it.
        /// </summary>
        private readonly static log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used only by the Initialize menu item, which calls InitSettings on it and then refills
        /// the controls.
        /// </summary>
        private Cordova.UtilityClasses.Settings settings;
        /// <summary>
        /// Read once in Window_Loaded to decide whether the admin menu is shown.
        /// </summary>
        private Privilege privilege;
        /// <summary>
        /// Host window. It is re-initialised after settings change, handed to the Projects and
        /// Workspaces dialogs, and does the menu's save and load.
        /// </summary>
        private MainWindow parentWindow;

        #region << Constructor & Initialization >>

        /// <summary>
        /// Only builds the XAML tree and stores the arguments. Controls are filled later in
        /// Window_Loaded, because the combo boxes get their items there.
        /// </summary>
        public GeneralSettings(Privilege privilege, MainWindow parentWindow)
        {
            try
            {
                InitializeComponent();

                settings = new Cordova.UtilityClasses.Settings();
                this.privilege = privilege;
                this.parentWindow = parentWindow;
            }
            catch (Exception ex)
            {
                // Combines the outer and inner messages. For example, an outer "Login failed" with
                // no inner exception gives "Login failed InnerException: " with nothing after the
                // label.
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// The combo items must be added before FillSettings runs, because FillSettings selects
        /// them by index. Setting SelectedIndex on an empty combo would not show the stored choice.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // update privilege settings
                if (privilege == Privilege.Admin)
                {
                    MainMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the menu's layout space, so the rest of the window does not
                    // move between admin and non-admin users.
                    MainMenu.Visibility = Visibility.Hidden;
                }

                // The order of these items fixes what the stored integers mean: SQLAuthentication
                // 0 is Windows Authentication and 1 is SQL Server Authentication; MergeTool 0 is
                // Built in and 1 is Visual Studio Diff Tool. Reordering them changes the meaning
                // of saved values.
                cboAuthentication.Items.Add("Windows Authentication");
                cboAuthentication.Items.Add("SQL Server Authentication");
                cboMergeTool.Items.Add("Built in");
                cboMergeTool.Items.Add("Visual Studio Diff Tool");

                FillSettings();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Fills the boxes from the application settings
        /// </summary>
        private void FillSettings()
        {
            // Mirror of UpdateSettings: each control reads the same setting that UpdateSettings
            // writes. It is called on load, after Initialize and after Load Settings, so the
            // screen always shows what Default holds at that moment.
            cboAuthentication.SelectedIndex = Properties.Settings.Default.SQLAuthentication;
            txtDatabaseServer.Text = Properties.Settings.Default.SQLDatabaseServer;
            txtDatabase.Text = Properties.Settings.Default.SQLDatabase;
            txtUsername.Text = Properties.Settings.Default.SQLUsername;
            // The stored password is in the form EncryptString produced, so it is decrypted before
            // being shown in the PasswordBox.
            txtPassword.Password = StaticMethods.DecryptString(Properties.Settings.Default.SQLPassword);

            txtOrgURL.Text = Properties.Settings.Default.ADOOrgURL;
            // Same round trip as the SQL password: the token is stored encrypted and shown
            // decrypted.
            txtPersonalAccessToken.Password = StaticMethods.DecryptString(Properties.Settings.Default.ADOPersonalAccessToken);
            txtProject.Text = Properties.Settings.Default.ADOProject;
            txtWorkspace.Text = Properties.Settings.Default.Workspace;

            txtWorkingFolder.Text = Properties.Settings.Default.WorkingFolder;
            txtPackagesFolder.Text = Properties.Settings.Default.PackagesFolder;
            txtBuildLogFolder.Text = Properties.Settings.Default.BuildLogFolder;
            txtConflictsLogFolder.Text = Properties.Settings.Default.ConflictsLogFolder;
            txtTFLocation.Text = Properties.Settings.Default.TFLocation;

            cboMergeTool.SelectedIndex = Properties.Settings.Default.MergeTool;
            txtMergeToolLocation.Text = Properties.Settings.Default.MergeToolLocation;
        }

        #endregion

        #region << UI Events >>

        /// <summary>
        /// If UpdateSettings fails, it has already shown and logged the error, so the window stays
        /// open with the user's input. Otherwise the main window rebuilds its objects from the new
        /// settings before this window closes.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!UpdateSettings())
                    return;
                // Must follow the save, because the main window is re-initialised from the
                // settings just written.
                parentWindow.InitMainObjects();

                Close();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Closes without writing the form. Settings already saved by Test Connection, the database
        /// update buttons, or the project and workspace pickers stay saved.
        /// </summary>
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Saves the form first, so the fields on screen are persisted even when the connection
        /// test then fails. Only a message box reports the result.
        /// </summary>
        private void cmdTestConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateSettings();

                if (!UtilityFunctions.ConnStrValid())
                {
                    MessageBox.Show("Couldn't connect");
                    return;
                }

                MessageBox.Show("Connected successfully");
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        #region << Update Settings >>

        /// <summary>
        /// Copies every control into Properties.Settings.Default and saves it. It returns true on
        /// success. On an exception it shows and logs the error and returns false. Only cmdOK_Click
        /// acts on the return value; the other callers ignore it.
        /// </summary>
        private bool UpdateSettings()
        {
            try
            {
                Properties.Settings.Default.SQLAuthentication = cboAuthentication.SelectedIndex;
                Properties.Settings.Default.SQLDatabaseServer = txtDatabaseServer.Text;
                Properties.Settings.Default.SQLDatabase = txtDatabase.Text;
                Properties.Settings.Default.SQLUsername = txtUsername.Text;
                // The password and token pass through EncryptString before storage, the reverse of
                // the DecryptString calls in FillSettings.
                Properties.Settings.Default.SQLPassword = StaticMethods.EncryptString(txtPassword.Password);

                Properties.Settings.Default.ADOOrgURL = txtOrgURL.Text;
                Properties.Settings.Default.ADOPersonalAccessToken = StaticMethods.EncryptString(txtPersonalAccessToken.Password);
                Properties.Settings.Default.ADOProject = txtProject.Text;
                Properties.Settings.Default.Workspace = txtWorkspace.Text;

                Properties.Settings.Default.WorkingFolder = txtWorkingFolder.Text;
                Properties.Settings.Default.PackagesFolder = txtPackagesFolder.Text;
                Properties.Settings.Default.BuildLogFolder = txtBuildLogFolder.Text;
                Properties.Settings.Default.ConflictsLogFolder = txtConflictsLogFolder.Text;
                Properties.Settings.Default.TFLocation = txtTFLocation.Text;

                Properties.Settings.Default.MergeTool = cboMergeTool.SelectedIndex;
                Properties.Settings.Default.MergeToolLocation = txtMergeToolLocation.Text;

                // Save comes last. If an assignment above throws, the earlier properties are
                // changed in memory but not persisted.
                Properties.Settings.Default.Save();
                return true;
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
                return false;
            }
        }

        #endregion

        #region << Database >>

        /// <summary>
        /// Saves the form, then runs a full database update in a modal UpdateDB window. This window
        /// stays blocked until that one closes.
        /// </summary>
        private void cmdFullDBUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateSettings();

                // update databases
                var updateDBWindow = new UpdateDB(DBUpdateType.Full);
                // Setting Owner keeps the dialog above this window and closes it together with it.
                updateDBWindow.Owner = this;
                updateDBWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Same flow as the full update but with DBUpdateType.Incremental, and a wait cursor is
        /// shown while the settings are saved and the dialog runs.
        /// </summary>
        private void cmdIncrementalDBUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OverrideCursor applies to the whole application until it is set back to null.
                // That is why it is cleared on both the normal path and the error path.
                Mouse.OverrideCursor = Cursors.Wait;

                UpdateSettings();

                // update databases
                var updateDBWindow = new UpdateDB(DBUpdateType.Incremental);
                updateDBWindow.Owner = this;
                updateDBWindow.ShowDialog();

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        #endregion

        #region << Folder and Location >>

        /// <summary>
        /// Each browse button hands its own text box to OpenFolderDialog or OpenFileDialog. Errors
        /// are already handled inside those helpers, so this catch is a second layer.
        /// </summary>
        private void cmdWorkingFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFolderDialog(txtWorkingFolder);
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdPackagesFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFolderDialog(txtPackagesFolder);
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdBuildLogFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFolderDialog(txtBuildLogFolder);
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdConflictsLogFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFolderDialog(txtConflictsLogFolder);
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdTFLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog(txtTFLocation);
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdMergeToolLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog(txtMergeToolLocation);
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Seeds the dialog with the box's current text so it opens at the path already entered.
        /// The box is changed only when DialogResult is true, so cancelling keeps the old value.
        /// The new path is not saved until UpdateSettings runs.
        /// </summary>
        private void OpenFolderDialog(System.Windows.Controls.TextBox textBox)
        {
            try
            {
                var fd = new Telerik.Windows.Controls.RadOpenFolderDialog();
                fd.Owner = this;
                fd.FileName = textBox.Text;
                fd.ShowDialog();
                if (fd.DialogResult == true)
                {
                    textBox.Text = fd.FileName;
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Same pattern as OpenFolderDialog but picks a single file, used for the TF and merge tool
        /// locations.
        /// </summary>
        private void OpenFileDialog(System.Windows.Controls.TextBox textBox)
        {
            try
            {
                var fd = new Telerik.Windows.Controls.RadOpenFileDialog();
                fd.Owner = this;
                fd.FileName = textBox.Text;
                fd.ShowDialog();
                if (fd.DialogResult == true)
                {
                    textBox.Text = fd.FileName;
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        #endregion

        #region << ADO >>

        /// <summary>
        /// Saves the form, then opens the project picker only when an organisation URL, a token and
        /// a parent window are all present. If any is missing, the click does nothing and shows no
        /// message.
        /// </summary>
        private void cmdProject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateSettings();

                if (!Properties.Settings.Default.ADOOrgURL.IsNullOrEmpty()
                    && !Properties.Settings.Default.ADOPersonalAccessToken.IsNullOrEmpty()
                    && parentWindow != null)
                {

                    // select projects
                    try
                    {
                        // Re-initialises the main window from the settings just saved, so the
                        // Projects dialog works against the URL and token now on screen.
                        parentWindow.InitMainObjects();

                        var projectsForm = new Projects(parentWindow);
                        projectsForm.Owner = this;
                        projectsForm.ShowDialog();
                        if (projectsForm.DialogResult == true)
                        {
                            // The chosen project only goes into the text box. It reaches the
                            // stored settings at the next UpdateSettings call, such as OK.
                            txtProject.Text = projectsForm.SelectedProject();
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Couldn't connect to the Azure DevOps server, check the URL and the Personal Access Token");
                    }
                }

            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Same flow as cmdProject_Click, but opens the Workspaces dialog and fills txtWorkspace
        /// from SelectedWorkspace.
        /// </summary>
        private void cmdWorkspace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateSettings();

                if (!Properties.Settings.Default.ADOOrgURL.IsNullOrEmpty()
                    && !Properties.Settings.Default.ADOPersonalAccessToken.IsNullOrEmpty()
                    && parentWindow != null)
                {

                    // select workspace
                    try
                    {
                        parentWindow.InitMainObjects();

                        var workspacesForm = new Workspaces(parentWindow);
                        workspacesForm.Owner = this;
                        workspacesForm.ShowDialog();
                        if (workspacesForm.DialogResult == true)
                        {
                            txtWorkspace.Text = workspacesForm.SelectedWorkspace();
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Couldn't connect to the Azure DevOps server, check the URL and the Personal Access Token");
                    }
                }

            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }
        #endregion

        #region << Menu >>

        /// <summary>
        /// Available only to admins, since the menu is hidden otherwise. Whatever InitSettings
        /// changes becomes visible through FillSettings, which reads Default again.
        /// </summary>
        private void mnuInitialize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                settings.InitSettings();
                FillSettings();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Delegates to the main window. The form's current fields are not written to Default
        /// first.
        /// </summary>
        private void mnuSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                parentWindow.SaveSettings();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Loading happens in the main window, and FillSettings then shows the loaded values here.
        /// </summary>
        private void mnuLoadSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                parentWindow.LoadSettings();
                FillSettings();
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// After confirmation it blanks the text and password boxes and selects the first
        /// authentication item, then persists that state through UpdateSettings. Answering No
        /// changes nothing. cboMergeTool keeps its current selection.
        /// </summary>
        private void mnuResetSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Are you sure you want to reset settings?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    cboAuthentication.SelectedIndex = 0;
                    txtDatabaseServer.Text = "";
                    txtDatabase.Text = "";
                    txtUsername.Text = "";
                    txtPassword.Password = "";

                    txtOrgURL.Text = "";
                    txtPersonalAccessToken.Password = "";
                    txtProject.Text = "";
                    txtWorkspace.Text = "";

                    txtWorkingFolder.Text = "";
                    txtPackagesFolder.Text = "";
                    txtBuildLogFolder.Text = "";
                    txtConflictsLogFolder.Text = "";
                    txtTFLocation.Text = "";
                    txtMergeToolLocation.Text = "";

                    // Writes the emptied fields to storage immediately. Cancel will not bring back
                    // the old values after this point.
                    UpdateSettings();
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Builds the connection from UtilityFunctions.GetConnectionString before asking for
        /// confirmation, but opens it only after Yes. The script file is read through
        /// UtilityFunctions.ReadScript and sent as one command with ExecuteNonQuery. The using
        /// blocks dispose the command and connection even if execution throws.
        /// </summary>
        private void mnuRunSQLCreationScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var conn = new SqlConnection(UtilityFunctions.GetConnectionString()))
                {
                    if (MessageBox.Show("Are you sure you want to run the SQL creation script?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Opening the connection here uses the stored settings, not the form.
                        // Edits not yet saved do not affect which server is used.
                        conn.Open();
                        var script = UtilityFunctions.ReadScript(@"0002DBSchemaCreation.txt");
                        using (var command = new SqlCommand(script, conn))
                        {
                            command.ExecuteNonQuery();
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        #endregion
        #endregion
    }
}
