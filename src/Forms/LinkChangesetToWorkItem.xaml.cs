/*
 * Links a set of changesets to one work item that the user types or picks. The work item selector
 * only fills the text box. cmdOK_Click validates that text, moves each changeset onto the work
 * item through parentWindow.Tasks, refreshes the calling grid and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Cordova.Controls;
using Cordova.Utility;
using log4net;

namespace Cordova.Forms
{
    /// <summary>
    /// Interaction logic for LinkChangesetToWorkItem.xaml
    /// </summary>
    public partial class LinkChangesetToWorkItem : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IGridControl gridControl;
        private List<UHistory> historyItems;
        private MainWindow parentWindow;

        public LinkChangesetToWorkItem(IGridControl gridControl, List<UHistory> historyItems, MainWindow parentWindow)
        {
            InitializeComponent();
            this.gridControl = gridControl;
            this.historyItems = historyItems;
            this.parentWindow = parentWindow;
        }

        private void cmdSelectWorkItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WorkItemSelectorGrid workItemSelectorGrid = new WorkItemSelectorGrid();
                workItemSelectorGrid.Owner = this;
                // Text is taken only when the selector is confirmed; a cancelled selector leaves
                // the box as it was.
                if (workItemSelectorGrid.ShowDialog() == true)
                {
                    txtWorkItem.Text = workItemSelectorGrid.txtSelectedItem.Text.Trim();
                }
            }
            catch (Exception l_exc)
            {
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // Rejects text that is not a positive whole number, such as "abc" or "0"; " 42 " is
            // trimmed and accepted as 42.
            if (!int.TryParse(txtWorkItem.Text.Trim(), out int workItemId) || workItemId <= 0)
            {
                MessageBox.Show("Enter a numeric work item id.");
                return;
            }
            try
            {
                // If a call throws, the changesets already handled stay relinked and the dialog
                // stays open.
                foreach (UHistory history in historyItems)
                {
                    // Existing links are removed first, so each changeset ends up linked to this
                    // work item alone.
                    parentWindow.Tasks.UnlinkChangesetFromAllWorkItems(history.ChangesetId);
                    parentWindow.Tasks.LinkChangesetToWorkItem(history.ChangesetId, workItemId);
                }
                gridControl.RefreshControl();
                DialogResult = true;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }
    }
}
