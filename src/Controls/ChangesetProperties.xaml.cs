/*
 * Shows one changeset's number, its comment and a tree of its changed items. On load it asks the
 * main window's tasks for the changeset info and for its change list. It fills the label and
 * comment box from the info, then passes the changes to a FileTreeView bound to the tree control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using Telerik.Windows.Controls;
using Cordova.UtilityClasses;

namespace Cordova.Controls
{
    /// <summary>
    /// Interaction logic for ChangesetProperties.xaml
    /// </summary>
    public partial class ChangesetProperties : System.Windows.Controls.UserControl
    {
        private int changesetId;
        private RadTreeViewItem resultTreeViewItem;
        private RadPane pane;
        private RadPaneGroup paneGroup;
        private MainWindow parentWindow;

        public ChangesetProperties(int changesetId, RadPane pane, RadPaneGroup paneGroup, MainWindow parentWindow)
        {
            InitializeComponent();
            this.changesetId = changesetId;
            this.pane = pane;
            this.paneGroup = paneGroup;
            this.parentWindow = parentWindow;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The info is used only for its comment; the changed items come from the separate call
            // below.
            TfvcChangeset changesetInfo = parentWindow.Tasks.GetChangesetInfo(changesetId);

            lblChangesetNumber.Content = "Changeset " + changesetId.ToString();
            txtComment.Text = changesetInfo.Comment;

            List<TfvcChange> tfsChangeList = parentWindow.Tasks.GetChangesetChanges(changesetId);
             
            FileTreeView fileTreeView = new FileTreeView(ctlTree);
            fileTreeView.RefreshChangesetChanges(tfsChangeList);
        }

        /// <summary>
        /// Returns the text after the last '/', e.g. "$/Proj/Main/a.cs" gives "a.cs"; with no '/'
        /// LastIndexOf is -1, so the whole path comes back.
        /// </summary>
        private string GetFile(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1, path.Length - path.LastIndexOf('/') - 1);
        }

        /// <summary>
        /// Returns everything before the last '/', e.g. "$/Proj/Main/a.cs" gives "$/Proj/Main"; a
        /// path with no '/' passes -1 as the length and Substring throws.
        /// </summary>
        private string GetFolder(string path)
        {
            return path.Substring(0, path.LastIndexOf('/'));
        }
    }
}
