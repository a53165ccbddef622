/*
 * Reads .xlsx workbooks into a DataSet through the Open XML SDK and writes a DataTable back as a
 * one-sheet workbook. Reading walks each sheet's rows and places cells by their column letters.
 * The first row becomes column names and the remaining rows become data rows. Writing builds the
 * workbook part, the worksheet part and the sheet entry in turn, storing every value as inline
 * text. Both methods report failure by returning false and writing the exception message to the
 * console.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// Excel 读写：工作簿的每个工作表读为一个表（首行为列名），表导出为单工作表的工作簿
    /// </summary>
    public class ExcelHelpService
    {
        private static ExcelHelpService _instance;

        public static ExcelHelpService Instance()
        {
            // The null-coalescing assignment creates the instance on the first call and shares it
            // afterwards.
            return _instance ??= new ExcelHelpService();
        }

        /// <summary>
        /// 读取 .xlsx：每个工作表一个 DataTable（表名为工作表名，首行为列名，其余为数据行）
        /// </summary>
        public bool TryGetDataTableFromExcel(string path, out DataSet dataSet)
        {
            dataSet = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            try
            {
                // FileShare.ReadWrite lets the workbook be read while another program still has it
                // open for writing.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var document = SpreadsheetDocument.Open(stream, false);
                var workbookPart = document.WorkbookPart;
                var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable;
                dataSet = new DataSet();
                foreach (Sheet sheet in workbookPart.Workbook.Sheets)
                {
                    var table = new DataTable(sheet.Name);
                    // The sheet's Id is a relationship id, resolved here to the worksheet part
                    // that holds its rows.
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    bool isHeader = true;
                    foreach (Row row in worksheetPart.Worksheet.Descendants<Row>())
                    {
                        var values = new Dictionary<int, string>();
                        int position = 0;
                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            // 无单元格引用时按在行中的位置
                            int index = GetColumnIndex(cell.CellReference?.Value);
                            // A cell with a column letter resets position to that column, and a
                            // cell without one takes the slot after the previous cell. For
                            // example, cells A1, one with no reference, and D1 land at 0, 1 and 3.
                            position = index >= 0 ? index : position;
                            values[position++] = GetCellText(cell, sharedStrings);
                        }
                        if (isHeader)
                        {
                            // The header width is the highest filled column plus one, so gaps also
                            // get columns; an empty first row gives a table with no columns.
                            int count = values.Count == 0 ? 0 : values.Keys.Max() + 1;
                            for (int i = 0; i < count; i++)
                            {
                                // A missing or empty header cell is named Column plus its 1-based
                                // position. A repeated name gets underscores appended until it is
                                // unique, so Name, Name becomes Name, Name_.
                                var name = values.TryGetValue(i, out var v) && !string.IsNullOrEmpty(v) ? v : "Column" + (i + 1);
                                while (table.Columns.Contains(name)) name += "_";
                                table.Columns.Add(name);
                            }
                            isHeader = false;
                            continue;
                        }
                        var dataRow = table.NewRow();
                        // Values to the right of the last header column are dropped, because the
                        // table has no column for them.
                        foreach (var pair in values.Where(p => p.Key < table.Columns.Count))
                        {
                            dataRow[pair.Key] = pair.Value;
                        }
                        table.Rows.Add(dataRow);
                    }
                    dataSet.Tables.Add(table);
                }
                // Every sheet adds a table, even one with no rows, so only a workbook without
                // sheets yields false here.
                return dataSet.Tables.Count > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("TryGetDataTableFromExcel异常:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 把表导出为 .xlsx（一个工作表，名为 sheetName，首行为列名）
        /// </summary>
        public bool ExportDataTableToExcel(DataTable table, string path, string sheetName)
        {
            if (table == null || string.IsNullOrEmpty(path)) return false;
            try
            {
                using var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                // Characters Excel forbids in sheet names are removed and the name is cut to 31
                // characters; a blank name becomes Sheet1.
                var name = string.IsNullOrWhiteSpace(sheetName) ? "Sheet1" : new string(sheetName.Where(c => "[]:*?/\\".IndexOf(c) < 0).Take(31).ToArray());
                // The sheet entry points at the worksheet part through its relationship id, which
                // is the link the reader resolves with GetPartById.
                workbookPart.Workbook.AppendChild(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = name }));
                // Cells carry no references, so the reader falls back to their order within the
                // row.
                sheetData.AppendChild(new Row(table.Columns.Cast<DataColumn>().Select(c => TextCell(c.ColumnName))));
                foreach (DataRow row in table.Rows)
                {
                    // Convert.ToString turns DBNull and null into empty text, and numbers and
                    // dates are also written as text.
                    sheetData.AppendChild(new Row(row.ItemArray.Select(v => TextCell(Convert.ToString(v)))));
                }
                workbookPart.Workbook.Save();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ExportDataTableToExcel异常:" + ex.Message);
                return false;
            }
        }

        private static Cell TextCell(string text)
        {
            return new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text ?? string.Empty)) };
        }

        private static string GetCellText(Cell cell, SharedStringTable sharedStrings)
        {
            // A shared-string cell holds an index into the shared string table, so a value of 3
            // reads the fourth entry; without a table, the raw index text is returned.
            if (cell.DataType?.Value == CellValues.SharedString && int.TryParse(cell.CellValue?.Text, out int index) && sharedStrings != null)
            {
                return sharedStrings.ElementAt(index).InnerText;
            }
            if (cell.DataType?.Value == CellValues.InlineString)
            {
                return cell.InlineString?.InnerText ?? string.Empty;
            }
            // Numbers, booleans and formula results come back as their stored text, not in the
            // format Excel displays.
            return cell.CellValue?.Text ?? string.Empty;
        }

        /// <summary>
        /// 单元格引用的列序号（"A1" 为 0，"AB3" 为 27）
        /// </summary>
        private static int GetColumnIndex(string reference)
        {
            int index = 0;
            foreach (char c in reference ?? string.Empty)
            {
                if (!char.IsLetter(c)) break;
                // Letters accumulate in base 26 with A as 1, and the first digit ends the scan.
                // For example, AA5 gives 1*26+1 = 27, which is returned as 26.
                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }
            // A null or letterless reference leaves index at 0 and returns -1, which the reader
            // treats as having no reference.
            return index - 1;
        }
    }
}
