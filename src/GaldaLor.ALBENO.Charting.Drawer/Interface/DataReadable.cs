/*
 * Declares the read side of chart generation. It opens a data source, reads its range, and returns
 * axis titles, grouping entries, date bounds and counter series for each named graph or worksheet.
 */
using GaldaLor.ALBENO.Charting.Drawer.Type;
using System;
using System.Collections.Generic;

namespace GaldaLor.ALBENO.Charting.Drawer.Interface
{
    public interface DataReadable
    {
        void OpenFile();
        void GetDataRange();
        GraphAxisTitle GetAxisTitleForTheGraph(string graphTitle);
        List<GroupByInfo> GetGroupByInfo(string graphTitle);

        /// <summary>
        /// Unlike GetMinDate, the maximum date also takes a row limit, so the caller chooses how
        /// many rows count.
        /// </summary>
        DateTime GetMaxDate(string workSheetName, int maxRowCount);

        DateTime GetMinDate(string workSheetName);
        List<GraphDrawCounterDetail> GetGraphCounterDetail(string counterTitle, string worksheetName, 
			string counterName, List<GroupByInfo> graphGroupByData, bool isSecondaryCounter);

		List<GraphDrawCounterDetail> GetGraphTrendCounterDetail(string counterTitle, string worksheetName, string counterName, bool normalizeToZero);
	}
}
