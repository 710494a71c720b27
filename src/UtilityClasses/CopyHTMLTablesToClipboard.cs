/*
 * Turns a grid's rows into a table of strings, a header row of column titles followed by one row
 * per copied item. It puts that table on the clipboard both as HTML and as tab-separated text. The
 * three public methods all go through CopyTable, and ToClipboardHtml wraps the HTML table in the
 * offset header that the clipboard's HTML format expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using Telerik.Windows.Controls;
using log4net;

namespace Cordova.UtilityClasses
{
    /// <summary>
    /// Copies a grid's selected rows (all rows when none is selected) to the clipboard as an HTML table with plain text beside it
    /// </summary>
    public class CopyHTMLTablesToClipboard
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void CopyChangesetWorkItemInfo(RadGridView grid)
        {
            CopyTable(grid);
        }

        public void CopyMergeLogInfo(RadGridView grid)
        {
            CopyTable(grid);
        }

        public void CopyChangesetFiles(RadGridView grid)
        {
            CopyTable(grid);
        }

        private void CopyTable(RadGridView grid)
        {
            try
            {
                // Only visible columns bound to a data member are copied; other columns are left
                // out of both formats.
                List<GridViewBoundColumnBase> columns = grid.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible && c.DataMemberBinding != null).ToList();
                // Rows keep the grid's item order; the selection only filters them.
                List<object> rows = grid.Items.Cast<object>().Where(r => grid.SelectedItems.Count == 0 || grid.SelectedItems.Contains(r)).ToList();

                List<string[]> table = new List<string[]> { columns.Select(c => Convert.ToString(c.Header)).ToArray() };
                foreach (object row in rows)
                {
                    // Each cell reads, by reflection, the property named by the column's binding
                    // path; a path that names no property of the row yields an empty cell.
                    table.Add(columns.Select(c => Convert.ToString(row.GetType().GetProperty(c.DataMemberBinding.Path.Path)?.GetValue(row))).ToArray());
                }

                StringBuilder html = new StringBuilder("<table border=\"1\">");
                for (int i = 0; i < table.Count; i++)
                {
                    string cell = i == 0 ? "th" : "td";
                    // Values are HTML-encoded so text holding < or & cannot break the table.
                    html.Append("<tr>").Append(string.Concat(table[i].Select(v => $"<{cell}>{WebUtility.HtmlEncode(v)}</{cell}>"))).Append("</tr>");
                }
                html.Append("</table>");

                DataObject dataObject = new DataObject();
                dataObject.SetData(DataFormats.Html, ToClipboardHtml(html.ToString()));
                dataObject.SetData(DataFormats.UnicodeText, string.Join(Environment.NewLine, table.Select(r => string.Join("\t", r))));
                // true keeps the data on the clipboard after the application exits.
                Clipboard.SetDataObject(dataObject, true);
            }
            catch (Exception l_exc)
            {
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        // CF_HTML: a header with the UTF-8 byte offsets of the document and of the fragment
        private static string ToClipboardHtml(string fragment)
        {
            const string header = "Version:0.9\r\nStartHTML:{0:0000000000}\r\nEndHTML:{1:0000000000}\r\nStartFragment:{2:0000000000}\r\nEndFragment:{3:0000000000}\r\n";
            const string start = "<html><head><meta charset=\"utf-8\"></head><body><!--StartFragment-->";
            const string end = "<!--EndFragment--></body></html>";
            // The header is ASCII with each offset padded to ten digits, so its length does not
            // depend on the values; formatted with zeros it gives StartHTML 105, and the 67-byte
            // opening markup puts StartFragment at 172.
            int startHtml = string.Format(header, 0, 0, 0, 0).Length;
            int startFragment = startHtml + Encoding.UTF8.GetByteCount(start);
            // Offsets are UTF-8 byte counts, not character counts, so non-ASCII cell text shifts
            // them by its encoded length.
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(end);
            return string.Format(header, startHtml, endHtml, startFragment, endFragment) + start + fragment + end;
        }
    }
}
