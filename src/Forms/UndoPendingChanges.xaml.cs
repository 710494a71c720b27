/*
 * Shows the given pending changes in a multi-select grid with a selection checkbox per row. OK
 * only closes the window with DialogResult true; the window undoes nothing itself and leaves the
 * rows bound to the collection the caller passed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Cordova.Utility;
using Cordova.UtilityClasses;

namespace Cordova.Forms
{
    /// <summary>
    /// Interaction logic for UndoPendingChanges.xaml
    /// </summary>
    public partial class UndoPendingChanges : Window
    {
        public UndoPendingChanges(ObservableCollection<UUndoPendingChanges> undoPendingChanges)
        {
            InitializeComponent();

            DataGridViewColumns dataGridViewColumns = new DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Multiple);
            dataGridViewColumns.AddSelectionCheckBoxCol();
            dataGridViewColumns.AddROTextCol("Path", "Path");
            grdMain.ItemsSource = undoPendingChanges;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
