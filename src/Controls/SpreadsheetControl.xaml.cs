/*
 * Shows an xlsx workbook read from the path given at construction, imported once through the
 * Telerik XLSX provider into the spreadsheet element.
 */
using System.IO;
using System.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

namespace Cordova.Controls
{
    /// <summary>
    /// Interaction logic for SpreadsheetControl.xaml
    /// </summary>
    public partial class SpreadsheetControl : UserControl
    {
        string path;
        public SpreadsheetControl(string path)
        {
            // Must run first so radSpreadsheet exists before the workbook is assigned.
            InitializeComponent();

            this.path = path;
            // A missing file makes the constructor throw.
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                radSpreadsheet.Workbook = new XlsxFormatProvider().Import(stream);
            }
        }
    }
}
