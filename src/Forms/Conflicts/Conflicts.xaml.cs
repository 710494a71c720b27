/*
 * Shows the conflicts recorded for one merge log in a grid and lets the user open one conflict in
 * an external diff tool. The constructor only stores the merge log and merge type ids.
 * Window_Loaded opens a new Entities context and reads that log's conflicts. It copies each one
 * into a UMergeLogConflict row with a display label from GetConflictResolutionType, then binds the
 * grid and adds its columns. cmdDiff_Click takes the first selected row and, if the Visual Studio
 * diff tool is configured, runs the configured executable on that row's server source file and
 * result file.
 */
using Cordova.DB;
using Cordova.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Cordova.Forms.Conflicts
{
    /// <summary>
    /// Interaction logic for Conflicts.xaml
    /// </summary>
    public partial class Conflicts : Window
    {
        /// <summary>
        /// Created in Window_Loaded rather than the constructor, so the database is not touched
        /// until the window has loaded.
        /// </summary>
        private Entities context;
        private int mergeLogId;
        private int mergeTypeId;
        private ObservableCollection<UMergeLogConflict> uMergeLogConflicts;

        public Conflicts(int mergeLogId, int mergeTypeId)
        {
            InitializeComponent();
            this.mergeLogId = mergeLogId;
            this.mergeTypeId = mergeTypeId;
        }

        /// <summary>
        /// Returns the label for a resolution type id. E-data transformation imports use
        /// server/local wording and every other merge type uses origin/target. For example,
        /// KeepTarget gives "Keep local" for an import and "Keep target" otherwise. An id outside
        /// the three cases gives an empty string.
        /// </summary>
        private string GetConflictResolutionType(int mergeTypeId, int conflictResolutionTypeId)
        {
            string conflictResolutionType = "";
            if (mergeTypeId == (int)MergeType.EDataTransformationImport) // E-data transformation import
            {
                switch (conflictResolutionTypeId)
                {
                    case (int)ConflictResolutionTypes.KeepOrigin:
                        conflictResolutionType = "Keep server";
                        break;
                    case (int)ConflictResolutionTypes.KeepTarget:
                        conflictResolutionType = "Keep local";
                        break;
                    case (int)ConflictResolutionTypes.ThreeWayMerge:
                        conflictResolutionType = "Three-way merge";
                        break;
                }
            }
            else
            {
                switch (conflictResolutionTypeId)
                {
                    case (int)ConflictResolutionTypes.KeepOrigin:
                        conflictResolutionType = "Keep origin";
                        break;
                    case (int)ConflictResolutionTypes.KeepTarget:
                        conflictResolutionType = "Keep target";
                        break;
                    case (int)ConflictResolutionTypes.ThreeWayMerge:
                        conflictResolutionType = "Three-way merge";
                        break;
                }
            }

            return conflictResolutionType;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            context = new Entities();

            uMergeLogConflicts = new ObservableCollection<UMergeLogConflict>();

            // ToList runs the query in full, ordered by MergeLogConflictId, before any rows are
            // built. A merge log with no conflicts leaves the grid empty.
            foreach (MergeLogConflict mergeLogConflict in context.MergeLogConflicts.Where(x => x.MergeLogId == mergeLogId).OrderBy(x => x.MergeLogConflictId).ToList())
            {
                UMergeLogConflict uMergeLogConflict = new UMergeLogConflict();
                uMergeLogConflict.MergeLogConflictId = mergeLogConflict.MergeLogConflictId;
                uMergeLogConflict.MergeLogId = mergeLogConflict.MergeLogId;
                // The merge type comes from the constructor argument, not from the stored
                // conflict, so every row uses the same label wording.
                uMergeLogConflict.MergeTypeId = this.mergeTypeId;
                uMergeLogConflict.ConflictResolutionTypeId = mergeLogConflict.ConflictResolutionTypeId;
                uMergeLogConflict.ConflictResolutionType = GetConflictResolutionType(uMergeLogConflict.MergeTypeId, uMergeLogConflict.ConflictResolutionTypeId);
                uMergeLogConflict.FileName = mergeLogConflict.FileName;
                uMergeLogConflict.FileNameBase = mergeLogConflict.FileNameBase;
                uMergeLogConflict.FileNameSourceServer = mergeLogConflict.FileNameSourceServer;
                uMergeLogConflict.FileNameTargetLocal = mergeLogConflict.FileNameTargetLocal;
                uMergeLogConflict.FileNameResult = mergeLogConflict.FileNameResult;

                uMergeLogConflicts.Add(uMergeLogConflict);
            }

            this.grdMain.ItemsSource = uMergeLogConflicts;

            // Single selection fits cmdDiff_Click, which only ever reads the first selected item.
            Cordova.UtilityClasses.DataGridViewColumns dataGridViewColumns = new UtilityClasses.DataGridViewColumns(grdMain, System.Windows.Controls.SelectionMode.Single);

            dataGridViewColumns.AddTextCol("", "MergeLogConflictId", false);
            dataGridViewColumns.AddTextCol("Resolution", "ConflictResolutionType", true);
            dataGridViewColumns.AddTextCol("File name", "FileName", true);

        }

        private void cmdDiff_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the button does nothing.
            if (this.grdMain.SelectedItems.Count > 0)
            {
                UMergeLogConflict uMergeLogConflict = (UMergeLogConflict)this.grdMain.SelectedItems[0];

                // For any other configured merge tool the button does nothing.
                if (Properties.Settings.Default.MergeTool == (int)MergeTools.VisualStudioDiffTool)
                {
                    using (System.Diagnostics.Process pProcess = new System.Diagnostics.Process())
                    {
                        pProcess.StartInfo.UseShellExecute = false;
                        pProcess.StartInfo.CreateNoWindow = true;
                        pProcess.StartInfo.WorkingDirectory = Cordova.Properties.Settings.Default.WorkingFolder;
                        pProcess.StartInfo.FileName = Properties.Settings.Default.MergeToolLocation;
                        // Each path is wrapped in quotes so that a path containing spaces stays a
                        // single argument. For example, the paths a b.cs and r.cs become "a b.cs"
                        // "r.cs". The base and local files are not passed.
                        pProcess.StartInfo.Arguments = "\"" + uMergeLogConflict.FileNameSourceServer + "\" \"" + uMergeLogConflict.FileNameResult + "\" ";
                        pProcess.Start();
                        // Waiting here blocks this window until the diff tool exits; the using
                        // block then disposes the Process object.
                        pProcess.WaitForExit();
                    }
                }

            }
        }
    }
}
