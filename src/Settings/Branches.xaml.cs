/*
 * Lets the user view, add, edit and delete branch records, each with a friendly name, a path and a
 * local path. The constructor loads every branch into one Entities context and binds the grid to
 * that context's Local collection, so rows added to or removed from the grid are tracked as entity
 * changes. The grid's columns are read-only, so adding and editing go through the BranchesAddNew
 * dialog, which fills or changes a Branch that the grid then shows. Changes are written with
 * SaveChanges when a row edit ends, when a row is unloaded and when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Cordova.DB;
using Cordova.UtilityClasses;
using log4net;
using Microsoft.IdentityModel.Tokens;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Cordova.Settings
{
    public partial class Branches : System.Windows.Window
    {
        /// <summary>
        /// One context serves the whole window, and the grid is bound to its Local collection, so
        /// each SaveChanges call writes whatever the grid has added, removed or changed since the
        /// last save.
        /// </summary>
        private Entities context;
        /// <summary>
        /// Handed to each BranchesAddNew dialog this window opens.
        /// </summary>
        private MainWindow parentWindow;

        public Branches(MainWindow parentWindow)
        {
            try
            {
                InitializeComponent();
                context = new Entities();
                // Load fills Local with all branches. Binding the grid to Local rather than to a
                // query result lets the grid's insertions and removals reach the context.
                context.Branches.Load();
                grdMain.ItemsSource = context.Branches.Local;
                this.parentWindow = parentWindow;
            }
            catch (Exception ex)
            {
                // Builds one message from the exception and, when present, its inner exception,
                // then shows it and logs it with the full exception. Every guarded handler here
                // does the same, so an error is reported and the window stays open.
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Multiple selection lets cmdDelete_Click remove several branches in one click.
                DataGridViewColumns dataGridView = new DataGridViewColumns(grdMain, SelectionMode.Multiple);
                dataGridView.AddTextCol("", "BranchId", false).IsFilterable = false;
                var col1 = dataGridView.AddTextCol("Friendly name", "BranchDesc");
                col1.IsFilterable = false;
                // Every visible column is read-only, so values change only through the dialog
                // opened by cmdNew_Click and cmdEdit_Click.
                col1.IsReadOnly = true;
                var col2 = dataGridView.AddTextCol("Path", "Path");
                col2.IsFilterable = false;
                col2.IsReadOnly = true;
                var col3 = dataGridView.AddTextCol("Local path", "LocalPath");
                col3.IsFilterable = false;
                col3.IsReadOnly = true;
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void Save()
        {
            try
            {
                // Commits any row still in edit first so that its values are part of the save.
                grdMain.CommitEdit();
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Saving on close writes any deletions or dialog edits that no row event has saved
                // yet.
                Save();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void grdMain_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            try
            {
                // Saves as soon as a row leaves edit mode.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void grdMain_RowUnloaded(object sender, RowUnloadedEventArgs e)
        {
            try
            {
                // RowUnloaded is a further point at which pending changes, such as removals made
                // by cmdDelete_Click, are written.
                context.SaveChanges();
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
                // BeginInsert raises AddingNewDataItem, where the dialog decides whether a row is
                // actually added.
                grdMain.BeginInsert();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void grdMain_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            try
            {
                // The dialog fills this new Branch. Only if it returns true is the object handed
                // to the grid as the new row, which puts it in the context's Local collection and
                // so marks it for insertion. On cancel, e.Cancel stops the insert and no empty row
                // is left.
                Branch branch = new Branch();
                BranchesAddNew branchesAddNew = new BranchesAddNew(branch, parentWindow);
                branchesAddNew.Owner = this;
                if ((bool)branchesAddNew.ShowDialog())
                {
                    e.NewObject = branch;
                }
                else
                    e.Cancel = true;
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
            try
            {
                // Confirmed branches are collected first and removed in a second loop, because
                // removing items from ItemsSource while enumerating SelectedItems would change the
                // selection being enumerated.
                ObservableCollection<Branch> deleteItems = new ObservableCollection<Branch>();
                foreach (Branch branch in grdMain.SelectedItems)
                {
                    // Asks once per selected branch, so with three selected the user sees three
                    // prompts and can keep any of them.
                    if (MessageBox.Show("Are you sure you want to delete branch: '" + branch.Path + "'.", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        deleteItems.Add(branch);
                    }
                }
                // Removing an entity from the Local collection marks it for deletion. The database
                // row goes at the next SaveChanges.
                foreach (Branch branch in deleteItems)
                {
                    ((ObservableCollection<Branch>)grdMain.ItemsSource).Remove(branch);
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void grdMain_RowValidating(object sender, GridViewRowValidatingEventArgs e)
        {
            try
            {
                if (e.EditOperationType == GridViewEditOperationType.Delete)
                    return;

                // Both checks run, so an empty name and an empty path are reported together, and
                // either one alone marks the row invalid.
                Branch branch = e.Row.DataContext as Branch;
                if (branch.BranchDesc.IsNullOrEmpty())
                {
                    GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                    validationResult.PropertyName = "BranchDesc";
                    validationResult.ErrorMessage = "Friendly name is required.";
                    e.ValidationResults.Add(validationResult);
                    e.IsValid = false;
                }
                if (branch.Path.IsNullOrEmpty())
                {
                    GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                    validationResult.PropertyName = "Path";
                    validationResult.ErrorMessage = "Path is required.";
                    e.ValidationResults.Add(validationResult);
                    e.IsValid = false;
                }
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
                // When no cell is current, the null-conditional and the as-cast leave branch null
                // and nothing happens.
                Branch branch = (grdMain.CurrentCell?.DataContext as Branch);
                if (branch != null)
                {
                    // The dialog edits the tracked entity in place, so its changes are saved at
                    // the next SaveChanges. Rebind only refreshes the read-only grid to show them.
                    BranchesAddNew branchesAddNew = new BranchesAddNew(branch, parentWindow);
                    branchesAddNew.Owner = this;
                    if ((bool)branchesAddNew.ShowDialog())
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

        /// <summary>
        /// Logger named after the declaring class and shared by every catch block in this window.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
