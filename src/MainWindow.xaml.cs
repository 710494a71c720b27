/*
 * Hosts the main window. On load it checks the stored licence key with the licence service and
 * closes unless that passes or the licence dialog returns true. It then sets up settings, upgrades
 * the database, creates Tasks and MergeLogTasks, and builds the Forms, Reports and Build menus
 * from their configuration tables ordered by Order. Menu clicks open tabs in paneGroupA or Build
 * windows owned by this one. LoadSettings imports a settings file and repeats the object and menu
 * setup so that the new configuration takes effect.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cordova.Controls;
using Cordova.DB;
using Cordova.Utility;
using Cordova.UtilityClasses;
using log4net;
using Telerik.Windows.Controls;

namespace Cordova
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Public and null until InitMainObjects runs in Window_Loaded or LoadSettings; each run
        /// replaces both objects, so anything holding the old ones keeps using them.
        /// </summary>
        public TeamFoundationTasks Tasks;
        public MergeLogTasks MergeLogTasks;

        public MainWindow()
        {
            InitializeComponent();
        }

        public void InitMainObjects()
        {
            Tasks = new TeamFoundationTasks(this);
            MergeLogTasks = new MergeLogTasks();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Authentication authentication =
                new Authentication("<client-id>",
                                   "<tenant-id>",
                                   "<client-secret>");
            // Anything but OK opens the licence dialog, including ServiceUnavailable when the
            // service cannot be reached. The window closes unless that dialog returns true, and
            // the setup below is skipped.
            if (authentication.ValidateLicenseKey(Properties.Settings.Default.LicenseKey) != HttpStatusCode.OK
                && new License { Owner = this }.ShowDialog() != true)
            {
                Close();
                return;
            }
            try
            {
                // The cursor is reset on both paths. An exception stops the setup where it
                // happens; for example, a failing UpgradeDB leaves Tasks null and none of the
                // three menus built.
                Mouse.OverrideCursor = Cursors.Wait;
                UtilityClasses.Settings settings = new UtilityClasses.Settings();
                settings.InitSettings();
                settings.UpgradeDB();
                InitMainObjects();
                RefreshFormsMenuStrip();
                RefreshReportsMenuStrip();
                RefreshBuildMenuStrip();
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // Only the first inner exception's message is added here; the whole chain still
                // reaches the log through ex.
                string errString = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, ex);
            }
        }

        /// <summary>
        /// Clears and rebuilds the menu, so repeated calls do not duplicate items. Rows are copied
        /// to a list before the context is disposed, and each handler captures its own row, whose
        /// values are read at click time.
        /// </summary>
        public void RefreshFormsMenuStrip()
        {
            mnuForms.Items.Clear();
            using (Entities entities = new Entities())
            {
                foreach (DB.FormConfiguration formConfiguration in entities.FormConfigurations.OrderBy(x => x.Order).ToList())
                {
                    MenuItem menuItem = new MenuItem { Header = formConfiguration.FormConfigDesc };
                    menuItem.Click += (sender, e) => OpenForm(formConfiguration.FormConfigId, formConfiguration.ReportTypeId, formConfiguration.FormConfigDesc);
                    mnuForms.Items.Add(menuItem);
                }
            }
        }

        private void OpenForm(int formConfigId, int reportTypeId, string header)
        {
            RadPane pane = new RadPane();
            pane.Header = header;
            // Report type 0 opens a history view and any other value opens merge candidates. Each
            // call adds a new tab, even if one with the same header is already open.
            if (reportTypeId == 0)
            {
                pane.Content = new HistoryControl(formConfigId, pane, paneGroupA, this);
            }
            else
            {
                pane.Content = new MergeCandidatesControl(formConfigId, pane, paneGroupA, this);
            }
            paneGroupA.Items.Add(pane);
        }

        public void RefreshReportsMenuStrip()
        {
            mnuReports.Items.Clear();
            using (Entities entities = new Entities())
            {
                foreach (DB.ReportConfiguration reportConfiguration in entities.ReportConfigurations.OrderBy(x => x.Order).ToList())
                {
                    MenuItem menuItem = new MenuItem { Header = reportConfiguration.ReportConfigDesc };
                    menuItem.Click += (sender, e) => OpenReport(reportConfiguration.ReportConfigId, reportConfiguration.ReportConfigDesc);
                    mnuReports.Items.Add(menuItem);
                }
            }
        }

        private void OpenReport(int reportConfigId, string header)
        {
            string fileName = new ReportGenerator(reportConfigId, this).Run();
            // A null or empty file name from Run means there is no report to show, so no tab is
            // added.
            if (string.IsNullOrEmpty(fileName)) return;
            RadPane pane = new RadPane();
            pane.Header = header;
            pane.Content = new SpreadsheetControl(fileName);
            paneGroupA.Items.Add(pane);
        }

        public void RefreshBuildMenuStrip()
        {
            mnuBuild.Items.Clear();
            using (Entities entities = new Entities())
            {
                foreach (DB.BuildConfiguration buildConfiguration in entities.BuildConfigurations.OrderBy(x => x.Order).ToList())
                {
                    MenuItem menuItem = new MenuItem { Header = buildConfiguration.BuildConfigDesc };
                    // Opens a new, non-modal Build window on each click, so several can be open at
                    // once.
                    menuItem.Click += (sender, e) => new Forms.Build.Build(buildConfiguration.BuildConfigId) { Owner = this }.Show();
                    mnuBuild.Items.Add(menuItem);
                }
            }
        }

        public void SaveSettings()
        {
            RadSaveFileDialog dialog = new RadSaveFileDialog { Owner = this, FileName = "CordovaSettings.xml" };
            dialog.ShowDialog();
            // Nothing is saved unless the dialog returns true, which is also the only case in
            // which FileName takes the chosen path.
            if (dialog.DialogResult == true)
            {
                new UtilityClasses.Settings().SaveSettings(dialog.FileName);
            }
        }

        /// <summary>
        /// Settings are checked, then applied, and then the main objects and menus are rebuilt, so
        /// the menus are read again from the database after the import. ApplySettings runs even
        /// when CheckAll fails; what it imports is governed by checkSettings.importSettingsOptions.
        /// </summary>
        public void LoadSettings()
        {
            RadOpenFileDialog dialog = new RadOpenFileDialog { Owner = this };
            dialog.ShowDialog();
            if (dialog.DialogResult != true) return;

            UtilityClasses.Settings settings = new UtilityClasses.Settings();
            USettings uSettings = settings.LoadSettings(dialog.FileName);
            if (uSettings == null) return;
            CheckSettings checkSettings = new CheckSettings(uSettings, true, this);
            if (!checkSettings.CheckAll())
            {
                MessageBox.Show("Some of the settings didn't pass their checks and were not loaded.", "Load settings");
            }
            settings.ApplySettings(uSettings, checkSettings.importSettingsOptions);
            InitMainObjects();
            RefreshFormsMenuStrip();
            RefreshReportsMenuStrip();
            RefreshBuildMenuStrip();
        }

        private void mnuGeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            new Settings.GeneralSettings(Privilege.Admin, this) { Owner = this }.ShowDialog();
        }

        private void mnuBranches_Click(object sender, RoutedEventArgs e)
        {
            new Settings.Branches(this) { Owner = this }.ShowDialog();
        }

        private void mnuFormConfiguration_Click(object sender, RoutedEventArgs e)
        {
            new Settings.FormConfiguration(this) { Owner = this }.ShowDialog();
        }

        private void mnuReportConfiguration_Click(object sender, RoutedEventArgs e)
        {
            new Settings.ReportConfiguration(this) { Owner = this }.ShowDialog();
        }

        private void mnuBuildConfiguration_Click(object sender, RoutedEventArgs e)
        {
            new Settings.BuildConfiguration(this) { Owner = this }.ShowDialog();
        }

        private void mnuMergeLog_Click(object sender, RoutedEventArgs e)
        {
            RadPane pane = new RadPane();
            pane.Header = "Merge log";
            // The merge log tab passes 0 where OpenForm passes a FormConfigId.
            pane.Content = new MergeLogControl(0, pane, paneGroupA, this);
            paneGroupA.Items.Add(pane);
        }

        private void mnuLicense_Click(object sender, RoutedEventArgs e)
        {
            new License { Owner = this }.ShowDialog();
        }
    }
}
