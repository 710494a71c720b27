/*
 * Lets the user add, edit, delete and reorder the report tabs of one report configuration in a
 * grid. The tabs load into an Entity Framework context, and its Local collection is the grid's
 * items source. Grid edits therefore change tracked entities, and these are saved when a row edit
 * ends or a row unloads. The type and branch columns are combo boxes fed from lookup sets; each
 * branch list comes from its own context. Deleting or moving a tab rewrites the Order values and
 * saves them, then swaps in a fresh context and rebinds the grid. Every handler catches
 * exceptions, shows the message and logs it.
 */
using Cordova.DB;
using Cordova.UtilityClasses;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using log4net;
using System.Data.Entity;
using System.Linq;
using Microsoft.IdentityModel.Tokens;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for ReportTabConfiguration.xaml
    /// </summary>
    public partial class ReportTabConfiguration : Window
    {
        /// <summary>
        /// Single logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Tracks the tabs shown in the grid and the report types; ReOrderTable and the move
        /// buttons dispose and replace it, so any entity taken from it before such a call is no
        /// longer tracked afterwards.
        /// </summary>
        private Entities context;
        /// <summary>
        /// Used only for the source branch combo list and kept until the window closes.
        /// </summary>
        private Entities sourceBranchContext;
        /// <summary>
        /// Same for the target branch combo list, kept apart so each branch column gets its own
        /// Branches.Local collection.
        /// </summary>
        private Entities targetBranchContext;
        /// <summary>
        /// Restricts every tab query to one configuration and is stamped onto each new tab.
        /// </summary>
        private int reportConfigId;

        public ReportTabConfiguration(int reportConfigId)
        {
            try
            {
                InitializeComponent();
                this.reportConfigId = reportConfigId;

            }
            catch (Exception ex)
            {
                // Joins outer and inner exception messages, e.g. "X InnerException: Y", or "X
                // InnerException: " with nothing after it when there is no inner exception; the
                // same pattern recurs in every handler of both windows.
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: Window_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                context = new Entities();
                sourceBranchContext = new Entities();
                targetBranchContext = new Entities();

                // Loads only this configuration's tabs, ordered by Order, into the local cache;
                // Local is an observable collection, so rows the grid adds or removes are added to
                // or removed from the context and picked up by the next SaveChanges.
                context.ReportTabs.Where(x => x.ReportConfigId == reportConfigId).OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.ReportTabs.Local;

                //Setup column formats
                DataGridViewColumns col = new DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Single);

                col.AddTextCol("", "ReportTabId", false);
                col.AddTextCol("", "ReportConfigId", false);

                // The lookup set is loaded before its Local collection is handed to the combo
                // column; otherwise that collection would have nothing in it.
                context.ReportTypes.Load();
                col.AddComboBoxCol("Type", "ReportTypeId", "ReportTypeDesc", "ReportTypeId", context.ReportTypes.Local).IsFilterable = false;
                col.AddTextCol("Description", "ReportTabDesc", true).IsFilterable = false;

                sourceBranchContext.Branches.Load();
                col.AddComboBoxCol("Source branch", "SourceBranchId", "Path", "BranchId", sourceBranchContext.Branches.Local).IsFilterable = false;
                targetBranchContext.Branches.Load();
                col.AddComboBoxCol("Target branch", "TargetBranchId", "Path", "BranchId", targetBranchContext.Branches.Local).IsFilterable = false;

            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: Window_Closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The null-conditional calls cover a window closed before Window_Loaded created these
            // contexts or after it failed partway.
            sourceBranchContext?.Dispose();
            targetBranchContext?.Dispose();
        }

        /// <summary>
        /// Event: cmdNew_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts an insert row; the grid then raises AddingNewDataItem, where the new tab
                // gets its defaults.
                grdMain.BeginInsert();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: cmdDelete_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Confirmed tabs are gathered first and removed afterwards, because removing them
                // from the source while enumerating SelectedItems would change the selection being
                // iterated. Each selected tab gets its own prompt, and answering No keeps just
                // that tab.
                ObservableCollection<ReportTab> myTemp = new ObservableCollection<ReportTab>();

                foreach (ReportTab tab in grdMain.SelectedItems)
                {
                    if (MessageBox.Show("Are you sure you want to delete tab: '" + tab.ReportTabDesc + "'.", "Delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    {
                        myTemp.Add(tab);
                    }
                }

                foreach (ReportTab tab in myTemp)
                {
                    ((ObservableCollection<ReportTab>)grdMain.ItemsSource).Remove(tab);
                }
                // Removing from the bound Local collection marks those tabs deleted, so this save
                // deletes them; the save and the reorder still run when nothing was confirmed.
                context.SaveChanges();

                // Renumbers the remaining tabs so their Order values run 1..n without gaps, which
                // the move buttons rely on.
                ReOrderTable();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Method: ReOrderTable
        /// </summary>
        private void ReOrderTable()
        {
            try
            {
                // The old context is dropped so the renumbering starts from a fresh read of the
                // database rather than from tracked state.
                context.Dispose();
                context = new Entities();
                context.ReportTabs.Where(x => x.ReportConfigId == reportConfigId).OrderBy(x => x.Order).Load();

                // Assigns 1, 2, 3 and so on in the loaded order: orders 1, 2, 4, 5 left after
                // deleting tab 3 become 1, 2, 3, 4.
                int i = 0;
                foreach (ReportTab tab in context.ReportTabs.Local)
                {
                    i++;
                    tab.Order = i;
                }
                context.SaveChanges();

                // A second fresh context and rebind make the grid show the saved values on newly
                // loaded entities, not on ones tracked by the context just disposed.
                context.Dispose();
                context = new Entities();
                context.ReportTabs.Where(x => x.ReportConfigId == reportConfigId).OrderBy(x => x.Order).Load();

                grdMain.ItemsSource = context.ReportTabs.Local;

            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: grdMain_RowEditEnded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdMain_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            try
            {
                // Saves whatever the context tracks once a row edit ends; this is how new rows and
                // edited cells reach the database.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: grdMain_RowUnloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdMain_RowUnloaded(object sender, RowUnloadedEventArgs e)
        {
            try
            {
                // Also saves when the grid unloads a row, so pending changes are written even
                // without an edit-ended event.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: grdMain_AddingNewDataItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdMain_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            try
            {
                ReportTab reportTab = new ReportTab();
                // A new tab belongs to the current configuration, starts with type 0 and goes to
                // the end: with 3 rows shown, its Order becomes 4.
                reportTab.ReportConfigId = reportConfigId;
                reportTab.ReportTypeId = 0;
                reportTab.Order = grdMain.Items.Count + 1;

                e.NewObject = reportTab;
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Event: grdMain_RowValidating
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdMain_RowValidating(object sender, GridViewRowValidatingEventArgs e)
        {
            try
            {
                // Deleting a row skips the checks.
                if (e.EditOperationType == GridViewEditOperationType.Delete) return;

                ReportTab reportTab = e.Row.DataContext as ReportTab;

                // The three checks are independent, so one row can report several cell errors at
                // once; a description made only of spaces passes this test.
                if(reportTab.ReportTabDesc.IsNullOrEmpty())
                {
                    GridViewCellValidationResult cell = new GridViewCellValidationResult();
                    cell.PropertyName = "ReportTabDesc";
                    cell.ErrorMessage = "Description is required.";
                    e.ValidationResults.Add(cell);
                    e.IsValid = false;
                }

                // A source branch of 0 counts as not chosen.
                if (reportTab.SourceBranchId == 0)
                {
                    GridViewCellValidationResult cell = new GridViewCellValidationResult();
                    cell.PropertyName = "SourceBranchId";
                    cell.ErrorMessage = "Source branch id is required.";
                    e.ValidationResults.Add(cell);
                    e.IsValid = false;
                }

                // A target branch is required only when the type is 1; null and 0 both count as
                // missing.
                if (reportTab.ReportTypeId == 1 && (reportTab.TargetBranchId == null || reportTab.TargetBranchId == 0))
                {
                    GridViewCellValidationResult cell = new GridViewCellValidationResult();
                    cell.PropertyName = "TargetBranchId";
                    cell.ErrorMessage = "Target branch id is required.";
                    e.ValidationResults.Add(cell);
                    e.IsValid = false;
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportTab selectedItem = grdMain.SelectedItem as ReportTab;
                // i is the tab's position in the grid; the swap assumes the row above sits at i-1
                // with the next lower Order, as ReOrderTable leaves the numbering.
                int i = grdMain.Items.IndexOf(grdMain.SelectedItem);

                // The first tab, with Order 1, cannot move up.
                if (selectedItem != null && selectedItem.Order > 1)
                {
                    // Swaps Order with the tab above: a selected tab at position 2 with Order 3
                    // becomes 2, and the tab at position 1 goes from 2 to 3.
                    selectedItem.Order = selectedItem.Order - 1;
                    selectedItem = grdMain.Items[i - 1] as ReportTab;
                    selectedItem.Order = selectedItem.Order + 1;

                    context.SaveChanges();

                    // Reloading into a fresh context re-sorts the grid by the new Order values;
                    // the moved tab now sits at position i-1 and is reselected, so repeated clicks
                    // keep moving it.
                    context.Dispose();
                    context = new Entities();
                    context.ReportTabs.Where(x => x.ReportConfigId == reportConfigId).OrderBy(x => x.Order).Load();
                    grdMain.ItemsSource = context.ReportTabs.Local;
                    grdMain.SelectedItem = grdMain.Items[i - 1];
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message + " InnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "");
                MessageBox.Show(message, "Error");
                logger.Error(message, ex);
            }
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportTab selectedItem = grdMain.SelectedItem as ReportTab;
                int i = grdMain.Items.IndexOf(grdMain.SelectedItem);

                // The last tab cannot move down, because its Order equals the row count; with 4
                // rows, Order 4 stops here.
                if (selectedItem != null && selectedItem.Order < grdMain.Items.Count)
                {
                    // Mirror of the move up: the selected tab gains 1 and the tab below, at
                    // position i+1, loses 1.
                    selectedItem.Order = selectedItem.Order + 1;
                    selectedItem = grdMain.Items[i + 1] as ReportTab;
                    selectedItem.Order = selectedItem.Order - 1;

                    context.SaveChanges();

                    // After the reload the moved tab sits at position i+1, where it is selected
                    // again.
                    context.Dispose();
                    context = new Entities();
                    context.ReportTabs.Where(x => x.ReportConfigId == reportConfigId).OrderBy(x => x.Order).Load();
                    grdMain.ItemsSource = context.ReportTabs.Local;
                    grdMain.SelectedItem = grdMain.Items[i + 1];
                }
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
