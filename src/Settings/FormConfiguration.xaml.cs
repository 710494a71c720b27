/*
 * Shows the form configuration rows in an editable Telerik grid and saves them to the database
 * through Entity Framework contexts. Window_Loaded fills the grid from the main context's local
 * FormConfigurations collection, sorted by Order. Two further contexts each load the branches for
 * one of the source and target combo columns. Changes are saved when a row edit ends, when a row
 * unloads and when the window closes. Delete, Up and Down rewrite the Order values, save, then
 * rebuild the main context and rebind the grid so that its rows follow the new order.
 */
using Cordova.DB;
using Cordova.UtilityClasses;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for FormConfiguration.xaml
    /// </summary>
    public partial class FormConfiguration : Window
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection on the
        /// running method.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Main context that owns the grid's FormConfiguration entities and the report types;
        /// ReOrderTable and the Up and Down handlers replace it, so any reference to the old
        /// instance goes stale.
        /// </summary>
        private Entities context;
        /// <summary>
        /// Loads the branch list bound to the Source branch combo column; it is disposed in
        /// Window_Closing.
        /// </summary>
        private Entities sourceBranchContext;
        /// <summary>
        /// Loads the branch list bound to the Target branch combo column; it is disposed together
        /// with sourceBranchContext.
        /// </summary>
        private Entities targetBranchContext;

        private MainWindow mainForm;
        /// <summary>
        /// Keeps the main window so that Window_Closing can ask it to rebuild its forms menu; a
        /// failure in InitializeComponent is shown and logged, not thrown.
        /// </summary>
        public FormConfiguration(MainWindow mainForm)
        {
            try
            {
                InitializeComponent();
                this.mainForm = mainForm;
            }
            catch (Exception ex)
            {
                // The same handling is used in every handler: show the exception message plus any
                // inner exception message, log it with the exception, and go on without
                // rethrowing, so the window stays open.
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Contexts are created here, not in the constructor, so database errors surface through
        /// this handler's message box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                context = new Entities();
                sourceBranchContext = new Entities();
                targetBranchContext = new Entities();

                // With no branch rows, the New button is disabled, because
                // grdMain_AddingNewDataItem reads the first branch to fill a default source
                // branch.
                if (context.Branches.FirstOrDefault() == null)
                {
                    MessageBox.Show("No branches have been created, the add button has been disabled.", "Error");
                    cmdNew.IsEnabled = false;
                }

                // Loading sorted by Order puts entities into the Local collection in that order,
                // so grid position i matches Order i + 1 once the values run 1..n.
                context.FormConfigurations.OrderBy(x => x.Order).Load();
                context.ReportTypes.Load();
                // The grid binds directly to the tracked Local collection, so edits and removals
                // in the grid change entity state that SaveChanges writes.
                grdMain.ItemsSource = context.FormConfigurations.Local;
                // Columns are added through the DataGridViewColumns helper, with single-row
                // selection; filtering is turned off on every column.
                DataGridViewColumns cols = new DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Single);
                cols.AddTextCol("", "FormConfigId").IsFilterable = false;
                cols.AddComboBoxCol("Type", "ReportTypeId", "ReportTypeDesc", "ReportTypeId", context.ReportTypes.Local).IsFilterable = false;
                cols.AddTextCol("Description", "FormConfigDesc", true).IsFilterable = false;
                // Each branch combo gets its own loaded Local collection from its own context.
                sourceBranchContext.Branches.Load();
                cols.AddComboBoxCol("Source branch", "SourceBranchId", "Path", "BranchId", sourceBranchContext.Branches.Local).IsFilterable = false;
                targetBranchContext.Branches.Load();
                cols.AddComboBoxCol("Target branch", "TargetBranchId", "Path", "BranchId", targetBranchContext.Branches.Local).IsFilterable = false;
                cols.AddCheckBoxCol("Baseless", "Baseless").IsFilterable = false;
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// CommitEdit runs first so that a row still being edited reaches the entity before
        /// SaveChanges.
        /// </summary>
        private void Save()
        {
            try
            {
                grdMain.CommitEdit();
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Order matters here: pending edits are saved before the main window refreshes its forms
        /// menu, so the menu reads the saved rows.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Save();
                mainForm.RefreshFormsMenuStrip();
                sourceBranchContext?.Dispose();
                targetBranchContext?.Dispose();
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Every finished row edit is written at once, so a failed save is reported right after
        /// that edit.
        /// </summary>
        private void grdMain_RowEditEnded(object sender, Telerik.Windows.Controls.GridViewRowEditEndedEventArgs e)
        {
            try
            {
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// DbEntityValidationException is caught before the general handler, so each failing entity
        /// and property with its message is written to the console before the usual message box and
        /// log entry.
        /// </summary>
        private void grdMain_RowUnloaded(object sender, Telerik.Windows.Controls.GridView.RowUnloadedEventArgs eu)
        {
            try
            {
                context.SaveChanges();

            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    Console.WriteLine("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        Console.WriteLine("- Property: \"{0}\", Error: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Starts a new row in the grid; grdMain_AddingNewDataItem supplies the object that is
        /// inserted.
        /// </summary>
        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                grdMain.BeginInsert();
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Each selected row is confirmed one by one, so answering No keeps just that row. The
        /// removals go into a separate list first because removing from the grid's source during
        /// the loop over SelectedItems would change that collection.
        /// </summary>
        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ObservableCollection<DB.FormConfiguration> colRemove = new ObservableCollection<DB.FormConfiguration>();
                foreach (DB.FormConfiguration formConfiguration in grdMain.SelectedItems)
                {
                    if (MessageBox.Show("Are you sure you want to delete form configuration: '" + formConfiguration.FormConfigDesc + "'.", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        colRemove.Add(formConfiguration);
                }

                // Deleate elements from collection
                foreach (DB.FormConfiguration formConfiguration in colRemove)
                    ((ObservableCollection<DB.FormConfiguration>)grdMain.ItemsSource).Remove(formConfiguration);
                // Removing an entity from the Local collection marks it Deleted, so this
                // SaveChanges deletes the confirmed rows before the renumbering.
                context.SaveChanges();

                ReOrderTable();
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Renumbers every form configuration as 1..n in its current Order on a fresh context.
        /// Example: Orders 1, 2, 4 left after deleting the third row become 1, 2, 3. A second fresh
        /// context is then loaded, sorted, and bound to the grid.
        /// </summary>
        private void ReOrderTable()
        {
            try
            {
                context.Dispose();
                context = new Entities();
                context.FormConfigurations.OrderBy(x => x.Order).Load();
                int i = 0;
                foreach (DB.FormConfiguration frmConfig in context.FormConfigurations.Local)
                {
                    i++;
                    frmConfig.Order = i;
                }
                context.SaveChanges();
                context.Dispose();
                context = new Entities();
                context.FormConfigurations.OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.FormConfigurations.Local;
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Builds the object for a new grid row: an empty description, ReportTypeId 0, an Order one
        /// past the current row count so it lands at the end (for example 6 when 5 rows show), and
        /// the first branch found as source branch.
        /// </summary>
        private void grdMain_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            try
            {
                DB.FormConfiguration frmConfiguration = new DB.FormConfiguration();
                frmConfiguration.ReportTypeId = 0;
                frmConfiguration.Order = grdMain.Items.Count + 1;
                frmConfiguration.FormConfigDesc = "";
                using (Entities context = new Entities())
                {
                    // FirstOrDefault gives null when the Branches table is empty; Window_Loaded
                    // disables cmdNew in that case. A short-lived context is used here so the main
                    // context is not touched.
                    frmConfiguration.SourceBranchId = context.Branches.FirstOrDefault().BranchId;
                }

                e.NewObject = frmConfiguration;
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Delete operations are not validated. Otherwise all checks run, so one row can report
        /// several errors together. A description is required, a source branch of 0 counts as
        /// missing, and when ReportTypeId is 1 a null or 0 target branch is also rejected.
        /// </summary>
        private void grdMain_RowValidating(object sender, GridViewRowValidatingEventArgs e)
        {
            try
            {
                if (e.EditOperationType == Telerik.Windows.Controls.GridView.GridViewEditOperationType.Delete) return;

                DB.FormConfiguration frmConfig = e.Row.DataContext as DB.FormConfiguration;
                if (frmConfig.FormConfigDesc.IsNullOrEmpty())
                {
                    GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                    validationResult.PropertyName = "FormConfigDesc";
                    validationResult.ErrorMessage = $"Description is required.";
                    e.ValidationResults.Add(validationResult);
                    e.IsValid = false;
                }
                if (frmConfig.SourceBranchId == 0)
                {
                    GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                    validationResult.PropertyName = "SourceBranchId";
                    validationResult.ErrorMessage = $"Source branch id is required.";
                    e.ValidationResults.Add(validationResult);
                    e.IsValid = false;
                }
                if (frmConfig.ReportTypeId == 1 && (frmConfig.TargetBranchId == null || frmConfig.TargetBranchId == 0))
                {
                    GridViewCellValidationResult validationResult = new GridViewCellValidationResult();
                    validationResult.PropertyName = "TargetBranchId";
                    validationResult.ErrorMessage = $"Target branch id is required.";
                    e.ValidationResults.Add(validationResult);
                    e.IsValid = false;
                }
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Swaps the selected row with the row above. Example: the selected row at grid index 2
        /// with Order 3 gets Order 2, and the row at index 1 gets Order 3. After saving, the
        /// context is rebuilt and reloaded sorted, and the selection is set to index 1 so it
        /// follows the moved row. A row with Order 1 or no selection is left alone.
        /// </summary>
        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DB.FormConfiguration frmConfig = grdMain.SelectedItem as DB.FormConfiguration;
                int i = grdMain.Items.IndexOf(grdMain.SelectedItem);
                // The neighbour is taken by grid position i - 1, not by Order value, so the swap
                // relies on grid order matching Order.
                if (frmConfig != null && frmConfig.Order > 1)
                {
                    frmConfig.Order = frmConfig.Order - 1;
                    frmConfig = grdMain.Items[i - 1] as DB.FormConfiguration;
                    frmConfig.Order = frmConfig.Order + 1;
                    context.SaveChanges();
                    context.Dispose();
                    context = new Entities();
                    context.FormConfigurations.OrderBy(x => x.Order).Load();
                    grdMain.ItemsSource = context.FormConfigurations.Local;
                    grdMain.SelectedItem = grdMain.Items[i - 1];
                }
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }

        /// <summary>
        /// Mirror of cmdUp_Click: the selected row gets Order + 1 and the row at grid index i + 1
        /// gets Order - 1. The change is saved, the context and grid are rebuilt, and the selection
        /// moves to index i + 1.
        /// </summary>
        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DB.FormConfiguration frmConfig = grdMain.SelectedItem as DB.FormConfiguration;
                int i = grdMain.Items.IndexOf(grdMain.SelectedItem);
                // A row whose Order already equals the row count is treated as last and not moved.
                if (frmConfig != null && frmConfig.Order < grdMain.Items.Count)
                {
                    frmConfig.Order = frmConfig.Order + 1;
                    frmConfig = grdMain.Items[i + 1] as DB.FormConfiguration;
                    frmConfig.Order = frmConfig.Order - 1;
                    context.SaveChanges();
                    context.Dispose();
                    context = new Entities();
                    context.FormConfigurations.OrderBy(x => x.Order).Load();
                    grdMain.ItemsSource = context.FormConfigurations.Local;
                    grdMain.SelectedItem = grdMain.Items[i + 1];
                }
            }
            catch (Exception ex)
            {
                string stMsg = $"{ex.Message} InnerException: {(ex.InnerException != null ? ex.InnerException.Message : "")}";
                MessageBox.Show(stMsg, "Error");
                logger.Error(stMsg, ex);
            }
        }
    }
}
