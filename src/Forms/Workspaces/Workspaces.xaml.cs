/*
 * A dialog that lists the workspaces returned by parentWindow.Tasks.GetWorkspaces and lets the
 * user pick one. Window_Loaded turns each version-control Workspace into a local Workspace row and
 * binds the grid. OK stores the selected row's name and sets DialogResult to true, which closes a
 * dialog opened with ShowDialog. The caller can then read SelectedWorkspace.
 */
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Cordova.Forms.Workspaces
{
    /// <summary>
    /// A grid row with the workspace name, the owner's display name and the count of its folder
    /// mappings.
    /// </summary>
    public class Workspace
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public int Mappings { get; set; }
    }

    /// <summary>
    /// Interaction logic for Workspaces.xaml
    /// </summary>
    public partial class Workspaces : Window
    {
        private ObservableCollection<Workspace> workspaceList;
        private string selectedWorkspace;
        private MainWindow parentWindow;

        public Workspaces(MainWindow parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
        }

        /// <summary>
        /// Null unless OK was pressed with a row selected.
        /// </summary>
        public string SelectedWorkspace()
        {
            return selectedWorkspace;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            workspaceList = new ObservableCollection<Workspace>();
            var workspaceInfos = parentWindow.Tasks.GetWorkspaces();
            foreach (Microsoft.TeamFoundation.VersionControl.Client.Workspace workspaceInfo in workspaceInfos)
            {
                Workspace workspace = new Workspace();
                workspace.Name = workspaceInfo.Name;
                workspace.Owner = workspaceInfo.OwnerDisplayName;
                // This counts the entries in the workspace's Folders array; it does not list the
                // mapped paths.
                workspace.Mappings = workspaceInfo.Folders.Length;
                workspaceList.Add(workspace);
            }

            this.grdMain.ItemsSource = workspaceList;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            Workspace selectedWorkspace = grdMain.SelectedItems.Count > 0 ? (Workspace)grdMain.SelectedItems[0] : null;
            // Pressing OK with no row selected leaves the dialog open and the selection unset.
            if (selectedWorkspace != null)
            {
                this.selectedWorkspace = selectedWorkspace.Name;
                DialogResult = true;
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
    }
}
