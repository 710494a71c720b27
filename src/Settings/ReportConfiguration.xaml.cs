/*
 * Shows the report configurations in a Telerik grid, where the user can add, edit, delete and
 * reorder them. The grid is bound to the Local collection of an Entity Framework context that has
 * been loaded sorted by Order. Row edits, row unloads, deletions and window closing each call
 * SaveChanges on that shared context. Moving a row up or down swaps its Order with the
 * neighbouring row, saves, then replaces the context and rebinds the grid. Deletion renumbers
 * Order from 1 in the same way. Each handler catches its own exceptions, shows the message and any
 * inner message, and logs them.
 */
using Cordova.DB;
using Cordova.UtilityClasses;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using log4net;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for ReportConfiguration.xaml
    /// </summary>
    public partial class ReportConfiguration : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in Window_Loaded and replaced by ReOrderTable and the move handlers; the grid's
        /// items always belong to whichever instance is current, so the grid must be rebound
        /// whenever this is replaced.
        /// </summary>
        private Entities context;
        /// <summary>
        /// Used only on closing, to make the main window rebuild its reports menu.
        /// </summary>
        private MainWindow mainForm;

        public ReportConfiguration(MainWindow mainForm)
        {
            try
            {
                InitializeComponent();
                this.mainForm = mainForm;
            }
            catch(Exception ex)
            {
                // Only the first level of inner exception is added to the text; deeper inner
                // messages appear only in the logged exception.
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                context = new Entities();
                // Load fills the context's Local collection, which the grid then edits directly:
                // rows added to or removed from it become inserts or deletes on the next
                // SaveChanges.
                context.ReportConfigurations.OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.ReportConfigurations.Local;

                Cordova.UtilityClasses.DataGridViewColumns dgc = new Cordova.UtilityClasses.DataGridViewColumns(grdMain, SelectionMode.Single);
                // Hidden key column with an empty header.
                dgc.AddTextCol("", "ReportConfigId", false);
                Telerik.Windows.Controls.GridViewColumn col = dgc.AddTextCol("Description", "ReportConfigDesc", true);
                col.Width = 400;
                col.IsFilterable = false;
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
        }

		/// <summary>
		/// Saves after every row edit ends, so each committed row change reaches the database at
		/// once.
		/// </summary>
		private void grdMain_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
		{
            try
            {
                context.SaveChanges();
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		/// <summary>
		/// Also saves when the grid unloads a row, so pending changes are written even if no
		/// edit-ended event has saved them.
		/// </summary>
		private void grdMain_RowUnloaded(object sender, Telerik.Windows.Controls.GridView.RowUnloadedEventArgs e)
		{
            try
            {
                context.SaveChanges();
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		private void Save()
		{
            try
            {
                // Commits any cell still in edit mode into its entity first; otherwise the value
                // being typed would not be part of the SaveChanges.
                grdMain.CommitEdit();
                context.SaveChanges();
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
            try
            {
                // Save catches its own errors, so the menu refresh still runs when saving fails.
                Save();
                mainForm.RefreshReportsMenuStrip();
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		private void cmdNew_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                // Starting an insert raises AddingNewDataItem, which supplies the new entity.
                grdMain.BeginInsert();
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		private void cmdDelete_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                ObservableCollection<Cordova.DB.ReportConfiguration> tmpItems = new ObservableCollection<Cordova.DB.ReportConfiguration>();
                // Asks once per selected row and collects only the confirmed rows. Removal happens
                // in a second loop because removing items from the source while enumerating
                // SelectedItems would change that collection during enumeration.
                foreach (Cordova.DB.ReportConfiguration pl in grdMain.SelectedItems)
                {
                    if (MessageBox.Show("Are you sure you want to delete form configuration: '" + pl.ReportConfigDesc + "'.", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        tmpItems.Add(pl);
                }
                // The cast assumes ItemsSource is still the context's Local collection, as both
                // loading and ReOrderTable set it. Removing from it marks the entity as deleted.
                foreach (Cordova.DB.ReportConfiguration pl in tmpItems)
                {
                    ((ObservableCollection<Cordova.DB.ReportConfiguration>)grdMain.ItemsSource).Remove(pl);
                }
                context.SaveChanges();
                // Deletion leaves gaps in Order. For example, 1,2,3,4 with 2 deleted becomes
                // 1,3,4, and renumbering makes it 1,2,3 again.
                ReOrderTable();
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		/// <summary>
		/// Uses a fresh context to reload rows sorted by Order and number them 1..n in that
		/// sequence. After saving, it loads another fresh context so the grid is rebound to a
		/// collection sorted by the new numbers.
		/// </summary>
		private void ReOrderTable()
		{
            try
            {
                context.Dispose();
                context = new Entities();
                context.ReportConfigurations.OrderBy(x => x.Order).Load();

                // reorder table
                int order = 0;
                // Relies on Local listing the entities in the order the sorted query loaded them.
                foreach (Cordova.DB.ReportConfiguration rc in context.ReportConfigurations.Local)
                {
                    order += 1;
                    rc.Order = order;
                }
                context.SaveChanges();

                context.Dispose();
                context = new Entities();
                context.ReportConfigurations.OrderBy(x => x.Order).Load();
                grdMain.ItemsSource = context.ReportConfigurations.Local;
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		private void cmdEdit_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                // Saves first so any pending edits are in the database before the tab
                // configuration dialog opens with the id. A row whose ReportConfigId is still 0
                // opens no dialog.
                Save();
                if (grdMain.SelectedItems.Count == 1)
                {
                    var rc = (Cordova.DB.ReportConfiguration)grdMain.SelectedItems[0];
                    if (rc != null && rc.ReportConfigId != 0)
                        new ReportTabConfiguration(rc.ReportConfigId) { Owner = this }.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
        }

		private void grdMain_RowValidating(object sender, GridViewRowValidatingEventArgs e)
		{
            try
            {
                // Deletes are not checked, so a row can be removed even if its description is
                // empty.
                if (e.EditOperationType == GridViewEditOperationType.Delete)
                    return;

                // New rows start with an empty description (see AddingNewDataItem), so they cannot
                // be committed until one is typed. The error is attached to the description cell.
                if (string.IsNullOrEmpty((e.Row.DataContext as Cordova.DB.ReportConfiguration).ReportConfigDesc))
                {
                    var valres = new GridViewCellValidationResult();
                    valres.PropertyName = "ReportConfigDesc";
                    valres.ErrorMessage = "Description is required.";
                    e.ValidationResults.Add(valres);
                    e.IsValid = false;
                }
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		/// <summary>
		/// Swaps Order with the row above. For example, the selected row at index 2 with Order 3
		/// becomes 2, and the row at index 1 with Order 2 becomes 3. After reloading, index 1 is
		/// reselected. This works because contiguous numbering keeps each row's grid index equal to
		/// Order minus 1.
		/// </summary>
		private void cmdUp_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                var rc = grdMain.SelectedItem as Cordova.DB.ReportConfiguration;

                var index = grdMain.Items.IndexOf(grdMain.SelectedItem);
                // Order 1 is the top row and cannot move up.
                if (rc != null && rc.Order > 1)
                {
                    // move selected row up 1
                    rc.Order -= 1;
                    rc = grdMain.Items[index - 1] as Cordova.DB.ReportConfiguration;
                    rc.Order += 1;
                    context.SaveChanges();

                    // A new context is needed so Local comes back sorted by the swapped Order
                    // values; rebinding the grid to it also invalidates the previous row objects.
                    context.Dispose();
                    context = new Entities();
                    context.ReportConfigurations.OrderBy(x => x.Order).Load();
                    grdMain.ItemsSource = context.ReportConfigurations.Local;
                    grdMain.SelectedItem = grdMain.Items[index - 1];
                }
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		/// <summary>
		/// Mirror of cmdUp_Click: swaps Order with the row below and reselects it at index + 1.
		/// </summary>
		private void cmdDown_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                var rc = grdMain.SelectedItem as Cordova.DB.ReportConfiguration;

                var index = grdMain.Items.IndexOf(grdMain.SelectedItem);
                // With 5 rows, the row with Order 5 is the bottom one and this test stops it from
                // moving.
                if (rc != null && rc.Order < grdMain.Items.Count)
                {
                    rc.Order += 1;
                    rc = grdMain.Items[index + 1] as Cordova.DB.ReportConfiguration;
                    rc.Order -= 1;
                    context.SaveChanges();

                    context.Dispose();
                    context = new Entities();
                    context.ReportConfigurations.OrderBy(x => x.Order).Load();
                    grdMain.ItemsSource = context.ReportConfigurations.Local;
                    grdMain.SelectedItem = grdMain.Items[index + 1];
                } 
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}

		/// <summary>
		/// Supplies the entity for a grid insert. Order is Items.Count + 1, so with 4 rows the new
		/// one gets 5 and lands last. The empty description forces validation to require one.
		/// </summary>
		private void grdMain_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
		{
            try
            {
                Cordova.DB.ReportConfiguration entity = new Cordova.DB.ReportConfiguration();
                entity.Order = grdMain.Items.Count + 1;
                entity.ReportConfigDesc = "";
                e.NewObject = entity;
            }
            catch(Exception ex)
            {
                var strMessage = string.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strMessage, "Error");
                logger.Error(strMessage, ex);
            }
		}
	}
}
