// Part of the Aspose.Cells stand-in (see Workbook.cs): charts are kept on these objects while the
// drawers set them up, and written into the workbook through EPPlus when it is saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Cells.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

namespace Aspose.Cells.Charts
{
    public enum ChartType { Line, AreaStacked, ScatterConnectedByLinesWithoutDataMarker }

    public enum LegendPositionType { Bottom, Right, NotDocked }

    public enum TickMarkType { Outside }

    public enum CategoryType { CategoryScale, TimeScale }

    public enum TimeUnit { Days }

    public enum ErrorBarType { Custom }

    public enum ErrorBarDisplayType { Both }

    public class ChartCollection : IEnumerable<Chart>
    {
        private Worksheet worksheet;
        private List<Chart> charts = new List<Chart>();

        internal ChartCollection(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Chart this[int index]
        {
            get { return charts[index]; }
        }

        public int Count
        {
            get { return charts.Count; }
        }

        public int Add(ChartType type, int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
        {
            charts.Add(new Chart(worksheet, type, upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn));
            return charts.Count - 1;
        }

        public IEnumerator<Chart> GetEnumerator()
        {
            return charts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Chart
    {
        private int upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn;

        internal Chart(Worksheet worksheet, ChartType type, int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
        {
            Worksheet = worksheet;
            Type = type;
            this.upperLeftRow = upperLeftRow;
            this.upperLeftColumn = upperLeftColumn;
            this.lowerRightRow = lowerRightRow;
            this.lowerRightColumn = lowerRightColumn;
            NSeries = new SeriesCollection(this);
            Title = new Title();
            ValueAxis = new Axis(true);
            SecondValueAxis = new Axis(true);
            SecondValueAxis.MajorGridLines.IsVisible = false;
            CategoryAxis = new Axis(false);
            SecondCategoryAxis = new Axis(false);
            Legend = new Legend();
            PlotArea = new ChartFrame();
            ChartArea = new ChartFrame();
            PageSetup = new PageSetup();
            Shapes = new ShapeCollection();
            ShowLegend = true;
        }

        public Worksheet Worksheet { get; private set; }
        public ChartType Type { get; private set; }
        public SeriesCollection NSeries { get; private set; }
        public Title Title { get; private set; }
        public Axis ValueAxis { get; private set; }
        public Axis SecondValueAxis { get; private set; }
        public Axis CategoryAxis { get; private set; }
        public Axis SecondCategoryAxis { get; private set; }
        public Legend Legend { get; private set; }
        public ChartFrame PlotArea { get; private set; }
        public ChartFrame ChartArea { get; private set; }
        public PageSetup PageSetup { get; private set; }
        public ShapeCollection Shapes { get; private set; }
        public string Name { get; set; }
        public bool SizeWithWindow { get; set; }
        public PrintSizeType PrintSize { get; set; }
        public int Style { get; set; }
        public bool ShowLegend { get; set; }

        /// <summary>
        /// Works out the automatic maximum and major unit of both value axes from the data of the
        /// series plotted on them; stacked areas count with their sums.
        /// </summary>
        public void Calculate()
        {
            ValueAxis.Scale(DataMaximum(false));
            SecondValueAxis.Scale(DataMaximum(true));
        }

        private double DataMaximum(bool secondAxis)
        {
            List<Series> series = NSeries.Where(s => s.PlotOnSecondAxis == secondAxis).ToList();
            IEnumerable<double> single = series.Where(s => s.Type != ChartType.AreaStacked).SelectMany(s => Values(s.Values));
            IEnumerable<double> stacked = series.Where(s => s.Type == ChartType.AreaStacked)
                .SelectMany(s => Values(s.Values).Select((value, row) => new { value, row }))
                .GroupBy(v => v.row, v => v.value).Select(row => row.Sum());
            return single.Concat(stacked).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The numbers in a range such as "Sheet!B2:B50".
        /// </summary>
        internal List<double> Values(string reference)
        {
            var values = new List<double>();
            int bang = reference == null ? -1 : reference.LastIndexOf('!');
            Worksheet sheet = bang < 0 ? null : Worksheet.Workbook.Worksheets[reference.Substring(0, bang).Trim('\'')];
            if (sheet == null || sheet.Sheet == null || !ExcelCellBase.IsValidAddress(reference.Substring(bang + 1)))
                return values;
            ExcelAddressBase address = new ExcelAddressBase(reference.Substring(bang + 1));
            for (int row = address.Start.Row; row <= address.End.Row; row++)
                for (int column = address.Start.Column; column <= address.End.Column; column++)
                {
                    object value = sheet.Sheet.Cells[row, column].Value;
                    if (value is double || value is int || value is long || value is decimal || value is float)
                        values.Add(Convert.ToDouble(value));
                }
            return values;
        }

        /// <summary>
        /// Series colours where the drawers set none.
        /// </summary>
        private static readonly System.Drawing.Color[] Palette =
        {
            System.Drawing.Color.RoyalBlue, System.Drawing.Color.OrangeRed, System.Drawing.Color.ForestGreen, System.Drawing.Color.Goldenrod,
            System.Drawing.Color.MediumPurple, System.Drawing.Color.Teal, System.Drawing.Color.SaddleBrown, System.Drawing.Color.DeepPink
        };

        private static eChartType ToEPPlus(ChartType type)
        {
            switch (type)
            {
                case ChartType.AreaStacked:
                    return eChartType.AreaStacked;
                case ChartType.ScatterConnectedByLinesWithoutDataMarker:
                    return eChartType.XYScatterLinesNoMarkers;
                default:
                    return eChartType.Line;
            }
        }

        /// <summary>
        /// Writes the chart through EPPlus: a chart sheet is made with it, a normal sheet gets it as a
        /// drawing. Series of another type or on the second axis go into chart groups of their own.
        /// </summary>
        internal void Write()
        {
            // Smooth, the plot and chart area colours, the legend border and size, Style,
            // PrintSize, SizeWithWindow and PageSetup are kept on the objects but never written,
            // unlike Aspose.Cells, which saves them with the chart.
            Series firstPrimary = NSeries.FirstOrDefault(s => !s.PlotOnSecondAxis);
            ChartType mainType = firstPrimary == null ? Type : firstPrimary.Type;
            ExcelChart main;
            if (Worksheet.Type == SheetType.Chart)
            {
                ExcelChartsheet chartSheet = Worksheet.Workbook.Package.Workbook.Worksheets.AddChart(Worksheet.Name, ToEPPlus(mainType));
                Worksheet.Sheet = chartSheet;
                main = chartSheet.Chart;
            }
            else
            {
                main = Worksheet.Sheet.Drawings.AddChart(string.IsNullOrEmpty(Name) ? "Chart" + (Worksheet.Sheet.Drawings.Count + 1) : Name, ToEPPlus(mainType));
                main.SetPosition(upperLeftRow, 0, upperLeftColumn, 0);
                // The size assumes every column is 64 pixels wide and every row 20 pixels high,
                // whereas Aspose.Cells anchors the chart to the real cells, so wider or taller
                // cells give a smaller chart here than in Aspose.Cells.
                main.SetSize((lowerRightColumn - upperLeftColumn) * 64, (lowerRightRow - upperLeftRow) * 20);
            }

            var groups = new Dictionary<string, ExcelChart> { { mainType + "/False", main } };
            ExcelChart secondary = null;
            int position = 0;
            foreach (Series series in NSeries)
            {
                string key = series.Type + "/" + series.PlotOnSecondAxis;
                if (!groups.ContainsKey(key))
                {
                    groups[key] = main.PlotArea.ChartTypes.Add(ToEPPlus(series.Type));
                    groups[key].UseSecondaryAxis = series.PlotOnSecondAxis;
                }
                if (series.PlotOnSecondAxis)
                    secondary = groups[key];
                string category = series.PlotOnSecondAxis && NSeries.SecondCategoryData != null ? NSeries.SecondCategoryData : NSeries.CategoryData;
                ExcelChartSerie serie = groups[key].Series.Add(series.Values, series.XValues ?? category);
                serie.Header = series.Name;
                System.Drawing.Color color = Palette[position++ % Palette.Length];
                if (series.Type == ChartType.AreaStacked)
                    serie.Fill.Color = series.Area.ForegroundColor.IsEmpty ? color : series.Area.ForegroundColor;
                else
                    serie.Border.Fill.Color = !series.Line.Color.IsEmpty ? series.Line.Color : !series.Border.Color.IsEmpty ? series.Border.Color : color;
            }

            if (!string.IsNullOrEmpty(Title.Text))
                main.Title.Text = Title.Text;
            CategoryAxis.Write(main.XAxis, mainType == ChartType.ScatterConnectedByLinesWithoutDataMarker);
            ValueAxis.Write(main.YAxis, true);
            if (secondary != null)
                SecondValueAxis.Write(secondary.YAxis, true);
            // Only Bottom and Right are written, so NotDocked ends up on the right, whereas
            // Aspose.Cells leaves such a legend undocked.
            if (!ShowLegend)
                main.Legend.Remove();
            else
                main.Legend.Position = Legend.Position == LegendPositionType.Bottom ? eLegendPosition.Bottom : eLegendPosition.Right;
        }
    }

    public class SeriesCollection : IEnumerable<Series>
    {
        private Chart chart;
        private List<Series> series = new List<Series>();

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        public Series this[int index]
        {
            get { return series[index]; }
        }

        public int Count
        {
            get { return series.Count; }
        }

        /// <summary>
        /// Shared category (x) range of the series that have no x values of their own.
        /// </summary>
        public string CategoryData { get; set; }

        public string SecondCategoryData { get; set; }

        /// <summary>
        /// Adds one series for the range (a single column here) and returns its index.
        /// </summary>
        public int Add(string area, bool isVertical)
        {
            // isVertical is ignored and the whole range always becomes one series, whereas
            // Aspose.Cells splits a range of several columns (or rows) into one series per column
            // (or row).
            series.Add(new Series { Values = area, Type = chart.Type });
            return series.Count - 1;
        }

        public IEnumerator<Series> GetEnumerator()
        {
            return series.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Series
    {
        public Series()
        {
            Border = new Line();
            Line = new Line();
            Area = new Area();
            YErrorBar = new ErrorBar();
        }

        public string Values { get; set; }
        public string XValues { get; set; }
        public string Name { get; set; }
        public ChartType Type { get; set; }
        public bool PlotOnSecondAxis { get; set; }
        public bool Smooth { get; set; }
        public Line Border { get; private set; }
        public Line Line { get; private set; }
        public Area Area { get; private set; }
        public ErrorBar YErrorBar { get; private set; }
    }

    /// <summary>
    /// Error bars are kept here only: EPPlus 4.5 does not write them.
    /// </summary>
    public class ErrorBar
    {
        public ErrorBarType Type { get; set; }
        public string PlusValue { get; set; }
        public string MinusValue { get; set; }
        public ErrorBarDisplayType DisplayType { get; set; }
        public bool IsVisible { get; set; }
        public bool IsAuto { get; set; }
        public bool ShowMarkerTTop { get; set; }
    }

    public class Axis
    {
        private object maxValue = 0d;
        private double majorUnit;
        private bool valueAxis;

        internal Axis(bool valueAxis)
        {
            this.valueAxis = valueAxis;
            Title = new Title();
            TickLabels = new TickLabels();
            MajorGridLines = new Line { IsVisible = valueAxis };
            IsAutomaticMaxValue = true;
            IsAutomaticMajorUnit = true;
            IsVisible = true;
        }

        public Title Title { get; private set; }
        public TickLabels TickLabels { get; private set; }
        public Line MajorGridLines { get; private set; }
        public object MinValue { get; set; }
        public bool IsAutomaticMaxValue { get; set; }
        public bool IsAutomaticMajorUnit { get; set; }
        public bool IsVisible { get; set; }
        public TickMarkType MajorTickMark { get; set; }
        public CategoryType CategoryType { get; set; }
        public int TickMarkSpacing { get; set; }
        public int TickLabelSpacing { get; set; }
        public TimeUnit BaseUnitScale { get; set; }
        public TimeUnit MajorUnitScale { get; set; }

        /// <summary>
        /// Setting it turns the automatic maximum off.
        /// </summary>
        public object MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                IsAutomaticMaxValue = false;
            }
        }

        /// <summary>
        /// Setting it turns the automatic unit off.
        /// </summary>
        public double MajorUnit
        {
            get { return majorUnit; }
            set
            {
                majorUnit = value;
                IsAutomaticMajorUnit = false;
            }
        }

        /// <summary>
        /// Picks a unit of 1, 2 or 5 times a power of ten that splits the data into about five
        /// steps, and the maximum as the data maximum rounded up to whole units; e.g. 87 gives a
        /// unit of 20 and a maximum of 100. No positive data gives a maximum of 0.
        /// </summary>
        internal void Scale(double dataMaximum)
        {
            if (IsAutomaticMajorUnit)
            {
                double rough = dataMaximum > 0 ? dataMaximum / 5 : 0.02;
                double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
                majorUnit = new[] { 1, 2, 5, 10 }.First(step => step * magnitude >= rough * (1 - 1e-9)) * magnitude;
            }
            if (IsAutomaticMaxValue)
                maxValue = dataMaximum > 0 ? Math.Ceiling(dataMaximum / majorUnit) * majorUnit : 0d;
        }

        /// <summary>
        /// Tick mark and tick label spacing, CategoryType, the time unit scales, the tick mark type
        /// and the title font are not written, while Aspose.Cells saves them into the chart.
        /// </summary>
        internal void Write(ExcelChartAxis axis, bool withScale)
        {
            if (!string.IsNullOrEmpty(Title.Text))
                axis.Title.Text = Title.Text;
            if (withScale)
            {
                if (MinValue != null)
                    axis.MinValue = ToDouble(MinValue);
                if (!IsAutomaticMaxValue)
                    axis.MaxValue = ToDouble(maxValue);
                if (!IsAutomaticMajorUnit)
                    axis.MajorUnit = majorUnit;
            }
            if (!string.IsNullOrEmpty(TickLabels.NumberFormat))
                axis.Format = TickLabels.NumberFormat;
            if (MajorGridLines.IsVisible)
                axis.MajorGridlines.Fill.Color = MajorGridLines.Color.IsEmpty ? System.Drawing.Color.LightGray : MajorGridLines.Color;
            else
                axis.RemoveGridlines(true, false);
            axis.Deleted = !IsVisible;
        }

        private static double ToDouble(object value)
        {
            return value is DateTime ? ((DateTime)value).ToOADate() : Convert.ToDouble(value);
        }
    }

    public class TickLabels
    {
        public string NumberFormat { get; set; }
        public bool NumberFormatLinked { get; set; }
    }

    public class Title
    {
        public Title()
        {
            TextFont = new Font();
        }

        public string Text { get; set; }
        public int RotationAngle { get; set; }
        public Font TextFont { get; private set; }
    }

    public class Legend
    {
        public Legend()
        {
            Border = new Line();
            Position = LegendPositionType.Right;
        }

        public LegendPositionType Position { get; set; }
        public bool AutoScaleFont { get; set; }
        public bool IsAutomaticSize { get; set; }
        public Line Border { get; private set; }
    }

    /// <summary>
    /// The plot area or the chart area.
    /// </summary>
    public class ChartFrame
    {
        public ChartFrame()
        {
            Area = new Area();
        }

        public Area Area { get; private set; }
    }

    /// <summary>
    /// A picture placed in a chart, kept here only: EPPlus 4.5 does not write pictures into charts.
    /// </summary>
    public class Picture
    {
        public int Top { get; internal set; }
        public int Left { get; internal set; }
        public byte[] Data { get; internal set; }
        public int WidthScale { get; internal set; }
        public int HeightScale { get; internal set; }
    }

    public class ShapeCollection
    {
        public ShapeCollection()
        {
            Pictures = new List<Picture>();
        }

        public List<Picture> Pictures { get; private set; }

        public Picture AddPictureInChart(int top, int left, Stream stream, int widthScale, int heightScale)
        {
            var data = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(data);
            Pictures.Add(new Picture { Top = top, Left = left, Data = data.ToArray(), WidthScale = widthScale, HeightScale = heightScale });
            return Pictures.Last();
        }
    }
}
