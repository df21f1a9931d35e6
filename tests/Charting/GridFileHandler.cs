/*
 * Gives DataReader a workbook held as a dictionary of text grids. SetWorkSheet picks the current
 * grid, and the cell, count and sum methods read from it. Row 0 of a grid is the header, so
 * GetRowCount gives the number of data rows. GetDataValueByColumnName takes 1-based rows and
 * letter columns, as in a sheet address. The title, group, date, unit and maximum methods return
 * fixed values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Drawer.Type;

namespace GaldaLor.Tests.Charting
{
    /// <summary>
    /// A workbook of text grids for DataReader (rows and columns from 0; an empty text is a blank
    /// cell).
    /// </summary>
    public class GridFileHandler : IFileHandler
    {
        private Dictionary<string, string[][]> sheets;
        /// <summary>
        /// The grid chosen by the last SetWorkSheet; the read methods assume one is set.
        /// </summary>
        private string[][] sheet;

        public GridFileHandler(Dictionary<string, string[][]> sheets)
        {
            this.sheets = sheets;
        }

        public void OpenFile(string filePath) { }
        public Dictionary<string, GraphAxisTitle> GetGraphAxisTitlesFromSource() { return null; }
        public Dictionary<string, List<GroupByInfo>> GetGroupByInfoFromSource() { return null; }
        public void SaveFile(string outputFilePath) { }
        public void RemoveWorkSheets(string[] workSheetNames) { }
        public string GetWorkSheetName() { return string.Empty; }
        public DateTime GetMinDate() { return DateTime.MinValue; }
        public DateTime GetMaxDate(int rowCount) { return DateTime.MinValue; }
        public double GetMajorUnit(int rowCount) { return 1; }

        public bool SetWorkSheet(string workSheetName)
        {
            // An unknown name returns false and leaves sheet null.
            return sheets.TryGetValue(workSheetName, out sheet);
        }

        public int GetRowCount() { return sheet.Length - 1; }
        public int GetColumnCount() { return sheet[0].Length; }
        public string GetDataValue(int row, int column) { return sheet[row][column]; }
        /// <summary>
        /// One letter per index, so only the first 26 columns can be named.
        /// </summary>
        public string GetColumnNameByIndex(int index) { return ((char)('A' + index)).ToString(); }

        public string GetDataValueByColumnName(string column, int row)
        {
            // Row 2 of column B reads sheet[1][1], and rows past the grid give an empty text. Only
            // the first letter of column counts.
            return row <= sheet.Length ? sheet[row - 1][column[0] - 'A'] : string.Empty;
        }

        public int GetRowCountByColumnIndex(int columnIndex)
        {
            // Returns the index, header row 0 counted, of the last row whose cell is not empty.
            // For column C of __volume_trend (header, 4, blank) that is 1.
            return Enumerable.Range(0, sheet.Length).Last(row => sheet[row][columnIndex] != string.Empty);
        }

        public double GetColumnValueSum(string columnName, int maxRowCount)
        {
            // Sums the rows from 2 to maxRowCount that parse as numbers. For column B of __volume
            // up to row 4 that is 1 + 2 + 3 = 6; percent texts add nothing.
            return Numbers(columnName, 2, maxRowCount).Sum();
        }

        public double GetMaxRangeValue(string formulaColumn, string range)
        {
            return 0;
        }

        private IEnumerable<double> Numbers(string column, int firstRow, int lastRow)
        {
            double value = 0;
            // The last row is capped at the grid length, and the count is held at zero or more, so
            // a first row past the end gives an empty range.
            return Enumerable.Range(firstRow, Math.Max(0, Math.Min(lastRow, sheet.Length) - firstRow + 1))
                .Where(row => double.TryParse(GetDataValueByColumnName(column, row), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                .Select(row => double.Parse(GetDataValueByColumnName(column, row), CultureInfo.InvariantCulture));
        }
    }
}
