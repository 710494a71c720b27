/*
 * Shows the files touched by a set of selected changesets in a grid whose rows can be copied to
 * the clipboard as an HTML table. The constructor only builds the columns. The file list is
 * fetched when the control loads, through the main window's task object, and is then bound as the
 * grid's items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Cordova.Utility;
using Cordova.UtilityClasses;

namespace Cordova.Controls
{
    /// <summary>
    /// Interaction logic for ChangesetFileGrid.xaml
    /// </summary>
    public partial class ChangesetFileGrid : UserControl
    {
        private RadPane pane;
        private RadPaneGroup paneGroup;
        private MainWindow parentWindow;
        /// <summary>
        /// Changesets whose files are listed; they are kept until load time and then passed to the
        /// file lookup.
        /// </summary>
        private List<UHistory> selectedChangesets;
        private ObservableCollection<UFile> uFileList;

        public ChangesetFileGrid(List<UHistory> selectedChangesets, RadPane pane, RadPaneGroup paneGroup, 
            MainWindow parentWindow)
        {
            InitializeComponent();
            this.pane = pane;
            this.paneGroup = paneGroup;
            this.parentWindow = parentWindow;
            this.selectedChangesets = selectedChangesets;

            // Extended selection and a check-box column let several rows be picked at once; the
            // two text columns bind to the FileName and FileType properties of each bound item.
            DataGridViewColumns dataGridViewColumns = new DataGridViewColumns(grdMain,
                System.Windows.Controls.SelectionMode.Extended);
            dataGridViewColumns.AddSelectionCheckBoxCol();
            dataGridViewColumns.AddROTextCol("File name", "FileName");
            dataGridViewColumns.AddROTextCol("File type", "FileType");

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set for the whole application while the lookup runs on the UI
            // thread, and it is cleared once the list is bound.
            Mouse.OverrideCursor = Cursors.Wait;

            uFileList = parentWindow.Tasks.GetFilesFromChangesets(selectedChangesets);
            grdMain.ItemsSource = uFileList;

            Mouse.OverrideCursor = null;
        }

        private void cmdCopyTable_Click(object sender, RoutedEventArgs e)
        {
            CopyHTMLTablesToClipboard copyHTMLTablesToClipboard =
                new CopyHTMLTablesToClipboard();
            // Hands the grid itself to the copy helper, which builds the table from it.
            copyHTMLTablesToClipboard.CopyChangesetFiles(grdMain);
        }
    }
}
