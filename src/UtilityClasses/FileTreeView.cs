using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.Collections.Generic;
using System.Text;
using Telerik.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Cordova.UtilityClasses
{
    /// <summary>
    /// Fills a RadTreeView with folder and file nodes built from change paths. Folder nodes carry
    /// their full path in Tag. Files become leaves under the node whose Tag equals their folder.
    /// </summary>
    public class FileTreeView
    {
        RadTreeView ctlTree;
        List<string> validFolders;

        /// <param name="ctlTree"> created in WorkspacePendingChanges_Loaded as WorkspacePendingChanges.ctlTree </param>
        public FileTreeView(RadTreeView ctlTree)
        {
            this.ctlTree = ctlTree;
        }

        /// <summary>
        /// this method is called from PendingCheckin
        /// The pendingChanges object has all the information needed to create a treeview including the path
        /// This object does not contain the folders so these have to be created from the localItem path
        /// </summary>
        /// <param name="pendingChanges"></param>
        public void RefreshTreePendingChanges(PendingChange[] pendingChanges)
        {            
            this.ctlTree.Items.Clear();
            List<string> orderedStringList = new List<string>();
            List<string> addStringList = new List<string>();
            // validFolders must hold every changed path before FindCommonStr runs, because
            // VerifyValidityOfFolder reads it.
            this.validFolders = new List<string>();
            List<RadTreeViewItem> treeRoots = new List<RadTreeViewItem>();

            #region Create Folder Nodes
            foreach (PendingChange pc in pendingChanges)
            {
                this.validFolders.Add(pc.LocalItem);
            }
            foreach (PendingChange pc in pendingChanges)
            {
                string folder = GetFolderBackSlash(pc.LocalItem);

                if (!orderedStringList.Contains(folder))
                {
                    orderedStringList.Add(folder);
                    // This loop also compares the folder with itself, which FindCommonStr turns
                    // into an empty string. As a result only ancestors shared with earlier folders
                    // are collected.
                    for (int i = 0; i <= orderedStringList.Count - 1; i++)
                    {
                        string s1 = orderedStringList[i];
                        string common = FindCommonStr(folder, s1, "\\");
                        if (common != "" && !addStringList.Contains(common))
                        {
                            addStringList.Add(common);
                        }
                    }
                }
            }
            foreach (string s in addStringList)
            {
                if (!orderedStringList.Contains(s))
                {
                    orderedStringList.Add(s);
                }
            }
            // Sorting puts each path before any longer path it prefixes, so a parent node exists
            // before its children are placed.
            orderedStringList.Sort();

            foreach (string folder in orderedStringList)
            {
                RadTreeViewItem nodeItem = new RadTreeViewItem();
                RadTreeViewItem parentTreeViewItem = null;

                nodeItem.Tag = folder;
                nodeItem.Foreground = new SolidColorBrush(Colors.Green);
                nodeItem.DefaultImageSrc = "/images/FolderClosed.png"; // for Closed Nodes image
                nodeItem.IsExpanded = true;

                // Searching from the newest node finds the deepest ancestor, because ancestors
                // were added shallowest first. The separator check keeps "C:\a\bc" from being
                // placed under "C:\a\b".
                for (int i = treeRoots.Count - 1; i > -1; i--)
                {
                    RadTreeViewItem treeItem = treeRoots[i];
                    string tag = treeItem.Tag as string;
                    if (folder.StartsWith(tag) && folder.Substring(tag.Length, folder.Length-tag.Length).StartsWith("\\"))
                    {
                        parentTreeViewItem = treeItem;
                        break;
                    }
                }
                if (parentTreeViewItem != null)
                {
                    parentTreeViewItem.Items.Add(nodeItem);
                    string parentFolder = parentTreeViewItem.Tag as string;
                    // The header is the path relative to the parent, without the leading
                    // separator. Parent "C:\ws\pkg" and folder "C:\ws\pkg\A\B" give "A\B" when
                    // "C:\ws\pkg\A" has no node of its own.
                    nodeItem.Header = folder.Substring(parentFolder.Length + 1, folder.Length - parentFolder.Length - 1);
                }
                else
                {
                    this.ctlTree.Items.Add(nodeItem);
                    // Root nodes show the full path.
                    nodeItem.Header = folder;
                }
                treeRoots.Add(nodeItem);

            }
            #endregion
            #region Create File Nodes
            foreach (PendingChange pc in pendingChanges)
            {
                if (pc.ItemType == ItemType.Folder)
                    continue;
                RadTreeViewItem fileNodeItem = new RadTreeViewItem();
                string fileName = GetFileBackSlash(pc.LocalItem);
                string folderName = GetFolderBackSlash(pc.LocalItem);

                RadTreeViewItem parentTreeViewItem = null;

                fileNodeItem.Foreground = new SolidColorBrush(Colors.Green);
                fileNodeItem.DefaultImageSrc = "/images/XmlFile.png"; // for Files

                fileNodeItem.Header = fileName;
                fileNodeItem.IsExpanded = true;

                // Every file's folder was added in the folder pass, so an exact Tag match is found
                // here.
                for (int i = 0; i < treeRoots.Count; i++)
                {
                    RadTreeViewItem treeItem = treeRoots[i];
                    string tag = treeItem.Tag as string;
                    if (folderName == tag)
                    {
                        parentTreeViewItem = treeItem;
                        break;
                    }
                }
                parentTreeViewItem.Items.Add(fileNodeItem);
            }
            #endregion
            
            this.ctlTree.ExpandAll();
        }

        /// <summary>
        /// This function takes two paths and determines what they have in common. It does this by looping through the character segments
        /// until it comes across the nth character that is not the same. It also verifies that the common found is a valid folder so it is not a
        /// substring in the middle of the folder.
        /// </summary>
        /// <param name="strP1"></param>
        /// <param name="strP2"></param>
        /// <param name="sepString">the path seperator is a / for TFS and \\ for Deploy directory </param>
        /// <returns></returns>
        public string FindCommonStr(string strP1, string strP2, string sepString)
        {
            // Example: "C:\ws\pkg\A" and "C:\ws\pkg\B" share "C:\ws\pkg\", which is trimmed to
            // "C:\ws\pkg". By contrast, "C:\ws\pkg\ModA" and "C:\ws\pkg\ModB" share
            // "C:\ws\pkg\Mod". No changed path contains "C:\ws\pkg\Mod\", so the result is an
            // empty string, not "C:\ws\pkg". Equal inputs also give an empty string, and
            // characters compare case-sensitively.
            string strReturn = "";
            StringBuilder sb = new StringBuilder();
            if (strP1 != strP2)
            {
                string lessStr = "";
                string moreStr = "";
                if (strP1.Length > strP2.Length)
                {
                    lessStr = strP2;
                    moreStr = strP1;
                }
                else
                {
                    lessStr = strP1;
                    moreStr = strP2;
                }
                for (int i = 0; i <= lessStr.Length - 1; i++)
                {
                    if (lessStr.Substring(i, 1) != moreStr.Substring(i, 1))
                    {
                         break;
                    }
                    else
                    {
                       sb.Append(lessStr.Substring(i, 1));   
                    }
                }
            }
            strReturn = sb.ToString();
            // Removes any trailing sepString. Example: In deploy, pkg is the only common thing -- no need for pkg\
            if (strReturn.EndsWith(sepString))
            {
                // Only one character is removed, so sepString must be a single character.
                strReturn = strReturn.Substring(0, strReturn.Length - 1); 
            }

            // Needs validFolders set by one of the Refresh methods; until then it is null.
            if (!VerifyValidityOfFolder(strReturn + sepString))
            {
                strReturn = "";
            }
            return strReturn;
        }

        /// <summary>
        /// this method is called from FindChangeset
        /// The changes object has all the information needed to create a treeview including the path
        /// This object does not contain the folders so these have to be created from the path
        /// </summary>
        /// <param name="changes"></param>
        public void RefreshChangesetChanges(List<TfvcChange> changes)
        {
            // Same steps as RefreshTreePendingChanges, on server paths separated by "/".
            this.ctlTree.Items.Clear();
            List<string> unOrderedStringList = new List<string>();
            List<string> addStringList = new List<string>();
            this.validFolders = new List<string>();
            List<RadTreeViewItem> treeRoots = new List<RadTreeViewItem>();

            #region Create Folder Nodes
            foreach (TfvcChange tc in changes)
            {
                this.validFolders.Add(tc.Item.Path);
            }
            foreach (TfvcChange tc in changes)
            {
                string folder = GetFolder(tc.Item.Path);

                if (!unOrderedStringList.Contains(folder))
                {
                    unOrderedStringList.Add(folder);
                    for (int i = 0; i <= unOrderedStringList.Count - 1; i++)
                    {
                        string s1 = unOrderedStringList[i];
                        string common = FindCommonStr(folder, s1, "/");
                        if (common != "" && !addStringList.Contains(common))
                        {
                            addStringList.Add(common);
                        }
                    }
                }
            }
            foreach (string s in addStringList)
            {
                if (!unOrderedStringList.Contains(s))
                {
                    unOrderedStringList.Add(s);
                }
            }
            unOrderedStringList.Sort();

            foreach (string folder in unOrderedStringList)
            {
                RadTreeViewItem nodeItem = new RadTreeViewItem();
                RadTreeViewItem parentTreeViewItem = null;

                nodeItem.Tag = folder;
                nodeItem.Foreground = new SolidColorBrush(Colors.Green);
                nodeItem.DefaultImageSrc = "/images/FolderClosed.png"; // for Closed Nodes image
                nodeItem.IsExpanded = true;

                for (int i = treeRoots.Count - 1; i > -1; i--)
                {
                    RadTreeViewItem treeItem = treeRoots[i];
                    string tag = treeItem.Tag as string;
                    if (folder.StartsWith(tag) && folder.Substring(tag.Length, folder.Length - tag.Length).StartsWith("/"))
                    {
                        parentTreeViewItem = treeItem;
                        break;
                    }
                }
                if (parentTreeViewItem != null)
                {
                    parentTreeViewItem.Items.Add(nodeItem);
                    string parentFolder = parentTreeViewItem.Tag as string;
                    nodeItem.Header = folder.Substring(parentFolder.Length + 1, folder.Length - parentFolder.Length - 1);
                }
                else
                {
                    this.ctlTree.Items.Add(nodeItem);
                    nodeItem.Header = folder;
                }
                treeRoots.Add(nodeItem);
            }
            #endregion
            #region Create File Nodes
            foreach (TfvcChange tc in changes)
            {
                // Folder items get no node of their own unless they are also a shared ancestor.
                if (!tc.Item.IsFolder)
                {
                    RadTreeViewItem fileNodeItem = new RadTreeViewItem();
                    string fileName = GetFile(tc.Item.Path);
                    string folderName = GetFolder(tc.Item.Path);

                    RadTreeViewItem parentTreeViewItem = null;

                    fileNodeItem.Foreground = new SolidColorBrush(Colors.Green);
                    fileNodeItem.DefaultImageSrc = "/images/XmlFile.png"; // for Files

                    fileNodeItem.Header = fileName;
                    fileNodeItem.IsExpanded = true;

                    for (int i = 0; i < treeRoots.Count; i++)
                    {
                        RadTreeViewItem treeItem = treeRoots[i];
                        string tag = treeItem.Tag as string;
                        if (folderName == tag)
                        {
                            parentTreeViewItem = treeItem;
                            break;
                        }
                    }
                    parentTreeViewItem.Items.Add(fileNodeItem);
                }
            }
            #endregion
            this.ctlTree.ExpandAll();
        }

        /// <summary>
        /// This function is called in the findChangeSet process to verify that the common path string
        /// matches the beginning of a direct folder name so a common substring in the middle of folder
        /// name or drive name does not occur.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        private bool VerifyValidityOfFolder(string folderName)
        {
            // The text may match anywhere in a recorded path, not only at its start.
            foreach (string s in this.validFolders)
            {
                if (s.Contains(folderName))
                {
                    return true;
                }
            }
            return false;
        }

        #region Utility Functions
        /// <summary>
        /// Extract a file from a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetFile(string path)
        {
            // Example: "$/Proj/Main/a.xml" gives "a.xml"; a path without "/" is returned whole.
            return path.Substring(path.LastIndexOf('/') + 1, path.Length - path.LastIndexOf('/') - 1);
        }

        /// <summary>
        /// Extract a folder from a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetFolder(string path)
        {
            // Example: "$/Proj/Main/a.xml" gives "$/Proj/Main". For a path without "/",
            // LastIndexOf returns -1 and Substring throws.
            return path.Substring(0, path.LastIndexOf('/'));
        }

        /// <summary>
        /// Extract a file from a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetFileBackSlash(string path)
        {
            // Example: "C:\ws\A\a.xml" gives "a.xml"; a path without "\" is returned whole.
            return path.Substring(path.LastIndexOf('\\') + 1, path.Length - path.LastIndexOf('\\') - 1);
        }

        /// <summary>
        /// Extract a folder from a local path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetFolderBackSlash(string path)
        {
            // Example: "C:\ws\A\a.xml" gives "C:\ws\A". For a path without "\", LastIndexOf
            // returns -1 and Substring throws.
            return path.Substring(0, path.LastIndexOf('\\'));
        }
        #endregion
    }
}
