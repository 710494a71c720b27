// Stands in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet): a workbook of
// worksheets holding cell values and column widths, read from and written to real .xlsx files with
// the DocumentFormat.OpenXml package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.Windows.Documents.Spreadsheet.Model;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();

        /// <summary>Adds a worksheet named "Sheet{n}".</summary>
        public Worksheet Add()
        {
            var sheet = new Worksheet { Name = "Sheet" + (sheets.Count + 1) };
            sheets.Add(sheet);
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        /// <summary>Cell values (string, double, DateTime or bool) by row, then column; 0-based.</summary>
        internal readonly SortedDictionary<int, SortedDictionary<int, object>> Rows = new SortedDictionary<int, SortedDictionary<int, object>>();
        internal readonly SortedDictionary<int, ColumnWidth> Widths = new SortedDictionary<int, ColumnWidth>();

        public Worksheet()
        {
            Cells = new Cells(this);
            Columns = new Columns(this);
        }

        public string Name { get; set; }
        public Cells Cells { get; }
        public Columns Columns { get; }

        /// <summary>"A" for 0, "Z" for 25, "AA" for 26...</summary>
        internal static string ColumnName(int column)
        {
            var name = "";
            for (int n = column + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }
    }

    public class Cells
    {
        readonly Worksheet sheet;
        internal Cells(Worksheet sheet) { this.sheet = sheet; }
        public CellSelection this[int rowIndex, int columnIndex] => new CellSelection(sheet, rowIndex, columnIndex);
    }

    public class CellSelection
    {
        readonly Worksheet sheet;
        readonly int row, column;

        internal CellSelection(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// The text is stored exactly as given, whereas Telerik's SetValue(string) interprets it,
        /// so a number or a formula starting with = becomes that kind of value. In Telerik,
        /// SetValueAsText is the call that keeps text literal.
        /// </summary>
        public void SetValue(string value) => Set(value);
        public void SetValue(double value) => Set(value);
        public void SetValue(DateTime value) => Set(value);
        public void SetValue(bool value) => Set(value);
        public void SetValue(ICellValue value) => Set(value?.Value);

        void Set(object value)
        {
            if (!sheet.Rows.TryGetValue(row, out var cells))
                sheet.Rows[row] = cells = new SortedDictionary<int, object>();
            if (value == null)
                cells.Remove(column);
            else
                cells[column] = value;
        }
    }

    /// <summary>A cell value: Value is a string, double, DateTime or bool.</summary>
    public interface ICellValue
    {
        /// <summary>
        /// In this stub a cell value exposes only Value. Telerik's ICellValue instead gives
        /// RawValue, ValueType and methods that format the result.
        /// </summary>
        object Value { get; }
    }

    public class Columns
    {
        readonly Worksheet sheet;
        internal Columns(Worksheet sheet) { this.sheet = sheet; }
        public ColumnSelection this[int index] => new ColumnSelection(sheet, index);
    }

    public class ColumnSelection
    {
        readonly Worksheet sheet;
        readonly int index;
        internal ColumnSelection(Worksheet sheet, int index) { this.sheet = sheet; this.index = index; }
        public void SetWidth(ColumnWidth width) => sheet.Widths[index] = width;
    }

    /// <summary>A column width in device-independent pixels.</summary>
    public class ColumnWidth
    {
        public ColumnWidth(double value, bool isCustom)
        {
            Value = value;
            IsCustom = isCustom;
        }

        public double Value { get; }
        public bool IsCustom { get; }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders
{
    public interface IWorkbookFormatProvider
    {
        Workbook Import(Stream input);
        void Export(Workbook workbook, Stream output);
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    public class XlsxFormatProvider : IWorkbookFormatProvider
    {
        const uint DateStyle = 1;          // cell format 1 of the style sheet written below
        const double PixelsPerCharacter = 7; // Excel's column width unit: the width of a digit (Calibri 11)

        /// <summary>
        /// This stub writes only sheet names, column widths and cell values, plus one date number
        /// format. Telerik's provider also writes fonts, fills, borders, merged cells and formulas.
        /// </summary>
        public void Export(Workbook workbook, Stream output)
        {
            // Built in memory first: the package needs a readable, seekable stream.
            using (var memory = new MemoryStream())
            {
                using (var document = SpreadsheetDocument.Create(memory, SpreadsheetDocumentType.Workbook))
                {
                    var workbookPart = document.AddWorkbookPart();
                    workbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = new X.Stylesheet(
                        new X.Fonts(new X.Font()),
                        new X.Fills(new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None }),
                                    new X.Fill(new X.PatternFill { PatternType = X.PatternValues.Gray125 })),
                        new X.Borders(new X.Border()),
                        new X.CellFormats(new X.CellFormat(), new X.CellFormat { NumberFormatId = 22, ApplyNumberFormat = true }));
                    var sheets = new X.Sheets();
                    uint sheetId = 1;
                    foreach (var sheet in workbook.Worksheets)
                    {
                        var part = workbookPart.AddNewPart<WorksheetPart>();
                        var worksheet = new X.Worksheet();
                        if (sheet.Widths.Count > 0)
                            worksheet.Append(new X.Columns(sheet.Widths.Select(w => new X.Column
                            {
                                Min = (uint)w.Key + 1,
                                Max = (uint)w.Key + 1,
                                Width = Math.Round(w.Value.Value / PixelsPerCharacter, 2),
                                CustomWidth = w.Value.IsCustom
                            })));
                        var data = new X.SheetData();
                        foreach (var row in sheet.Rows.Where(r => r.Value.Count > 0))
                            data.Append(new X.Row(row.Value.Select(c => CreateCell(row.Key, c.Key, c.Value))) { RowIndex = (uint)row.Key + 1 });
                        worksheet.Append(data);
                        part.Worksheet = worksheet;
                        sheets.Append(new X.Sheet { Name = sheet.Name, SheetId = sheetId++, Id = workbookPart.GetIdOfPart(part) });
                    }
                    workbookPart.Workbook = new X.Workbook(sheets);
                }
                memory.Position = 0;
                memory.CopyTo(output);
            }
        }

        static X.Cell CreateCell(int row, int column, object value)
        {
            var cell = new X.Cell { CellReference = Worksheet.ColumnName(column) + (row + 1) };
            switch (value)
            {
                case string text:
                    cell.DataType = X.CellValues.InlineString;
                    cell.InlineString = new X.InlineString(new X.Text(text) { Space = SpaceProcessingModeValues.Preserve });
                    break;
                case bool flag:
                    cell.DataType = X.CellValues.Boolean;
                    cell.CellValue = new X.CellValue(flag ? "1" : "0");
                    break;
                case DateTime date:
                    cell.StyleIndex = DateStyle;
                    cell.CellValue = new X.CellValue(date.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    break;
                default:
                    cell.CellValue = new X.CellValue(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
                    break;
            }
            return cell;
        }

        /// <summary>
        /// This stub reads only sheet names, column widths and cell values, and it recognizes dates
        /// by their number format. A formula cell gives its stored result, and styles are dropped,
        /// whereas Telerik's provider also imports formulas and formatting.
        /// </summary>
        public Workbook Import(Stream input)
        {
            var workbook = new Workbook();
            using (var document = SpreadsheetDocument.Open(input, false))
            {
                var workbookPart = document.WorkbookPart;
                var shared = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<X.SharedStringItem>().Select(i => i.InnerText).ToList();
                var formats = workbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats?.Elements<X.CellFormat>().ToList();
                foreach (var sheetEntry in workbookPart.Workbook.Sheets.Elements<X.Sheet>())
                {
                    var sheet = workbook.Worksheets.Add();
                    sheet.Name = sheetEntry.Name;
                    var part = (WorksheetPart)workbookPart.GetPartById(sheetEntry.Id);
                    foreach (var column in part.Worksheet.Descendants<X.Column>())
                        for (uint i = column.Min; i <= column.Max; i++)
                            sheet.Columns[(int)i - 1].SetWidth(new ColumnWidth(column.Width * PixelsPerCharacter, column.CustomWidth?.Value == true));
                    foreach (var cell in part.Worksheet.Descendants<X.Cell>())
                    {
                        var reference = cell.CellReference.Value;
                        int i = 0, column = 0;
                        for (; char.IsLetter(reference[i]); i++)
                            column = column * 26 + char.ToUpperInvariant(reference[i]) - 'A' + 1;
                        var target = sheet.Cells[int.Parse(reference.Substring(i), CultureInfo.InvariantCulture) - 1, column - 1];
                        var type = cell.DataType?.Value;
                        var text = type == X.CellValues.InlineString ? cell.InlineString?.InnerText : cell.CellValue?.Text;
                        if (text == null)
                            continue;
                        if (type == X.CellValues.SharedString)
                            target.SetValue(shared[int.Parse(text, CultureInfo.InvariantCulture)]);
                        else if (type == X.CellValues.Boolean)
                            target.SetValue(text == "1");
                        else if (type == X.CellValues.InlineString || type == X.CellValues.String || type == X.CellValues.Error)
                            target.SetValue(text);
                        else if (type == X.CellValues.Date)
                            target.SetValue(DateTime.Parse(text, CultureInfo.InvariantCulture));
                        else
                        {
                            double number = double.Parse(text, CultureInfo.InvariantCulture);
                            uint formatId = formats != null && cell.StyleIndex != null && cell.StyleIndex < formats.Count
                                ? formats[(int)cell.StyleIndex.Value].NumberFormatId?.Value ?? 0 : 0;
                            // Excel's built-in date and time formats
                            if (formatId >= 14 && formatId <= 22 || formatId >= 45 && formatId <= 47)
                                target.SetValue(DateTime.FromOADate(number));
                            else
                                target.SetValue(number);
                        }
                    }
                }
            }
            return workbook;
        }
    }
}
