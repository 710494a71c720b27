/*
 * A dialog that lists the team projects returned by parentWindow.Tasks.GetProjects and lets the
 * user pick one. Window_Loaded copies each project into a Project row and binds the grid. OK
 * stores the chosen name and sets DialogResult to true, which closes a dialog opened with
 * ShowDialog. The caller can then read SelectedProject.
 */
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Cordova.Forms.Projects
{
    /// <summary>
    /// A grid row holding the name and server path copied from a TeamProject.
    /// </summary>
    public class Project
    {
        public string Name { get; set; }
        public string ServerItem { get; set; }
    }

    /// <summary>
    /// Interaction logic for Projects.xaml
    /// </summary>
    public partial class Projects : Window
    {
        private ObservableCollection<Project> projectList;
        private string selectedProject;
        private MainWindow parentWindow;


        public Projects(MainWindow parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
        }

        /// <summary>
        /// Null unless OK was pressed with a row selected.
        /// </summary>
        public string SelectedProject()
        {
            return selectedProject;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            projectList = new ObservableCollection<Project>();
            TeamProject[] teamProjects = parentWindow.Tasks.GetProjects();

            foreach (TeamProject teamProject in teamProjects)
            {
                Project project = new Project();
                project.Name = teamProject.Name;
                project.ServerItem = teamProject.ServerItem;
                projectList.Add(project);
            }
            this.grdMain.ItemsSource = projectList;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            Project selectedProject = grdMain.SelectedItems.Count > 0 ? (Project)grdMain.SelectedItems[0] : null;
            // Pressing OK with no row selected leaves the dialog open and the selection unset.
            if (selectedProject != null)
            {
                this.selectedProject = selectedProject.Name;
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
