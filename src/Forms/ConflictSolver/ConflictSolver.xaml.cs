/*
 * Resolves the version-control conflicts that parentWindow.Tasks reports, one selected row at a
 * time. Resolve downloads the server, local and base versions into timestamped files under
 * ConflictsLogFolder. For a three-way merge with the Visual Studio diff tool setting it first
 * opens MergeToolLocation on them. It then sets the chosen resolution, hands the files to
 * Tasks.ResolveConflict and reloads the grid from GetConflicts. Each resolve button maps to one
 * Resolution value.
 */
using Cordova.Utility;
using Cordova.UtilityClasses;
using log4net;
using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Cordova.Forms.ConflictSolver
{
    /// <summary>
    /// Interaction logic for ConflictSolver.xaml
    /// Closing lets the caller try its operation again; Abort returns true and the caller stops (and undoes a merge)
    /// </summary>
    public partial class ConflictSolver : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private MainWindow parentWindow;

        public ConflictSolver(MainWindow parentWindow, ConflictType conflictType, ConflictParms conflictParms)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            if (conflictParms != null)
            {
                // Without parameters the title is left unchanged.
                this.Title += " (" + conflictParms.sourceBranch.Path + " to " + conflictParms.targetBranch.Path + ")";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridViewColumns dataGridViewColumns = new DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Single);
            dataGridViewColumns.AddROTextCol("File name", "FileName");
            dataGridViewColumns.AddROTextCol("Local item", "TargetLocalItem");
            grdMain.ItemsSource = parentWindow.Tasks.GetConflicts();
        }

        private void Resolve(Resolution resolution)
        {
            // The grid is single-select, so only the first selected conflict is resolved; with
            // none selected the click does nothing.
            if (grdMain.SelectedItems.Count == 0)
            {
                return;
            }
            Conflict conflict = (Conflict)grdMain.SelectedItems[0];
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The timestamp goes down to milliseconds so repeated resolutions of one file get
                // distinct names; a conflict on Foo.xml yields
                // <stamp>_Foo.xml.Server.MergeLogConflict and its Local, Base and Result siblings.
                string fileName = Path.Combine(Properties.Settings.Default.ConflictsLogFolder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Path.GetFileName(conflict.FileName) + ".");
                TmpFiles tmpFiles = new TmpFiles
                {
                    conflict = conflict,
                    sourceServerFile = fileName + "Server.MergeLogConflict",
                    targetLocalFile = fileName + "Local.MergeLogConflict",
                    baseFile = fileName + "Base.MergeLogConflict",
                    resultFile = fileName + "Result.MergeLogConflict"
                };
                conflict.DownloadTheirFile(tmpFiles.sourceServerFile);
                conflict.DownloadYourFile(tmpFiles.targetLocalFile);
                // A baseless merge has no common ancestor, so an empty base file is written to
                // keep the set of files complete for the merge tool.
                if (!conflict.IsBaseless)
                    conflict.DownloadBaseFile(tmpFiles.baseFile);
                else
                    File.WriteAllText(tmpFiles.baseFile, "");
                // Cleared before the merge tool opens, since the wait below lasts as long as the
                // user works in that tool.
                Mouse.OverrideCursor = null;
                if (resolution == Resolution.AcceptMerge && Properties.Settings.Default.MergeTool == (int)MergeTools.VisualStudioDiffTool)
                {
                    // Arguments go in the order server, local, base, result, and the call blocks
                    // until the tool is closed.
                    using (System.Diagnostics.Process mergeTool = System.Diagnostics.Process.Start(Properties.Settings.Default.MergeToolLocation, "/m \"" + tmpFiles.sourceServerFile + "\" \"" + tmpFiles.targetLocalFile + "\" \"" + tmpFiles.baseFile + "\" \"" + tmpFiles.resultFile + "\""))
                        mergeTool.WaitForExit();
                    // No result file means the merge was not saved; the method returns before
                    // setting a resolution, so the conflict stays open.
                    if (!File.Exists(tmpFiles.resultFile))
                    {
                        return;
                    }
                    conflict.MergedFileName = tmpFiles.resultFile;
                }
                conflict.Resolution = resolution;
                parentWindow.Tasks.ResolveConflict(tmpFiles);
                // For Keep Origin and Keep Target no result file exists yet, so the local item as
                // it stands after the resolution is copied there as the record of the outcome.
                if (!File.Exists(tmpFiles.resultFile) && File.Exists(conflict.TargetLocalItem))
                {
                    File.Copy(conflict.TargetLocalItem, tmpFiles.resultFile);
                }
                grdMain.ItemsSource = parentWindow.Tasks.GetConflicts();
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        private void cmdKeepOrigin_Click(object sender, RoutedEventArgs e)
        {
            // Origin is the source branch, whose server version is "theirs"; Keep Target below
            // keeps the local "yours".
            Resolve(Resolution.AcceptTheirs);
        }

        private void cmdKeepTarget_Click(object sender, RoutedEventArgs e)
        {
            Resolve(Resolution.AcceptYours);
        }

        private void cmdThreeWayMerge_Click(object sender, RoutedEventArgs e)
        {
            Resolve(Resolution.AcceptMerge);
        }

        private void cmdAbort_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = true;
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
