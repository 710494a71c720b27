/*
 * Builds an Excel workbook for one report configuration, saves it in the working folder and
 * returns the saved path, or an empty string on failure. Run first calls the incremental database
 * update. It then reads the configuration's tabs in their Order and sends each one, by
 * ReportTypeId, to HistoryTab or MergeCandidatesTab, and each of those adds one worksheet to the
 * shared Workbook. Both tab builders use the same ten-column layout. They fill the changeset
 * columns from data fetched through the parent window's Tasks, and the work item columns from the
 * first linked WorkItemChangeset row in the database.
 */
using Cordova.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Cordova.UtilityClasses
{
    public class ReportGenerator
    {
        /// <summary>
        /// Selects both the ReportConfiguration row, used for the file name, and the ReportTab rows
        /// that become worksheets.
        /// </summary>
        private int reportConfigId;
        /// <summary>
        /// Supplies the Tasks object that the tab builders query for branch history and merge
        /// candidates.
        /// </summary>
        private MainWindow parentWindow;

        public ReportGenerator(int reportConfigId, MainWindow parentWindow)
        {
            this.reportConfigId = reportConfigId;
            this.parentWindow = parentWindow;
        }

        /// <summary>
        /// Returns the full path of the written .xlsx file. It returns an empty string when
        /// anything outside the per-tab handlers throws, so callers check for an empty result to
        /// detect failure.
        /// </summary>
        public string Run()
        {
            string filename = "";
            try
            {
                ReportConfiguration rc;
                // Captured once before any work, so the timestamp in the file name marks when the
                // run began rather than when it finished.
                DateTime date = DateTime.Now;

                Workbook workbook = new Workbook();

                UpdateDB updateDB = new UpdateDB();
                // Runs before the context below is opened; an exception here skips the whole
                // report and the method returns an empty string.
                updateDB.IncrementalDBUpdate(null);

                using (var context = new Entities())
                {
                    // FirstOrDefault yields null when no configuration matches. The tabs loop
                    // still runs, but building the file name then throws and the outer catch
                    // returns an empty string.
                    rc = context.ReportConfigurations.Where(x => x.ReportConfigId == reportConfigId).FirstOrDefault();

                    // Tabs are materialised with ToList and processed in ascending Order, which is
                    // also the order their worksheets are added to the workbook.
                    foreach (ReportTab tab in context.ReportTabs.Where(x => x.ReportConfigId == (reportConfigId)).OrderBy(x => x.Order).ToList())
                    {
                        // Type 0 builds a branch history sheet and type 1 a merge candidates
                        // sheet; any other ReportTypeId is skipped and adds no sheet.
                        if (tab.ReportTypeId == 0)
                        {
                            try
                            {
                                HistoryTab(workbook, context, tab);
                            }
                            catch (Exception ex)
                            {
                                // A failing tab shows its error and the loop moves on, so later
                                // tabs still appear. The failed tab's worksheet may already have
                                // been added with only some of its rows.
                                MessageBox.Show(ex.Message + " " + ex.InnerException?.Message);
                            }
                            continue;
                        }
                        if (tab.ReportTypeId == 1)
                        {
                            try
                            {
                                MergeCandidatesTab(workbook, context, tab);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message + " " + ex.InnerException?.Message);
                            }
                            continue;
                        }
                    }
                }

                // The worksheets exist only in memory until Export runs, after every tab has been
                // built.
                IWorkbookFormatProvider formatProvider = new XlsxFormatProvider();

                // Save as the Xlsx format
                filename = Properties.Settings.Default.WorkingFolder + "\\" + rc.ReportConfigDesc.Replace(" ", "_") + (date.ToString("yyyy-MM-ddTHH-mm-ss")) + ".xlsx";
                // The name joins the working folder, the configuration description with spaces
                // turned into underscores, and the start time. For example, "Weekly Merge" gives
                // Weekly_Merge followed by the timestamp pattern, which uses hyphens instead of
                // colons. FileMode.Create overwrites a file with the same name.
                using (Stream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    formatProvider.Export(workbook, output);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.InnerException?.Message);
                // Reset so that a path already built before the failure, for example when Export
                // throws, is not returned.
                filename = "";
            }
            return filename;
        }

        /// <summary>
        /// Adds one worksheet named after the tab and writes every changeset returned for the
        /// source branch path, one per row.
        /// </summary>
        public void HistoryTab(Workbook workbook, Entities context, ReportTab tab)
        {
            Worksheet worksheet = workbook.Worksheets.Add();
            worksheet.Name = tab.ReportTabDesc;

            //headers
            int row = 2;
            // Headers go on zero-based row 2, the third spreadsheet row, leaving the top two rows
            // empty; data starts on the row below.
            CreateCell(worksheet, row, 0, "Changeset");
            CreateCell(worksheet, row, 1, "User");
            CreateCell(worksheet, row, 2, "Date");
            CreateCell(worksheet, row, 3, "Changeset comment");
            CreateCell(worksheet, row, 4, "Status");
            CreateCell(worksheet, row, 5, "Tags");
            CreateCell(worksheet, row, 6, "Assigned To");
            CreateCell(worksheet, row, 7, "SME #1");
            CreateCell(worksheet, row, 8, "Work Item #");
            CreateCell(worksheet, row, 9, "Work Item Description");
            row++;

            // If SourceBranchId matches no row, sourceBranch is null and reading Path throws,
            // which the per-tab catch in Run reports.
            Branch sourceBranch = context.Branches.Where(x => x.BranchId == tab.SourceBranchId).FirstOrDefault();
            foreach (var changeset in parentWindow.Tasks.GetHistory(sourceBranch.Path))
            {
                WorkItem workItem = null;
                // Only the first link row per changeset is used, so a changeset tied to several
                // work items shows just one of them.
                WorkItemChangeset workItemChangeset = context.WorkItemChangesets.Where(x => x.ChangesetId == changeset.ChangesetId).FirstOrDefault();
                if (workItemChangeset != null)
                {
                    workItem = context.WorkItems.Where(x => x.WorkItemId == workItemChangeset.WorkItemId).FirstOrDefault();
                }
                // Ids are converted to double so they reach the numeric CreateCell overload and
                // are stored as numbers rather than text.
                CreateCell(worksheet, row, 0, Convert.ToDouble(changeset.ChangesetId));
                CreateCell(worksheet, row, 1, changeset.Owner);
                CreateCell(worksheet, row, 2, changeset.CreationDate);
                CreateCell(worksheet, row, 3, changeset.Comment);

                // Without a linked work item, the six work item columns stay empty for that row.
                if (workItem != null)
                {
                    CreateCell(worksheet, row, 4, workItem.Status);
                    CreateCell(worksheet, row, 5, workItem.Tags);
                    CreateCell(worksheet, row, 6, workItem.AssignedTo);
                    CreateCell(worksheet, row, 7, workItem.SME);
                    CreateCell(worksheet, row, 8, Convert.ToDouble(workItem.WorkItemId));
                    CreateCell(worksheet, row, 9, workItem.Description);
                }
                row++;
            }
        }

        /// <summary>
        /// Uses the same layout and work item lookup as HistoryTab, but each row is a changeset
        /// pending merge from the source branch path to the target branch path.
        /// </summary>
        public void MergeCandidatesTab(Workbook workbook, Entities context, ReportTab tab)
        {
            Worksheet worksheet = workbook.Worksheets.Add();
            worksheet.Name = tab.ReportTabDesc;

            //headers
            int row = 2;
            CreateCell(worksheet, row, 0, "Changeset");
            CreateCell(worksheet, row, 1, "User");
            CreateCell(worksheet, row, 2, "Date");
            CreateCell(worksheet, row, 3, "Changeset comment");
            CreateCell(worksheet, row, 4, "Status");
            CreateCell(worksheet, row, 5, "Tags");
            CreateCell(worksheet, row, 6, "Assigned To");
            CreateCell(worksheet, row, 7, "SME #1");
            CreateCell(worksheet, row, 8, "Work Item #");
            CreateCell(worksheet, row, 9, "Work Item Description");
            row++;

            Branch sourceBranch = context.Branches.Where(x => x.BranchId == tab.SourceBranchId).FirstOrDefault();
            Branch targetBranch = context.Branches.Where(x => x.BranchId == tab.TargetBranchId).FirstOrDefault();
            // Both branch ids must resolve; a null for either makes the Path access throw into the
            // per-tab catch in Run.
            List<MergeCandidate> MergeCandidates = parentWindow.Tasks.GetMergeCandidates(sourceBranch.Path, targetBranch.Path).ToList();
            // Reversed in place, so rows appear in the opposite order to the one
            // GetMergeCandidates returns.
            MergeCandidates.Reverse();
            foreach (MergeCandidate mergeCandidate in MergeCandidates)
            {
                WorkItem workItem = null;
                // As in HistoryTab, only the first linked work item is shown.
                WorkItemChangeset workItemChangeset = context.WorkItemChangesets.Where(x => x.ChangesetId == mergeCandidate.Changeset.ChangesetId).FirstOrDefault();
                if (workItemChangeset != null)
                {
                    workItem = context.WorkItems.Where(x => x.WorkItemId == workItemChangeset.WorkItemId).FirstOrDefault();
                }
                CreateCell(worksheet, row, 0, Convert.ToDouble(mergeCandidate.Changeset.ChangesetId));
                CreateCell(worksheet, row, 1, mergeCandidate.Changeset.Owner);
                CreateCell(worksheet, row, 2, mergeCandidate.Changeset.CreationDate);
                CreateCell(worksheet, row, 3, mergeCandidate.Changeset.Comment);

                if (workItem != null)
                {
                    CreateCell(worksheet, row, 4, workItem.Status);
                    CreateCell(worksheet, row, 5, workItem.Tags);
                    CreateCell(worksheet, row, 6, workItem.AssignedTo);
                    CreateCell(worksheet, row, 7, workItem.SME);
                    CreateCell(worksheet, row, 8, Convert.ToDouble(workItem.WorkItemId));
                    CreateCell(worksheet, row, 9, workItem.Description);
                }
                row++;
            }
        }

        private void CreateCell(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row, int col, string cellValue)
        {
            worksheet.Cells[row, col].SetValue(cellValue);
        }

        private void CreateCell(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row, int col, double cellValue)
        {
            worksheet.Cells[row, col].SetValue(cellValue);
        }

        private void CreateCell(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row, int col, DateTime cellValue)
        {
            worksheet.Cells[row, col].SetValue(cellValue);
        }

        private void CreateCell(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row, int col, bool cellValue)
        {
            worksheet.Cells[row, col].SetValue(cellValue);
        }

        private void CreateCell(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row, int col, ICellValue cellValue)
        {
            worksheet.Cells[row, col].SetValue(cellValue);
        }
    }
}
