/*
 * Shows the given build errors in grdMain with three columns named after BuildError's Model, Path
 * and Message, and hands that grid to SaveToExcel when the export button is clicked.
 */
using System.Collections.Generic;
using System.Windows;
using Cordova.UtilityClasses;

namespace Cordova.Forms.BuildErrors
{
    public partial class BuildErrors : System.Windows.Window
    {
        public BuildErrors(List<BuildError> errors)
        {
            InitializeComponent();
            DataGridViewColumns dataGridView = new DataGridViewColumns(grdMain);
            dataGridView.AddROTextCol("Model", "Model");
            dataGridView.AddROTextCol("Path", "Path");
            dataGridView.AddROTextCol("Message", "Message");
            grdMain.ItemsSource = errors;
        }

        private void cmdExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            new SaveToExcel().SaveBuildErrorsToExcel(grdMain);
        }
    }
}
