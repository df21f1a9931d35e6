/*
 * Wraps an Aspose.Cells workbook for the chart drawers. It loads the workbook once, reads the
 * optional "__title_info" and "__group_info" sheets into dictionaries, and answers cell, row,
 * column, date and formula queries against one selected worksheet. The workbook is held in a
 * static field, so every instance and subclass works on the same loaded workbook, and OpenFile
 * after the first load leaves it unchanged. SetWorkSheet must pick the current sheet before any
 * value, count, date or formula reader is used, since they all read that field. Sheet removal
 * keeps at least one visible sheet, and SaveFile writes the result as xlsx.
 */
using System;
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using System.Collections.Generic;
using Aspose.Cells;
using Aspose.Cells.Charts;
using GaldaLor.ALBENO.Charting.Drawer.Type;
using GaldaLor.ALBENO.Charting.Logger;

namespace GaldaLor.ALBENO.Charting.Drawer
{
	public class AsposeFileHandler : IFileHandler
	{
		/// <summary>
		/// Static, so it is shared by all instances. It stays null until OpenFile loads a path and
		/// is never replaced afterwards.
		/// </summary>
		protected static Workbook workBook;
		/// <summary>
		/// Read by IsAreaStackedGraph in ChartDrawer: any non-empty value selects the stacked area
		/// style.
		/// </summary>
		protected string graphType = string.Empty;

		private static bool isLicenseSet;
		/// <summary>
		/// The sheet every reader below works on. It is null until SetWorkSheet finds a sheet of
		/// the given name.
		/// </summary>
		private Worksheet workSheet;

		public AsposeFileHandler()
		{
			SetLicense();
		}

		#region IFileHandler Implementation

		public void OpenFile(string excelFilePath)
		{
			if (IsExcelNotOpened())
			{
				workBook = new Workbook(excelFilePath);
				workBook.Settings.CreateCalcChain = false;
			}
		}

		/// <summary>
		/// Returns null, not an empty dictionary, when the sheet is absent or has no rows, so
		/// callers must check for null.
		/// </summary>
		public Dictionary<string, GraphAxisTitle> GetGraphAxisTitlesFromSource()
		{
			var sheet = workBook.Worksheets["__title_info"];
			Dictionary<string, GraphAxisTitle> titleInfo = null;

			if (sheet != null && sheet.Cells.Rows.Count > 0)
			{
				titleInfo = GetAxisTitleDataFromTitleInfoSheet(sheet);
			}

			return titleInfo;
		}

		private Dictionary<string, GraphAxisTitle> GetAxisTitleDataFromTitleInfoSheet(Worksheet worksheet)
		{
			var info = new Dictionary<string, GraphAxisTitle>();

			// Row 0 is a header. Rows 1 through MaxDataRow hold the axis key, primary title and
			// secondary title in columns 0 to 2.
			for (int rowIndex = 1, rowCount = worksheet.Cells.MaxDataRow + 1; rowIndex < rowCount; rowIndex++)
			{
				var axis = GetCellValue(worksheet, rowIndex, 0);
				var primary = GetCellValue(worksheet, rowIndex, 1);
				var secondary = GetCellValue(worksheet, rowIndex, 2);

				// A later row for the same axis replaces the entry only if it carries a title.
				// Rows ("Y","CPU","") then ("Y","","") leave CPU as the primary title, while a
				// following ("Y","","MB") replaces it with an empty primary and an MB secondary.
				if (!info.ContainsKey(axis) || !string.IsNullOrEmpty(primary) || !string.IsNullOrEmpty(secondary))
				{
					info[axis] = new GraphAxisTitle()
					{
						PrimaryAxis = primary,
						SecondaryAxis = secondary
					};
				}
			}

			return info;
		}

		/// <summary>
		/// Like the title reader, this returns null when the sheet is missing or empty.
		/// </summary>
		public Dictionary<string, List<GroupByInfo>> GetGroupByInfoFromSource()
		{
			var sheet = workBook.Worksheets["__group_info"];
			Dictionary<string, List<GroupByInfo>> groupInfo = null;

			if (sheet != null && sheet.Cells.Rows.Count > 0)
			{
				groupInfo = GetGroupByDataFromGroupInfoSheet(sheet);
			}
			return groupInfo;
		}

		private Dictionary<string, List<GroupByInfo>> GetGroupByDataFromGroupInfoSheet(Worksheet worksheet)
		{
			var info = new Dictionary<string, List<GroupByInfo>>();

			// Skips header row 0. Each later row adds one entry under its counter name in column
			// 0, so duplicates are kept and row order is preserved within each list.
			for (int rowIndex = 1, rowCount = worksheet.Cells.MaxDataRow + 1; rowIndex < rowCount; rowIndex++)
			{
				var counterName = GetCellValue(worksheet, rowIndex, 0);
				var parentInstanceName = GetCellValue(worksheet, rowIndex, 1);
				var instanceName = GetCellValue(worksheet, rowIndex, 2);

				if (!info.ContainsKey(counterName))
				{
					info[counterName] = new List<GroupByInfo>();
				}

				info[counterName].Add(new GroupByInfo()
				{
					ParentInstanceName = parentInstanceName,
					InstanceName = instanceName
				});
			}

			return info;
		}

		public double GetColumnValueSum(string columnName, int maxRowCount)
		{
			// Row 1 is the header, so the sum starts at row 2: column C with maxRowCount 50 gives
			// =SUM(C2:C50).
			string sumFormula = string.Format("=SUM({0}2:{0}{1})", columnName, maxRowCount);
			object summationResult = workSheet.CalculateFormula(sumFormula);
			return Convert.ToDouble(summationResult);
		}

		public string GetDataValueByColumnName(string columnName, int rowIndex)
		{
			// Builds an A1 reference, so rowIndex here is 1-based, unlike the zero-based indexes
			// of GetDataValue.
			return workSheet.Cells[columnName + rowIndex].StringValue;
		}

		public string GetDataValue(int row, int column)
		{
			return GetCellValue(workSheet, row, column);
		}

		public string GetColumnNameByIndex(int index)
		{
			return CellsHelper.ColumnIndexToName(index);
		}

		/// <summary>
		/// Missing cells read as an empty string instead of null, since GetCell can return null for
		/// cells that were never created.
		/// </summary>
		private string GetCellValue(Worksheet worksheet, int rowIndex, int columnIndex)
		{
			var cell = worksheet.Cells.GetCell(rowIndex, columnIndex);
			if (cell != null)
			{
				return cell.StringValue;
			}
			else
			{
				return string.Empty;
			}
		}

		public int GetRowCount()
		{
			// MaxRow is zero-based, so A{rowCount + 1} is that same row in A1 form. The loop walks
			// up past rows whose column A is empty or holds "CheckBoxHeader". With MaxRow 10, A11
			// empty and A10 filled, it returns 9.
			int rowCount = workSheet.Cells.MaxRow;
            while (workSheet.Cells[string.Format("A{0}", rowCount + 1)].Value == null || workSheet.Cells[string.Format("A{0}", rowCount + 1)].Value.Equals("CheckBoxHeader"))
			{
				rowCount--;
			}

			return rowCount;
		}

		public int GetRowCountByColumnIndex(int columnIndex)
		{
			return workSheet.Cells.GetLastDataRow(columnIndex);
		}

		public int GetColumnCount()
		{
			// MaxColumn is a zero-based index; adding one turns it into a count.
			return workSheet.Cells.MaxColumn + 1;
		}

		public DateTime GetMinDate()
		{
			// A2 is the first row below the header, so this is the date of the first data row.
			return workSheet.Cells["A2"].DateTimeValue;
		}

		public DateTime GetMaxDate(int rowCount)
		{
			return workSheet.Cells[string.Format("A{0}", rowCount)].DateTimeValue;
		}

		public double GetMajorUnit(int rowCount)
		{
			// Spreads the category axis over about seven major ticks: 30 rows give ceiling(29 / 7)
			// = 5, and a single row gives 0.
			return Math.Ceiling((rowCount - 1) / 7.0);
		}

		public bool SetWorkSheet(string workSheetName)
		{
			workSheet = workBook.Worksheets[workSheetName];

			if (workSheet != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// To get the max. value for the given range.Calculation is done through Microsoft excel formula max
		/// </summary>
		/// <param name="formulaColumn">Name of the maxvalue calculation column</param>
		/// <param name="range">Range  to calculate max value </param>
		/// <returns></returns>
		public double GetMaxRangeValue(string formulaColumn, string range)
		{
			// Only range enters the formula; "B2:B40" evaluates =MAX(B2:B40) on the current sheet.
			return Convert.ToDouble(workSheet.CalculateFormula(string.Format("=MAX({0})", range)));
		}

		protected void SetWorkSheetName(Worksheet chartWorkSheet, string name)
		{
			chartWorkSheet.Name = name;
		}

		public string GetWorkSheetName()
		{
			return workSheet == null ? string.Empty : workSheet.Name;
		}

        public void SaveFile(string outputFilePath)
        {
			workBook.Save(outputFilePath, SaveFormat.Xlsx);
        }

		#endregion

		private void SetLicense()
		{
			if (!isLicenseSet)
			{
				License excelLicense = new License();
				excelLicense.SetLicense("Aspose.Total.lic");
			}
		}

		private bool IsExcelNotOpened()
		{
			return workBook == null;
		}

		public void RemoveWorkSheets(string[] workSheetNames)
		{
			// Counted once up front and lowered as visible sheets go, so the last visible sheet is
			// kept. With two visible sheets named for removal, the first goes (2 - 1 > 0) and the
			// second stays (1 - 1 = 0).
			int visibleSheetsCount = GetNumberOfVisibleSheets();

			foreach (var name in workSheetNames)
			{
				try
				{
					if (CanRemoveSheet(visibleSheetsCount, name))
					{
						// Only a visible sheet lowers the count of visible sheets.
						if (workBook.Worksheets[name].IsVisible)
							visibleSheetsCount--;
						workBook.Worksheets.RemoveAt(name);
					}
				}
				catch (Exception e)
				{
					// A failure on one name is logged and the loop moves on to the remaining
					// names.
					AppLogger.Debug(string.Format("Failed to remove worksheet {0} : {1}", name, e.Message));
				}
			}
		}

		private bool CanRemoveSheet(int numberOfVisibleSheets, string workSheetName)
		{
			// Unknown names return false. Hidden sheets may always go; visible ones only while
			// another visible sheet would remain.
			if(workBook.Worksheets[workSheetName] != null)
			{
				if(!workBook.Worksheets[workSheetName].IsVisible)
				{
					return true;
				}

				if(numberOfVisibleSheets - 1 > 0)
				{
					return true;
				}
			}

			return false;
		}

		private int GetNumberOfVisibleSheets()
		{
			int count = 0;
			foreach(Worksheet sheet in workBook.Worksheets)
			{
				if(sheet.IsVisible)
				{
					count ++;
				}
			}

			return count;
		}
	}
}
