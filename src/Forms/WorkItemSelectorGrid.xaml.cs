/*
 * A dialog that lists every work item in the database in a multi-select grid with a checkbox
 * column. The constructor loads the WorkItems table into the context and binds the grid to the
 * context's local collection. Window_Loaded adds read-only Id and Description columns. A selection
 * change copies the first selected item's id into txtSelectedItem, and OK is accepted only when
 * that box holds non-blank text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.IdentityModel.Tokens;
using Telerik.Windows.Controls;
using Cordova.DB;

namespace Cordova.Forms
{
    /// <summary>
    /// Interaction logic for WorkItemSelectorGrid.xaml
    /// </summary>
    public partial class WorkItemSelectorGrid : Window
    {
        Entities context;

        public WorkItemSelectorGrid()
        {
            InitializeComponent();
            context = new Entities();
            // Load reads the whole WorkItems table into the context, and Local then exposes those
            // tracked entities as an observable collection for the grid.
            context.WorkItems.Load();
            grdMain.ItemsSource = context.WorkItems.Local;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cordova.UtilityClasses.DataGridViewColumns dataGridViewColumns = new UtilityClasses.DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Multiple);

            dataGridViewColumns.AddSelectionCheckBoxCol();
            GridViewDataColumn c2 = dataGridViewColumns.AddTextCol("Id", "WorkItemId", true);
            c2.IsReadOnly = true;
            GridViewDataColumn c3 = dataGridViewColumns.AddTextCol("Description", "Description", true);
            c3.IsReadOnly = true;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // Text that is blank or only whitespace keeps the dialog open.
            if (this.txtSelectedItem.Text.Trim().IsNullOrEmpty())
            {
                return;
            }
            this.DialogResult = true;
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }

        private void grdMain_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            // Multiple selection is allowed, but only the first item in SelectedItems sets the
            // text. Clearing the selection leaves the previous id in place.
            if (this.grdMain.SelectedItems.Count > 0)
            {
                WorkItem row = this.grdMain.SelectedItems[0] as WorkItem;
                this.txtSelectedItem.Text = row.WorkItemId.ToString();
            }
        }
    }
}
