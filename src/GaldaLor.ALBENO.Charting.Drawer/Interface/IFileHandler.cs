using GaldaLor.ALBENO.Charting.Drawer.Type;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaLor.ALBENO.Charting.Drawer.Interface
{
    /// <summary>
    /// Workbook access that works on one current worksheet at a time.
    /// </summary>
    public interface IFileHandler
    {
        void OpenFile(string filePath);
        Dictionary<string, GraphAxisTitle> GetGraphAxisTitlesFromSource();
        Dictionary<string, List<GroupByInfo>> GetGroupByInfoFromSource();
        /// <summary>
        /// Returns whether the worksheet was selected; the row, column and date reads below act on
        /// that sheet.
        /// </summary>
        bool SetWorkSheet(string workSheetName);
        int GetRowCount();
        int GetColumnCount();
        DateTime GetMinDate();
        /// <summary>
        /// The row count bounds the rows read, so it should not exceed the worksheet's rows.
        /// </summary>
        DateTime GetMaxDate(int rowCount);
        double GetMajorUnit(int rowCount);
        string GetDataValue(int row, int column);
        string GetDataValueByColumnName(string columnName, int rowIndex);
        string GetColumnNameByIndex(int index);
        double GetColumnValueSum(string columnName, int maxRowCount);
        void SaveFile(string outputFilePath);
        double GetMaxRangeValue(string formulaColumn,string range);
        /// <summary>
        /// Counts rows for one column alone, which may differ from the sheet-wide row count.
        /// </summary>
        int GetRowCountByColumnIndex(int columnIndex);

        /// <summary>
        /// This method removes the worksheets from the excel file.
        /// This is used to remove the worksheets which is set as 'virtual' data to patch updates to the excel. 
        /// </summary>
        /// <param name="workSheetNames">string array of worksheets</param>
        void RemoveWorkSheets(string[] workSheetNames);


        /// <summary>
        /// This method gets the work sheet name given data reference
        /// </summary>        
        string GetWorkSheetName();
    }
}
