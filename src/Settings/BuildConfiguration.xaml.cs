/*
 * Lets the user maintain an ordered list of build configurations, each linked to a branch and a
 * metadata path. Window_Loaded loads the configurations sorted by Order into one Entities context
 * and binds the grid to its Local collection, while a second context supplies the branches for the
 * Branch combo column. Additions and edits go through the BuildConfigurationAddNew dialog, and
 * changes are saved after row edits, on row unloads and on closing. Order is kept as the sequence
 * 1..n: new rows take the next number, deletion renumbers the table, and the up and down buttons
 * swap a row's number with its neighbour's, reloading the context each time so the grid re-sorts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Cordova.DB;
using Cordova.UtilityClasses;
using log4net;
using Microsoft.TeamFoundation.Common;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using BuildConfigurationDB = Cordova.DB.BuildConfiguration;

namespace Cordova.Settings
{
    public partial class BuildConfiguration : System.Windows.Window
    {
        /// <summary>
        /// ReOrderTable and the up and down handlers dispose this context and replace it, so no
        /// code should keep an earlier instance or its Local collection.
        /// </summary>
        private Entities context;
        /// <summary>
        /// Separate context that holds only the branch list for the combo column, so it is
        /// untouched when context is replaced. It is disposed when the window closes.
        /// </summary>
        private Entities branchContext;
        private MainWindow mainForm;

        public BuildConfiguration(MainWindow mainForm)
        {
            try
            {
                InitializeComponent();               
                this.mainForm = mainForm;
            }
            catch (Exception ex)
            {
                // Shows and logs the exception together with its inner exception's message, as the
                // other guarded handlers do.
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                context = new Entities();
                branchContext = new Entities();
                // The up and down handlers rely on Local, and so the grid, listing rows in Order
                // sequence, so that a row's grid index matches its place in the order.
                context.BuildConfigurations.OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.BuildConfigurations.Local;
                // Single selection, because edit, up and down each work on one row.
                DataGridViewColumns dataGridView = new DataGridViewColumns(grdMain, SelectionMode.Single);
                dataGridView.AddTextCol("", "BuildConfigId", false).IsFilterable = false;
                var col1 = dataGridView.AddTextCol("Description", "BuildConfigDesc");
                col1.IsFilterable = false;
                col1.IsReadOnly = true;
                branchContext.Branches.Load();
                // The combo column stores BranchId and shows the branch Path, taking its choices
                // from branchContext.
                var col2 = dataGridView.AddComboBoxCol("Branch", "BranchId", "Path", "BranchId", branchContext.Branches.Local);
                col2.IsFilterable = false;
                // All columns are read-only, so values change only through the dialog.
                col2.IsReadOnly = true;
                var col3 = dataGridView.AddTextCol("Metadata path", "MetadataPath");
                col3.IsFilterable = false;
                col3.IsReadOnly = true;
                grdMain.Columns.Add(new BuildConfigurationOpenFolderDialogColumn());
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // BeginInsert runs grdMain_AddingNewDataItem, which shows the dialog. The new row
                // is then committed, saved and rebound at once rather than waiting for a row
                // event. If the dialog was cancelled there is nothing new to save.
                grdMain.BeginInsert();
                grdMain.CommitEdit();
                context.SaveChanges();
                grdMain.Rebind();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the row of the focused cell, and does nothing when there is none. The
                // dialog changes the tracked entity itself, so Rebind only redraws the read-only
                // columns, and the edit is written at the next SaveChanges.
                BuildConfigurationDB buildConfigurationDB = (grdMain.CurrentCell?.DataContext as BuildConfigurationDB);
                if (buildConfigurationDB != null)
                {
                    BuildConfigurationAddNew buildConfigurationAddNew = new BuildConfigurationAddNew(buildConfigurationDB);
                    buildConfigurationAddNew.Owner = this;
                    if ((bool)buildConfigurationAddNew.ShowDialog())
                    {
                        grdMain.Rebind();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each selected row is confirmed separately, and removals happen in a second loop so
            // that SelectedItems is not changed while it is being enumerated.
            ObservableCollection<BuildConfigurationDB> deleteItems = new ObservableCollection<BuildConfigurationDB>();
            foreach (BuildConfigurationDB buildConfigurationDB in grdMain.SelectedItems)
            {
                if (MessageBox.Show("Are you sure you want to delete build configuration: '" + buildConfigurationDB.BuildConfigDesc + "'.", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    deleteItems.Add(buildConfigurationDB);
                }
            }
            foreach (BuildConfigurationDB buildConfigurationDB in deleteItems)
            {
                ((ObservableCollection<BuildConfigurationDB>)grdMain.ItemsSource).Remove(buildConfigurationDB);                
            }
            // Deletions are saved here, before ReOrderTable disposes the context and reloads from
            // the database; unsaved removals would be lost with the old context, and the reload
            // would bring the rows back.
            context.SaveChanges();
            ReOrderTable();
        }

        /// <summary>
        /// Renumbers Order to 1..n so that no gaps remain; for example, Orders 1, 2, 3, 4 with 2
        /// deleted become 1, 2, 3. It loads a fresh context so the loop walks the rows in saved
        /// Order sequence and saves the new numbers. It then reloads once more and rebinds the grid
        /// to the new Local collection.
        /// </summary>
        private void ReOrderTable()
        {
            context.Dispose();
            context = new Entities();
            context.BuildConfigurations.OrderBy(x => x.Order).Load();

            int order = 0;
            foreach (BuildConfigurationDB buildConfigDB in context.BuildConfigurations.Local)
            {
                order++;
                buildConfigDB.Order = order;
            }
            context.SaveChanges();

            context.Dispose();
            context = new Entities();
            context.BuildConfigurations.OrderBy(x => x.Order).Load();
            grdMain.ItemsSource = context.BuildConfigurations.Local;
        }

        private void grdMain_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            BuildConfigurationDB buildConfigurationDB = new BuildConfigurationDB();
            // Places the new row last: with 3 rows it gets Order 4, which keeps the sequence 1..n
            // without renumbering.
            buildConfigurationDB.Order = grdMain.Items.Count + 1;
            BuildConfigurationAddNew buildConfigurationAddNew = new BuildConfigurationAddNew(buildConfigurationDB);
            buildConfigurationAddNew.Owner = this;
            // Only a confirmed dialog hands the object to the grid and so to the context.
            // Cancelling aborts the insert.
            if ((bool)buildConfigurationAddNew.ShowDialog())
            {
                e.NewObject = buildConfigurationDB;
            }
            else
                e.Cancel = true;
        }

        private void grdMain_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            context.SaveChanges();
        }

        private void grdMain_RowUnloaded(object sender, RowUnloadedEventArgs e)
        {
            context.SaveChanges();
        }

        /// <summary>
        /// Commits any pending row edit and saves. Any exception is caught and ignored, so closing
        /// goes on even when saving fails.
        /// </summary>
        public void Save()
        {
            try
            {
                grdMain.CommitEdit();
                context.SaveChanges();
            }
            catch
            {
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Don't ask for saving, we risk adding an invalid row that will create error later.
            Save();
            // Runs after Save, so the configurations are already written when the main window's
            // RefreshBuildMenuStrip is called.
            mainForm.RefreshBuildMenuStrip();
            branchContext?.Dispose();
        }

        private void grdMain_DataLoaded(object sender, EventArgs e)
        {
        }

        private void grdMain_RowValidating(object sender, GridViewRowValidatingEventArgs e)
        {
            // Deletions need no field checks.
            if (e.EditOperationType == GridViewEditOperationType.Delete)
                return;
            
            BuildConfigurationDB buildConfigurationDB = e.Row.DataContext as BuildConfigurationDB;
            if (buildConfigurationDB.BuildConfigDesc.IsNullOrEmpty())
            {
                GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                validationResult.PropertyName = "BuildConfigDesc";
                validationResult.ErrorMessage = "Description is required.";
                e.ValidationResults.Add(validationResult);
                e.IsValid = false;
            }
            // A BranchId of 0 counts as no branch chosen. All three checks run, so every missing
            // value is reported at once.
            if (buildConfigurationDB.BranchId == 0)
            {
                GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                validationResult.PropertyName = "BranchId";
                validationResult.ErrorMessage = "Branch id is required.";
                e.ValidationResults.Add(validationResult);
                e.IsValid = false;
            }
            if (buildConfigurationDB.MetadataPath.IsNullOrEmpty())
            {
                GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                validationResult.PropertyName = "MetadataPath";
                validationResult.ErrorMessage = "Metadata path is required.";
                e.ValidationResults.Add(validationResult);
                e.IsValid = false;
            }
        }

        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the selected row's Order with the row above it: for example, the row at index
            // 2 with Order 3 becomes 2, and the row at index 1 becomes 3. This relies on Orders
            // running 1..n in grid order, so that index - 1 is the row whose Order is one less. A
            // row with Order 1 stays where it is.
            BuildConfigurationDB selectedItemDB = grdMain.SelectedItem as BuildConfigurationDB;
            int index = grdMain.Items.IndexOf(grdMain.SelectedItem);
            if (selectedItemDB != null && selectedItemDB.Order > 1)
            {
                selectedItemDB.Order--;
                BuildConfigurationDB prevItemDB = grdMain.Items[index - 1] as BuildConfigurationDB;
                prevItemDB.Order++;
                // After saving, a fresh context is loaded sorted by Order and rebound, and that
                // reload is what makes the grid show the new order.
                context.SaveChanges();

                context.Dispose();
                context = new Entities();
                context.BuildConfigurations.OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.BuildConfigurations.Local;

                // Select the moved row not the row that takes its place after sort.
                grdMain.SelectedItem = grdMain.Items[index - 1];
            }
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors cmdUp_Click. Order < Items.Count leaves out the last row, and the row at
            // index + 1 gets an Order one lower; for example, index 0 with Order 1 and index 1
            // with Order 2 swap to 2 and 1.
            BuildConfigurationDB selectedItemDB = grdMain.SelectedItem as BuildConfigurationDB;
            int index = grdMain.Items.IndexOf(grdMain.SelectedItem);
            if (selectedItemDB != null && selectedItemDB.Order < grdMain.Items.Count)
            {
                selectedItemDB.Order++;
                BuildConfigurationDB nextItemDB = grdMain.Items[index + 1] as BuildConfigurationDB;
                nextItemDB.Order--;
                context.SaveChanges();

                context.Dispose();
                context = new Entities();
                context.BuildConfigurations.OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.BuildConfigurations.Local;

                // Select the moved row not the row that takes its place after sort.
                grdMain.SelectedItem = grdMain.Items[index + 1];
            }
        }

        /// <summary>
        /// Logger named after the declaring class and used by the handlers that catch exceptions.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
