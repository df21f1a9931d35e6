/*
 * Turns lists of chart descriptions into Aspose charts, one new sheet per chart, inside the shared
 * workbook inherited from AsposeFileHandler. DrawGraph walks the descriptions, and
 * DrawCounterGraph runs a fixed sequence for each: add a sheet, give it a unique name of at most
 * 31 characters, add the chart, add one series per counter, set category data and format. For
 * analysis charts it then binds every series to a named range switched by a checkbox. Most steps
 * are virtual so subclasses can change series types, category data or formatting, and the
 * sheet-name counters are static so they persist across drawers and calls.
 */
using System;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using System.IO;
using System.Collections.Generic;
using Aspose.Cells;
using Aspose.Cells.Charts;
using System.Linq;
using System.Text.RegularExpressions;
using System.Drawing;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using GaldaLor.ALBENO.Charting.Logger;

namespace GaldaLor.ALBENO.Charting.Drawer
{
	public abstract class ChartDrawer : AsposeFileHandler, Drawable
	{
		private string outputFilePath;
		/// <summary>
		/// Counts uses of each lower-cased name key, capped at 25 characters. Being static, the
		/// numbering continues across every drawer in the process.
		/// </summary>
		private static Dictionary<string, int> workSheetNames = new Dictionary<string, int>();
        protected bool IsStoragePrefixUsed { get; set; }

		public ChartDrawer(String outputFilePath)
		{
			this.outputFilePath = outputFilePath;
		}

		public void OpenFile()
		{
			// Loads the output path given to the constructor; the shared workbook is loaded only
			// if none is open yet.
			OpenFile(outputFilePath);
		}

		#region IDrawable

		public virtual void DrawGraph(List<GraphDrawDetail> graphDetails)
		{
			if (graphDetails == null)
			{
				return;
			}

			// Draw charts
			foreach (var counterChartDetails in graphDetails)
			{
                // Each chart is drawn in its own try, so one failure is logged and the rest still
                // get drawn.
                try
                {
					IsStoragePrefixUsed = counterChartDetails.IsStorageFileSuffixInUse;

                    DrawCounterGraph(counterChartDetails);
					AppLogger.Info(string.Format("Creating chart : {0} ... done", counterChartDetails.ChartTitle));
                }
                catch (Exception e)
                {
					AppLogger.Info(string.Format("Creating chart : {0} ... failed", counterChartDetails.ChartTitle));
                    AppLogger.Debug(string.Format("Failed to draw chart {0} : {1}", counterChartDetails.ChartTitle, e.Message));
                }
			}
		}

		public virtual void DrawCounterGraph(GraphDrawDetail drawDetails)
		{
            // Analysis charts go on ordinary worksheets and others on chart sheets; see
            // AddChartWorkSheetToExcel.
            var chartWorkSheet = AddChartWorkSheetToExcel(drawDetails.IsAnalysis);

            string chartWorkSheetName = GetFormattedWorkSheetName(drawDetails.WorkSheetName);
            // The unique name is written back into the detail so later steps and callers see the
            // name actually used.
            drawDetails.WorkSheetName = chartWorkSheetName;
            SetWorkSheetName(chartWorkSheet, chartWorkSheetName);

            FormatWorkSheet(chartWorkSheet);

            var chart = AddChartToWorkSheet(chartWorkSheet);
            chart.SizeWithWindow = true;
            chart.PageSetup.PaperSize = PaperSizeType.PaperA4;

            DrawCountersInChart(chart, drawDetails.GraphCounterDetails);
            // Category data comes from the first counter's X-axis range, so GraphCounterDetails
            // must not be empty, as First throws otherwise.
            AddCategoryDataIfRequired(chart, drawDetails.GraphCounterDetails.First().XAxisValue);
            FormatChart(drawDetails, chart);

            // Named ranges and checkboxes are added only after all series exist, since
            // ChangeRangeToNamedRanges pairs series with counters by position.
            if (drawDetails.IsAnalysis)
            {
                chart.PrintSize = PrintSizeType.Fit;
                ChangeRangeToNamedRanges(chart, drawDetails.GraphCounterDetails);
            }

            if (!string.IsNullOrEmpty(drawDetails.LogoImagePath))
            {
                InsertLogo(chartWorkSheet, drawDetails.LogoImagePath);
            }
		}

        public virtual void InsertLogo(Worksheet workSheet, string logoImagePath)
        {
            using (FileStream stream = new FileStream(logoImagePath, FileMode.Open, FileAccess.Read))
            using (var logo = Image.FromStream(stream))
            {
                // The logo is scaled by integer quotients: 7000 over its width, and 3500 (or 4500
                // for images taller than 1000) over its height. A 700 x 350 image gives 10 and 10.
                int yPos = (logo.Height > 1000 ? 4500 : 3500);

                // Only the first chart gets the logo, at offset 50, 50; a sheet without charts
                // gets nothing.
                if (workSheet.Charts.Count > 0)
                {
                    workSheet.Charts[0].Shapes.AddPictureInChart(50, 50, stream, 7000 / logo.Width, yPos / logo.Height);
                }
            }
        }

        public virtual string GetFormattedWorkSheetName(string workSheetName)
        {
            string resultantWorkSheetName = workSheetName;
            // The duplicate key is the lower-cased first 25 characters when the name is longer
            // than 25, and the lower-cased full name otherwise, as sheet names ignore case.
            string workSheetKey = workSheetName.Length > 25 ? workSheetName.ToLower().Substring(0, 25) : workSheetName.ToLower();

            // Names under 31 characters are kept on first use. A repeat becomes the name, cut to
            // 25 characters, plus "..." and the previous count as three digits, so a second
            // "Memory" becomes "Memory...001" and a third "Memory...002".
            if (workSheetName.Length < 31)
            {
                if (!workSheetNames.ContainsKey(workSheetKey))
                {
                    workSheetNames.Add(workSheetKey, 1);
                }
                else
                {
                    var index = workSheetNames[workSheetKey];
                    workSheetNames[workSheetKey]++;
                    resultantWorkSheetName = string.Format("{0}...{1}", workSheetName.Length < 25 ? workSheetName : workSheetName.Substring(0, 25), string.Format("{0:000}", index));
                }
            }
            else
            {
                // Names of 31 or more characters are cut to 27 plus "..." (30 characters) on first
                // use, and to 25 plus "...001" (31 characters) on repeats. Two names sharing their
                // first 25 characters count as the same key.
                if (!workSheetNames.ContainsKey(workSheetKey))
                {
                    resultantWorkSheetName = string.Format("{0}...", workSheetName.Substring(0, 27));
                    workSheetNames.Add(workSheetKey, 1);
                }
                else
                {
                    var index = workSheetNames[workSheetKey];
                    workSheetNames[workSheetKey]++;
                    resultantWorkSheetName = string.Format("{0}...{1}", workSheetName.Substring(0, 25), string.Format("{0:000}", index));
                }
            }

            return resultantWorkSheetName;
        }

        public virtual void ChangeRangeToNamedRanges(Chart chart, List<GraphDrawCounterDetail> counterDetailsList)
        {
            int counterDetailsListIndex = 0;

            chart.Legend.Position = LegendPositionType.Right;
            chart.Legend.AutoScaleFont = false;
            chart.Legend.IsAutomaticSize = false;

            int relativeColumnForCheckbox = 1; // B is 1, C is 2, etc
            // Row 28 is below the chart, which AddChartToWorkSheet anchors from row 1 to row 26.
            int relativeRowForCheckbox = 28;

            foreach (var series in chart.NSeries)
            {
                // Series and counters are matched by position, which holds because
                // DrawCountersInChart adds one series per counter in list order.
                var counterDetail = counterDetailsList.ElementAt(counterDetailsListIndex);
                int checkBoxHeaderCellRowNumber = GetCheckBoxHeaderCellRowNumber(counterDetail);
                int blankLineReferalCellRowNumber = GetBlankLineReferalCellRowNumber(counterDetail);

                ModifySeriesToNamedRange(series, counterDetail, checkBoxHeaderCellRowNumber,
                    blankLineReferalCellRowNumber);

                AddCheckBoxToChart(chart, counterDetail, checkBoxHeaderCellRowNumber, counterDetailsListIndex,
                    relativeColumnForCheckbox, relativeRowForCheckbox);

                // Checkboxes step five columns at a time, at 1, 6, 11 and 16. The next step (21)
                // passes 16 and wraps to column 1 on the next row, giving four per row.
                relativeColumnForCheckbox += 5;
                if (relativeColumnForCheckbox > 16) // 16 is column Q
                {
                    relativeColumnForCheckbox = 1; // B is 1, C is 2, etc
                    relativeRowForCheckbox += 1;
                }
                counterDetailsListIndex++;
            }
        }

        public virtual void AddCheckBoxToChart(Chart chart, GraphDrawCounterDetail counterDetail, int checkBoxHeaderCellRowNumber, int seriesIndex,
            int checkBoxUpperLeftColumn, int checkBoxUpperLeftRow)
        {
            // Created with height 20 and width 160 at the given row and column, then resized
            // below.
            var index = chart.Worksheet.CheckBoxes.Add(checkBoxUpperLeftRow, checkBoxUpperLeftColumn, 20, 160);
            var checkBox = chart.Worksheet.CheckBoxes[index];

            // Series names longer than 32 characters are cut to 29 plus "....". These are the
            // names AddLegendForTheCounter set earlier.
            checkBox.Text = (chart.NSeries[seriesIndex].Name.Length > 32) ? chart.NSeries[seriesIndex].Name.Substring(0, 29) + "...." : chart.NSeries[seriesIndex].Name;
            checkBox.CheckedValue = Aspose.Cells.Drawing.CheckValueType.Checked;
            checkBox.Font.Name = "Calibri";
            checkBox.Font.Size = 10;
            checkBox.Height = 30;
            checkBox.Width = 300;

            // Captures the sheet prefix and column letters before the first digit: "Data!B7:B432"
            // yields "Data!B". With MaxRowCount 432 the linked cell becomes "Data!B436", the cell
            // CreateNamedRange seeds with TRUE.
            var match = Regex.Matches(counterDetail.DataRange, @"(^.*?![a-z]+?)\d", RegexOptions.IgnoreCase)[0];
            string linkedCell = match.Groups[1].Value;
            linkedCell += checkBoxHeaderCellRowNumber;
            checkBox.LinkedCell = linkedCell;
        }

        public virtual void ModifySeriesToNamedRange(Series series, GraphDrawCounterDetail counterDetail,
            int checkBoxHeaderCellRowNumber, int blankLineReferalCellRowNumber)
        {
            // Series values are pointed at a named range instead of the raw cells, so toggling the
            // checkbox switches what the series plots.
            string dataRangeWithoutWorkSheetName = GetDataRangeWithoutWorkSheetName(counterDetail.DataRange);
            string workSheetName = counterDetail.WorkSheetName;

            var rangeName = CreateNamedRange(workSheetName, checkBoxHeaderCellRowNumber,
                blankLineReferalCellRowNumber, dataRangeWithoutWorkSheetName);

            string formula = string.Format("{0}!{1}", workSheetName, rangeName.Text);
            series.Values = formula;
        }

        protected virtual void FormatChart(GraphDrawDetail drawDetails, Chart chart)
        {
            new ChartFormater().FormatChart(chart, drawDetails);
        }

        protected virtual void AddCategoryDataIfRequired(Chart chart, string range)
        {
            // Category data not required for standard charts
        }

        protected virtual void DrawCountersInChart(Chart chart, List<GraphDrawCounterDetail> counterDetails)
        {
            foreach (var counterDetail in counterDetails)
            {
                int nSeriesIndex = AddRangeToChart(chart, counterDetail);

                if (counterDetail.IsSecondaryAxis)
                {
                    DrawSecondaryAxis(chart, nSeriesIndex, counterDetail);
                }
                else
                {
                    DrawPrimaryAxis(chart, nSeriesIndex, counterDetail);
                }

                AddLegendForTheCounter(chart, nSeriesIndex, counterDetail.SeriesIdName);
            }
        }

        public virtual void AddLegendForTheCounter(Chart chart, int index, string legend)
        {
            // This series name is also what AddCheckBoxToChart later uses for the checkbox text.
            chart.NSeries[index].Name = legend;
        }

		/// <summary>
		/// Adds a range of cells to a chart and returns the newly added range's index
		/// </summary>
		/// <param name="chart"></param>
		/// <param name="counterDetail"></param>
		/// <returns></returns>
		public virtual int AddRangeToChart(Chart chart, GraphDrawCounterDetail counterDetail)
		{
			// Passing true reads the range as a column of values. The returned index is what the
			// axis and legend calls use to reach this series.
			return chart.NSeries.Add(counterDetail.DataRange, true);
		}

        public virtual Name CreateNamedRange(string workSheetName, int checkBoxHeaderCellRowNumber, int blankLineReferalCellRowNumber,
            string dataRangeWithoutWorkSheetName)
        {
            Worksheet dataSheet = workBook.Worksheets[workSheetName];
            NameCollection nameCollection = workBook.Worksheets.Names;

            // get Column, etc 'B' from 'B7:B432'
            var match = Regex.Matches(dataRangeWithoutWorkSheetName, @"^(.*?)\d")[0];
            string columnName = match.Groups[1].Value;

            // Writes TRUE into the checkbox row first, so the IF in the named range starts out
            // selecting the data.
            AddCheckBoxColumnToWorkSheet(dataSheet, checkBoxHeaderCellRowNumber, columnName); 

            // Row 1 holds the column header, which becomes the basis of the range name.
            string firstCellValue = dataSheet.Cells[columnName + 1].StringValue;
            string namedRangeName = GetNamedRangeName(workSheetName, firstCellValue);

            // Add registers the name in the workbook's name collection and returns its index.
            var index = nameCollection.Add(namedRangeName);
            Name newRange = nameCollection[index];
            newRange.RefersTo = GetRangeFormula(workSheetName, checkBoxHeaderCellRowNumber,
                blankLineReferalCellRowNumber, dataRangeWithoutWorkSheetName, columnName);

            return newRange;
        }

        public virtual string GetRangeFormula(string workSheetName, int checkBoxHeaderCellRowNumber,
            int blankLineReferalCellRowNumber, string dataRangeWithoutWorkSheetName, string columnName)
        {
            // get minRow 7 from 'B7:B432'
            var match = Regex.Matches(dataRangeWithoutWorkSheetName, string.Format(@"^{0}(\d+):", columnName))[0];
            string minimumRow = match.Groups[1].Value;

            // get maxRow 432 from 'B7:B432'
            match = Regex.Matches(dataRangeWithoutWorkSheetName, string.Format(@":{0}(\d+)$", columnName))[0];
            string maximumRow = match.Groups[1].Value;

            // Placeholders are 0 sheet, 1 column, 2 checkbox row, 4 blank row, and 5 and 6 the
            // first and last data rows. For sheet Data, range B7:B432 and MaxRowCount 432 this
            // gives =IF(Data!$B$436,Data!$B$7:$B$432,Data!$B$435:$B$435). That yields the data
            // while the checkbox cell is TRUE, otherwise the single cell three rows below the
            // data.
            string formula = string.Format("=IF({0}!${1}${2},{0}!${1}${5}:${1}${6},{0}!${1}${4}:${1}${4})",
                workSheetName, columnName, checkBoxHeaderCellRowNumber ,dataRangeWithoutWorkSheetName, blankLineReferalCellRowNumber
                , minimumRow, maximumRow);

            return formula;
        }

        public virtual string GetNamedRangeName(string workSheetName, string firstCellValue)
        {
            // Replace offending characters with _
            string modifiedRangeName = Regex.Replace(firstCellValue, @"[^a-z0-9]", "_", RegexOptions.IgnoreCase);
            // Every character but ASCII letters and digits becomes an underscore, so "% Processor
            // Time" becomes "__Processor_Time". The sheet name and "!" are then prefixed.
            return string.Format("{0}!{1}", workSheetName, modifiedRangeName);
        }

        public virtual void AddCheckBoxColumnToWorkSheet(Worksheet work, int checkBoxHeaderCellRowNumber, string columnName)
        {
            work.Cells[columnName + checkBoxHeaderCellRowNumber].PutValue(true);
        }

        public virtual string GetDataRangeWithoutWorkSheetName(string counterCompleteRange)
        {
            // Removes everything up to and including the first "!": "Data!B7:B432" becomes
            // "B7:B432", and input without "!" is returned unchanged.
            return Regex.Replace(counterCompleteRange, @"^.*?!", "");
        }

		/// <summary>
		/// Returns a row number representing the last row + 3 line gaps of raw data for that generated graph
		/// </summary>
		/// <param name="counterDetail"></param>
		/// <returns></returns>
        public virtual int GetBlankLineReferalCellRowNumber(GraphDrawCounterDetail counterDetail)
        {
            return counterDetail.MaxRowCount + 3;
        }

		/// <summary>
		/// Returns a row number representing the last row + 4 lines of raw data for that generated graph
		/// </summary>
		/// <param name="counterDetail"></param>
		/// <returns></returns>
        public virtual int GetCheckBoxHeaderCellRowNumber(GraphDrawCounterDetail counterDetail)
        {
            return counterDetail.MaxRowCount + 4;
        }

		protected virtual void DrawSecondaryAxis(Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
		{
			// Secondary-axis series are drawn as lines on the second value axis, with a light
			// green hairline border.
			chart.NSeries[nSeriesIndex].Type = GetSecondaryAxisGraphType();
			chart.NSeries[nSeriesIndex].PlotOnSecondAxis = true;
			chart.NSeries[nSeriesIndex].Border.IsVisible = true;
			chart.NSeries[nSeriesIndex].Border.Weight = Aspose.Cells.Drawing.WeightType.HairLine;
			chart.NSeries[nSeriesIndex].Border.Color = Color.LightGreen;
			chart.NSeries[nSeriesIndex].XValues = counterDetail.XAxisValue;
		}

		protected virtual Aspose.Cells.Charts.ChartType GetSecondaryAxisGraphType()
		{
			return Aspose.Cells.Charts.ChartType.Line;
		}

		public virtual void DrawPrimaryAxis(Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
		{
			// Stored in the inherited field that IsAreaStackedGraph reads, so it must be set
			// before that check. It keeps the last counter's value afterwards.
			graphType = counterDetail.GraphType;

            if (IsAreaStackedGraph())
            {
                FormatAreaStackedChart(chart, nSeriesIndex, counterDetail);
            }
            else
            {
                FormatLineChart(chart, nSeriesIndex, counterDetail);
            }
		}

        public virtual bool IsAreaStackedGraph()
        {
            // Any non-empty graph type, whatever its text, selects the stacked area style.
            return !string.IsNullOrEmpty(graphType);
        }

        protected virtual void FormatAreaStackedChart(Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
        {
            chart.NSeries[nSeriesIndex].Type = ChartType.AreaStacked;
            chart.NSeries[nSeriesIndex].XValues = counterDetail.XAxisValue;
            chart.NSeries[nSeriesIndex].Border.Weight = Aspose.Cells.Drawing.WeightType.HairLine;
            // Sets the whole chart's style, not just this series, each time a stacked area series
            // is drawn.
            chart.Style = 26;
        }

        protected virtual void FormatLineChart(Chart chart, int nSeriesIndex, GraphDrawCounterDetail counterDetail)
        {
            chart.NSeries[nSeriesIndex].Type = GetPrimaryAxisGraphType();
            chart.NSeries[nSeriesIndex].XValues = counterDetail.XAxisValue;
            chart.NSeries[nSeriesIndex].Border.Weight = Aspose.Cells.Drawing.WeightType.HairLine;
        }

		protected virtual Aspose.Cells.Charts.ChartType GetPrimaryAxisGraphType()
		{
			return Aspose.Cells.Charts.ChartType.Line;
		}

        public virtual Chart AddChartToWorkSheet(Worksheet chartWorkSheet)
        {
            // Anchored from row 1, column 1 to row 26, column 21.
            int chartIndex = chartWorkSheet.Charts.Add(GetChartType(), 1, 1, 26, 21);
            return chartWorkSheet.Charts[chartIndex];
        }

        protected virtual Aspose.Cells.Charts.ChartType GetChartType()
        {
            return Aspose.Cells.Charts.ChartType.Line;
        }

        /// <summary>
        /// Hides the gridlines of the chart worksheet
        /// </summary>
        /// <param name="chartWorkSheet"></param>
        public virtual void FormatWorkSheet(Worksheet chartWorkSheet)
        {
            chartWorkSheet.IsGridlinesVisible = false;
        }

        public virtual Worksheet AddChartWorkSheetToExcel(bool isAnalysis)
        {
            int chartWorkSheetIndex = 0;

            if (isAnalysis)
            {
                // Analysis charts get an ordinary worksheet, on which AddCheckBoxToChart later
                // places checkboxes; other charts get a dedicated chart sheet.
                chartWorkSheetIndex = workBook.Worksheets.Add();
            }
            else
            {
                chartWorkSheetIndex = workBook.Worksheets.Add(SheetType.Chart);
            }

            Worksheet chartWorkSheet = workBook.Worksheets[chartWorkSheetIndex];

            chartWorkSheet.PageSetup.LeftMargin = 0.75;
            chartWorkSheet.PageSetup.RightMargin = 0.75;
            chartWorkSheet.PageSetup.TopMargin = 1.0;
            chartWorkSheet.PageSetup.BottomMargin = 1.0;
            chartWorkSheet.PageSetup.HeaderMargin = 0.5;
            chartWorkSheet.PageSetup.FooterMargin = 0.5;

            chartWorkSheet.PageSetup.PaperSize = PaperSizeType.PaperA4Extra;
            return chartWorkSheet;
        }

        #endregion
	}
}
