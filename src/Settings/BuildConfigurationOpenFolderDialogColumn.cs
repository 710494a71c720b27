/*
 * Defines a grid column whose cells each hold a "..." button. Clicking it opens a folder dialog
 * prefilled with the row's BuildConfiguration.MetadataPath. On OK it stores the chosen folder
 * there and rebinds the grid so the row shows the new value.
 */
using log4net;
using System.Reflection;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Cordova.Settings
{
    public class BuildConfigurationOpenFolderDialogColumn : GridViewColumn
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            RadButton button = new RadButton { Content = "..." };
            button.Click += this.button_Click;
            return button;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The button is the cell's content from CreateCellElement, so its Parent is the cell
            // and the cell's DataContext is the row item.
            GridViewCell senderCell = ((RadButton)sender).Parent as GridViewCell;
            RadGridView grid = senderCell.ParentDataControl as RadGridView;
            DB.BuildConfiguration item = senderCell.DataContext as DB.BuildConfiguration;
            RadOpenFolderDialog folderDialog = new RadOpenFolderDialog();
            folderDialog.FileName = item.MetadataPath;
            folderDialog.ShowDialog();

            if (folderDialog.DialogResult == true)
            {
                item.MetadataPath = folderDialog.FileName;
                grid.Rebind();
            }
        }
    }
}
