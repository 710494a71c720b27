/*
 * Lets the user pick one work item from a combo box of all work items, newest id first, with the
 * given id preselected. OK stores the chosen row in selectedItem and closes with DialogResult
 * true.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Cordova.DB;
using log4net;

namespace Cordova.Forms
{
    /// <summary>
    /// Interaction logic for WorkItemSelector.xaml
    /// </summary>
    public partial class WorkItemSelector : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int workItemId;
        public WorkItemsComboView selectedItem;

        public WorkItemSelector(int workItemId)
        {
            InitializeComponent();
            this.workItemId = workItemId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (Entities context = new Entities())
                {
                    // ToList runs the query before the context is disposed, so the combo box holds
                    // plain loaded objects.
                    cboWorkItem.ItemsSource = context.WorkItemsComboViews.OrderByDescending(x => x.WorkItemId).ToList();
                }
                cboWorkItem.SelectedValue = workItemId;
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
            selectedItem = cboWorkItem.SelectedItem as WorkItemsComboView;
            // With no item chosen, OK does nothing and the window stays open.
            if (selectedItem != null)
            {
                DialogResult = true;
            }
        }
    }
}
