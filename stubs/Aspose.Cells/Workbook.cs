// Stand-in for Aspose.Cells, a paid library these machines cannot have. It holds only the types and
// members that the charting drawers (GaldaLor.ALBENO.Charting.Drawer) call, and hands the real work on to EPPlus 4.5.3.3: the
// .xlsx is opened, read, changed and saved through EPPlus, formulas are worked out by EPPlus's
// calculation, and charts, their series, axes, titles, legend and names are written into the saved
// file. What EPPlus 4.5 cannot write (the check boxes of analysis charts, error bars, pictures in a
// chart, and colours, line styles and page setup) is kept on these objects only. License licenses
// nothing: it finds no licence and leaves the library unlicensed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using OfficeOpenXml;

namespace Aspose.Cells
{
    public enum SaveFormat { Xlsx }

    public enum SheetType { Worksheet, Chart }

    public enum PaperSizeType { PaperA4, PaperA4Extra }

    public enum PrintSizeType { Fit }

    /// <summary>
    /// Holds no licence and accepts none: the library stays unlicensed, and nothing fails for it.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
        }
    }

    public class WorkbookSettings
    {
        public bool CreateCalcChain { get; set; }
    }

    public class Workbook
    {
        internal ExcelPackage Package;

        public Workbook(string file)
        {
            Package = new ExcelPackage(new MemoryStream(File.ReadAllBytes(file)));
            Settings = new WorkbookSettings();
            Worksheets = new WorksheetCollection(this);
        }

        public WorkbookSettings Settings { get; private set; }

        public WorksheetCollection Worksheets { get; private set; }

        public void Save(string file, SaveFormat saveFormat)
        {
            Worksheets.WriteChartsAndNames();
            Package.SaveAs(new FileInfo(file));
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private Workbook workbook;
        private List<Worksheet> sheets;

        internal WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
            sheets = workbook.Package.Workbook.Worksheets.Select(s => new Worksheet(workbook, s, SheetType.Worksheet, s.Name)).ToList();
            Names = new NameCollection();
        }

        public NameCollection Names { get; private set; }

        public Worksheet this[int index]
        {
            get { return sheets[index]; }
        }

        /// <summary>
        /// Null when no sheet has that name (Excel's names ignore case).
        /// </summary>
        public Worksheet this[string name]
        {
            get { return sheets.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Add()
        {
            return Add(SheetType.Worksheet);
        }

        /// <summary>
        /// A chart sheet is made in EPPlus when the workbook is saved, since EPPlus makes a chart
        /// sheet together with its chart.
        /// </summary>
        public int Add(SheetType type)
        {
            int number = sheets.Count + 1;
            while (this["Sheet" + number] != null)
                number++;
            string name = "Sheet" + number;
            ExcelWorksheet sheet = type == SheetType.Chart ? null : workbook.Package.Workbook.Worksheets.Add(name);
            sheets.Add(new Worksheet(workbook, sheet, type, name));
            return sheets.Count - 1;
        }

        public void RemoveAt(string name)
        {
            Worksheet sheet = this[name];
            sheets.Remove(sheet);
            if (sheet.Sheet != null)
                workbook.Package.Workbook.Worksheets.Delete(sheet.Sheet);
        }

        internal void WriteChartsAndNames()
        {
            foreach (Worksheet sheet in sheets)
            {
                foreach (Chart chart in sheet.Charts)
                    chart.Write();
                workbook.Package.Workbook.Worksheets.MoveToEnd(sheet.Name);
            }
            foreach (Name name in Names)
            {
                if (string.IsNullOrEmpty(name.RefersTo))
                    continue;
                string formula = name.RefersTo.TrimStart('=');
                if (name.SheetName == null)
                    workbook.Package.Workbook.Names.AddFormula(name.Text, formula);
                else
                    this[name.SheetName].Sheet.Names.AddFormula(name.Text, formula);
            }
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return sheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Worksheet
    {
        private string name;
        private bool isGridlinesVisible = true;

        internal Worksheet(Workbook workbook, ExcelWorksheet sheet, SheetType type, string name)
        {
            Workbook = workbook;
            Sheet = sheet;
            Type = type;
            this.name = name;
            Cells = new Cells(sheet);
            Charts = new ChartCollection(this);
            CheckBoxes = new CheckBoxCollection();
            PageSetup = new PageSetup();
        }

        internal Workbook Workbook { get; private set; }

        /// <summary>
        /// The EPPlus sheet; null for a chart sheet until the workbook is saved.
        /// </summary>
        internal ExcelWorksheet Sheet { get; set; }

        internal SheetType Type { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (Sheet != null)
                    Sheet.Name = value;
            }
        }

        public Cells Cells { get; private set; }

        public ChartCollection Charts { get; private set; }

        public CheckBoxCollection CheckBoxes { get; private set; }

        public PageSetup PageSetup { get; private set; }

        public bool IsVisible
        {
            get { return Sheet == null || Sheet.Hidden == eWorkSheetHidden.Visible; }
        }

        public bool IsGridlinesVisible
        {
            get { return isGridlinesVisible; }
            set
            {
                isGridlinesVisible = value;
                if (Sheet != null)
                    Sheet.View.ShowGridLines = value;
            }
        }

        /// <summary>
        /// Works the formula out on this sheet with EPPlus's calculation, e.g. "=SUM(B2:B50)".
        /// </summary>
        public object CalculateFormula(string formula)
        {
            return Sheet.Calculate(formula.TrimStart('='));
        }
    }

    public class PageSetup
    {
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double HeaderMargin { get; set; }
        public double FooterMargin { get; set; }
        public PaperSizeType PaperSize { get; set; }
    }

    /// <summary>
    /// The cells of one sheet; rows and columns are counted from 0, as in Aspose.Cells.
    /// </summary>
    public class Cells
    {
        private ExcelWorksheet sheet;

        internal Cells(ExcelWorksheet sheet)
        {
            this.sheet = sheet;
            Rows = new RowCollection(this);
        }

        public Cell this[string cellName]
        {
            get { return new Cell(sheet.Cells[cellName]); }
        }

        public RowCollection Rows { get; private set; }

        /// <summary>
        /// The last row that holds a cell, or -1 on an empty sheet.
        /// </summary>
        public int MaxRow
        {
            get { return sheet.Dimension == null ? -1 : sheet.Dimension.End.Row - 1; }
        }

        public int MaxColumn
        {
            get { return sheet.Dimension == null ? -1 : sheet.Dimension.End.Column - 1; }
        }

        /// <summary>
        /// The last row that holds a value, or -1.
        /// </summary>
        public int MaxDataRow
        {
            get
            {
                int row = MaxRow;
                while (row >= 0 && !Enumerable.Range(0, MaxColumn + 1).Any(column => sheet.Cells[row + 1, column + 1].Value != null))
                    row--;
                return row;
            }
        }

        /// <summary>
        /// A cell never written is missing: null.
        /// </summary>
        public Cell GetCell(int row, int column)
        {
            ExcelRange cell = sheet.Cells[row + 1, column + 1];
            return cell.Value == null ? null : new Cell(cell);
        }

        public int GetLastDataRow(int column)
        {
            int row = MaxRow;
            while (row >= 0 && sheet.Cells[row + 1, column + 1].Value == null)
                row--;
            return row;
        }
    }

    public class RowCollection
    {
        private Cells cells;

        internal RowCollection(Cells cells)
        {
            this.cells = cells;
        }

        public int Count
        {
            get { return cells.MaxRow + 1; }
        }
    }

    public class Cell
    {
        private ExcelRange cell;

        internal Cell(ExcelRange cell)
        {
            this.cell = cell;
        }

        public object Value
        {
            get { return cell.Value; }
        }

        /// <summary>
        /// The value as the cell shows it, with its number format.
        /// </summary>
        public string StringValue
        {
            get { return cell.Text ?? string.Empty; }
        }

        public DateTime DateTimeValue
        {
            get { return cell.Value is DateTime ? (DateTime)cell.Value : DateTime.FromOADate(Convert.ToDouble(cell.Value)); }
        }

        public void PutValue(object value)
        {
            cell.Value = value;
        }
    }

    public static class CellsHelper
    {
        /// <summary>
        /// 0 gives "A", 26 gives "AA".
        /// </summary>
        public static string ColumnIndexToName(int column)
        {
            string name = string.Empty;
            for (column++; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }
    }

    /// <summary>
    /// Names such as "Sheet!Name" are scoped to that sheet; RefersTo is written when the workbook is
    /// saved.
    /// </summary>
    public class NameCollection : IEnumerable<Name>
    {
        private List<Name> names = new List<Name>();

        public Name this[int index]
        {
            get { return names[index]; }
        }

        /// <summary>
        /// A name defined again is the same name: its index is returned.
        /// </summary>
        public int Add(string text)
        {
            int bang = text.LastIndexOf('!');
            var name = new Name
            {
                SheetName = bang < 0 ? null : text.Substring(0, bang).Trim('\''),
                Text = text.Substring(bang + 1)
            };
            int index = names.FindIndex(n => n.SheetName == name.SheetName && n.Text.Equals(name.Text, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                return index;
            names.Add(name);
            return names.Count - 1;
        }

        public IEnumerator<Name> GetEnumerator()
        {
            return names.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Name
    {
        internal string SheetName { get; set; }

        /// <summary>
        /// The name without its sheet.
        /// </summary>
        public string Text { get; internal set; }

        public string RefersTo { get; set; }
    }

    public class Font
    {
        public string Name { get; set; }
        public double Size { get; set; }
    }
}
