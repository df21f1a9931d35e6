/*
 * Describes a whole chart: its series, titles, axis formats and date bounds. DrawCounterGraph and
 * SimpleTrendChartFormater read it, and IsAnalysis and LogoImagePath switch optional steps on.
 */
using System;
using System.Collections.Generic;

namespace GaldaLor.ALBENO.Charting.Drawer.Type
{
    public class GraphDrawDetail
    {
        public List<GraphDrawCounterDetail> GraphCounterDetails { get; set; }
        public string ChartTitle { get; set; }
        public string CategoryAxisTitle { get; set; }
        public string PrimaryValueAxisTitle { get; set; }
        public double CeilMaxValue { get; set; }
        public string SecondaryValueAxisTitle { get; set; }
        public string WorkSheetName { get; set; }
        public DateTime CategoryMaxDate { get; set; }
        public DateTime CategoryMinDate { get; set; }
        public double CategoryMajorUnit { get; set; }
        public string GraphType { get; set; }
        public string PrimaryValueAxisFormat { get; set; }
        public string SecondaryValueAxisFormat { get; set; }
        public bool IsAnalysis { get; set; }
        public string LogoImagePath { get; set; }
        public bool IsStorageFileSuffixInUse { get; set; }
    }
}
