/*
 * Runs a full or an incremental database update on a background worker, shows the progress as a
 * percentage, and closes the window when the work ends. The constructor records the update kind
 * and sets the window title. Window_Loaded picks the matching DoWork handler and starts the
 * worker. Each handler delegates to the utility update object and passes it the worker. Progress
 * arrives on the UI thread, where it updates the label and the bar.
 */
using Cordova.Properties;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using log4net;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for UpdateDB.xaml
    /// </summary>
    public partial class UpdateDB : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Chosen by the caller; it sets the title and decides which update runs.
        /// </summary>
        private DBUpdateType dbUpdateType;
        /// <summary>
        /// Created in the constructor and used from the background thread by the DoWork handlers.
        /// </summary>
        private UtilityClasses.UpdateDB updateDB;

        public UpdateDB(DBUpdateType dbUpdateType)
        {
            try
            {
                InitializeComponent();
                updateDB = new UtilityClasses.UpdateDB();
                this.dbUpdateType = dbUpdateType;

                // Any value other than Full is treated as incremental.
                if(dbUpdateType == DBUpdateType.Full)
                {
                    this.Title = "Full DB update";
                }
                else
                {
                    this.Title = "Incremental DB update";
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                // Without this, calls to ReportProgress on this worker throw instead of raising
                // ProgressChanged.
                worker.WorkerReportsProgress = true;

                if (dbUpdateType == DBUpdateType.Full)
                {
                    worker.DoWork += FullDBUpdate;
                }
                else
                {
                    worker.DoWork += IncrementalDBUpdate;
                }
                // The worker starts from the UI thread, so ProgressChanged and RunWorkerCompleted
                // run on that thread and these handlers can touch controls.
                worker.ProgressChanged += worker_ProgressChanged;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Closes whether or not the update succeeded; the DoWork handlers catch their own
                // exceptions, so completion still arrives.
                this.Close();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // A progress of 40 shows "40%" and sets the bar to 40.
                lblProgress.Content = e.ProgressPercentage.ToString() + "%";
                pgbMain.Value = e.ProgressPercentage;
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        public void FullDBUpdate(object sender, DoWorkEventArgs e)
        {
            try
            {
                // sender is the BackgroundWorker that raised DoWork, handed on so the update can
                // report progress through it.
                updateDB.FullDBUpdate(sender);
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        public void IncrementalDBUpdate(object sender, DoWorkEventArgs e)
        {
            try
            {
                updateDB.IncrementalDBUpdate(sender);
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }
    }
}
