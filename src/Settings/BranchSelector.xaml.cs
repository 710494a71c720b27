/*
 * Shows a modal dialog where the user picks a server folder path from a tree rooted at "$/" plus
 * the ADOProject setting. On load it adds the root node and fills two levels below it through
 * parentWindow.Tasks.GetFolders. Each node carries a BranchSelectorTag holding its full server
 * path and whether its children have been fetched. When a node expands, each of its children that
 * has not been fetched yet is loaded, so the children of a visible node are already present when
 * it opens. Selecting a node copies its full path into txtSelectedItem, and the caller reads it
 * through SelectedPath after OK closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows;
using log4net;
using System.Reflection;
using Microsoft.IdentityModel.Tokens;

namespace Cordova.Settings
{
    /// <summary>
    /// Interaction logic for BranchSelector.xaml
    /// </summary>
    public partial class BranchSelector : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the Tasks object that every folder query goes through, so it must be set before
        /// Window_Loaded runs.
        /// </summary>
        MainWindow parentWindow;

        public BranchSelector(MainWindow parentWindow)
        {
            try
            {
                InitializeComponent();
                this.parentWindow = parentWindow;
            }
            catch (Exception ex)
            {
                // The message joins the exception's text with its inner exception's text, is shown
                // and logged, and the exception is then swallowed, so the caller still gets a
                // window object.
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        /// <summary>
        /// Returns whatever txtSelectedItem holds, which ctlTreeView_Selected fills with a node's
        /// full server path; callers read it after ShowDialog returns true.
        /// </summary>
        public string SelectedPath()
        {
            return txtSelectedItem.Text;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For example, if ADOProject is "Proj", the root path is "$/Proj".
                var rootPath = "$/" + Properties.Settings.Default.ADOProject;
                parentWindow.Tasks.GetFolders(rootPath);

                BranchSelectorTag BranchSelectorTag = new BranchSelectorTag();
                // The root is marked as loaded because ExpandTwoLevels fills its children below,
                // and the expand handler only looks at the flags of the expanded node's children.
                BranchSelectorTag.ChildrenLoaded = true;
                BranchSelectorTag.FullPath = rootPath;

                Telerik.Windows.Controls.RadTreeViewItem parentItem = new Telerik.Windows.Controls.RadTreeViewItem();
                parentItem.DefaultImageSrc = "/images/FolderClosed.png";
                // The root starts expanded so the first level of folders is visible at once.
                parentItem.IsExpanded = true;
                parentItem.Header = rootPath;
                parentItem.Tag = BranchSelectorTag;
                ctlTreeView.Items.Add(parentItem);

                ExpandTwoLevels(rootPath, parentItem);
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        /// <summary>
        /// Adds the folders directly under path as children of parentItem, and the subfolders of
        /// each of them as grandchildren. This costs one GetFolders call for path plus one call per
        /// child folder. Children are flagged as loaded because their own children are added here.
        /// Grandchildren are flagged as not loaded, so ctlTreeView_Expanded fetches their children
        /// when their parent opens.
        /// </summary>
        private void ExpandTwoLevels(string path, Telerik.Windows.Controls.RadTreeViewItem parentItem)
        {
            try
            {
                // Shows a wait cursor while the folder queries run; both the normal path and the
                // catch reset it, so an exception does not leave the cursor stuck.
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (var item1 in parentWindow.Tasks.GetFolders(path))
                {
                    BranchSelectorTag BranchSelectorTag = new BranchSelectorTag();
                    BranchSelectorTag.ChildrenLoaded = true;
                    BranchSelectorTag.FullPath = item1.ServerItem;

                    Telerik.Windows.Controls.RadTreeViewItem folderItem = new Telerik.Windows.Controls.RadTreeViewItem();
                    folderItem.DefaultImageSrc = "/images/FolderClosed.png";
                    folderItem.IsExpanded = false;
                    // Trims the parent path and one separator off the header. For path "$/Proj"
                    // (length 6) and ServerItem "$/Proj/Main" (length 11), Substring(7, 4) gives
                    // "Main". A ServerItem shorter than path plus one character throws, and the
                    // catch below handles it.
                    folderItem.Header = item1.ServerItem.Substring(path.Length + 1, item1.ServerItem.Length - path.Length - 1);
                    folderItem.Tag = BranchSelectorTag;
                    parentItem.Items.Add(folderItem);

                    foreach (var item2 in parentWindow.Tasks.GetFolders(item1.ServerItem))
                    {
                        BranchSelectorTag BranchSelectorTag2 = new BranchSelectorTag();
                        // Grandchildren are flagged as not loaded; their children come later
                        // through ctlTreeView_Expanded.
                        BranchSelectorTag2.ChildrenLoaded = false;
                        BranchSelectorTag2.FullPath = item2.ServerItem;

                        Telerik.Windows.Controls.RadTreeViewItem subFolderItem = new Telerik.Windows.Controls.RadTreeViewItem();
                        subFolderItem.DefaultImageSrc = "/images/FolderClosed.png";
                        subFolderItem.IsExpanded = false;
                        // Same trimming as above, relative to the first-level folder's path.
                        subFolderItem.Header = item2.ServerItem.Substring(item1.ServerItem.Length + 1, item2.ServerItem.Length - item1.ServerItem.Length - 1);
                        subFolderItem.Tag = BranchSelectorTag2;
                        folderItem.Items.Add(subFolderItem);
                    }

                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        /// <summary>
        /// When a node expands, each child still flagged as not loaded gets ExpandTwoLevels, which
        /// adds that child's children and grandchildren. Nodes that are already loaded are skipped,
        /// so expanding the same node again adds nothing.
        /// </summary>
        private void ctlTreeView_Expanded(object sender, RadRoutedEventArgs e)
        {
            try
            {
                // Expanded is a routed event, so Source is the item that expanded; any other
                // source is ignored by the null check.
                Telerik.Windows.Controls.RadTreeViewItem item = e.Source as Telerik.Windows.Controls.RadTreeViewItem;
                if (item != null)
                {
                    // Candidates are collected here first and expanded in a second pass.
                    System.Collections.Generic.List<BranchSelectorTmp> lst = new System.Collections.Generic.List<BranchSelectorTmp>();

                    foreach (Telerik.Windows.Controls.RadTreeViewItem child in item.Items)
                    {
                        // Every node built in this class carries a BranchSelectorTag. A child
                        // without one would give null here and end in the catch below.
                        BranchSelectorTag BranchSelectorTag = child.Tag as BranchSelectorTag;
                        if (!BranchSelectorTag.ChildrenLoaded)
                        {
                            BranchSelectorTmp tmp = new BranchSelectorTmp();
                            tmp.treeViewItem = child;
                            tmp.path = BranchSelectorTag.FullPath;
                            lst.Add(tmp);
                            // The flag is set at the moment the child is collected, so a later
                            // expand of the same parent does not queue this child again.
                            BranchSelectorTag.ChildrenLoaded = true;
                        }
                    }
                    foreach (BranchSelectorTmp tmp in lst)
                    {
                        ExpandTwoLevels(tmp.path, tmp.treeViewItem);
                    }
                }
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        /// <summary>
        /// Copies the selected node's full server path, such as "$/Proj/Main", into the text box
        /// rather than the trimmed header.
        /// </summary>
        private void ctlTreeView_Selected(object sender, RadRoutedEventArgs e)
        {
            try
            {
                Telerik.Windows.Controls.RadTreeViewItem item = e.Source as Telerik.Windows.Controls.RadTreeViewItem;
                if (item != null)
                {
                    BranchSelectorTag BranchSelectorTag = item.Tag as BranchSelectorTag;

                    txtSelectedItem.Text = BranchSelectorTag.FullPath;
                }
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no path chosen, the click does nothing and the dialog stays open.
                if (txtSelectedItem.Text.IsNullOrEmpty())
                {
                    return;
                }
                // Setting DialogResult makes the caller's ShowDialog return true, which tells the
                // caller to read SelectedPath.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DialogResult false makes the caller's ShowDialog return false, so the caller
                // ignores the text box.
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                var Message = string.Format("{0} InnerException: {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
                MessageBox.Show(Message, "Error");
                logger.Error(Message, ex);
            }
        }
    }

    /// <summary>
    /// Per-node data stored in RadTreeViewItem.Tag: the node's full server path and whether its
    /// children have been added to the tree.
    /// </summary>
    public class BranchSelectorTag
    {
        public bool ChildrenLoaded { get; set; }
        public string FullPath { get; set; }
    }

    /// <summary>
    /// Pairs a tree item with its server path for the deferred second pass in ctlTreeView_Expanded.
    /// </summary>
    public class BranchSelectorTmp
    {
        public Telerik.Windows.Controls.RadTreeViewItem treeViewItem { get; set; }
        public string path { get; set; }
    }
}
