/*
 * Exports the build errors listed in a RadGridView to an .xlsx file the user chooses. The items
 * are copied first, and the user is prompted for a file only when there is at least one. A single
 * sheet is then written with a header row and one row per error. Any exception, including a grid
 * item that is not a BuildError, is shown in a message box instead of propagating.
 */
using Cordova.Forms.BuildErrors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Cordova.UtilityClasses
{
    public class SaveToExcel
    {
        public void SaveBuildErrorsToExcel(RadGridView grid)
        {
            try
            {
                var rows = new List<BuildError>();
                foreach (BuildError item in grid.Items)
                    rows.Add(item);

                // Checked before the dialog so that an empty grid never prompts for a file.
                if (rows.Count == 0)
                {
                    MessageBox.Show("No build errors to export.");
                    return;
                }

                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                    FileName = $"BuildErrors_{DateTime.Now:yyyy-MM-ddTHH-mm-ss}.xlsx"
                };
                // ShowDialog returns a nullable bool; cancelling gives false or null, and the
                // method returns without writing anything.
                if (dlg.ShowDialog() != true)
                    return;

                var workbook = new Workbook();
                var worksheet = workbook.Worksheets.Add();
                worksheet.Name = "Build Errors";

                const int row = 0;
                worksheet.Cells[row, 0].SetValue("Model");
                worksheet.Cells[row, 1].SetValue("Path");
                worksheet.Cells[row, 2].SetValue("Message");
                // Data rows start at 1, directly under header row 0.
                int r = 1;

                foreach (var rec in rows)
                {
                    // Null fields become empty strings, so every row has all three cells set.
                    worksheet.Cells[r, 0].SetValue(rec.Model ?? "");
                    worksheet.Cells[r, 1].SetValue(rec.Path ?? "");
                    worksheet.Cells[r, 2].SetValue(rec.Message ?? "");
                    r++;
                }

                // Fixed column widths.
                worksheet.Columns[0].SetWidth(new ColumnWidth(25, isCustom: true));
                worksheet.Columns[1].SetWidth(new ColumnWidth(60, isCustom: true));
                worksheet.Columns[2].SetWidth(new ColumnWidth(120, isCustom: true));

                var formatProvider = new XlsxFormatProvider();
                // FileMode.Create overwrites the chosen file; the using block closes the stream
                // even if Export throws.
                using (var output = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write))
                {
                    formatProvider.Export(workbook, output);
                }
            }
            catch (Exception ex)
            {
                // The inner exception message, when present, is appended on its own line.
                MessageBox.Show(ex.Message + (ex.InnerException != null ? "\n" + ex.InnerException.Message : ""));
            }
        }
    }
}
