/*
 * Describes one chart series. Ranges are sheet-qualified strings such as "Sheet!B2:B101", and
 * SeriesIdName is the label that drawers match series by.
 */
namespace GaldaLor.ALBENO.Charting.Drawer.Type
{
    public class GraphDrawCounterDetail
    {
        public string DataRange { get; set; }
        public string InstanceName { get; set; }
        public double ValueSum { get; set; }
        public string XAxisValue { get; set; }
        public string ShortInstanceName { get; set; }
        public bool IsSecondaryAxis { get; set; }
        public string ValueAxisFormat { get; set; }
        public string ParentInstance { get; set; }
        public string CounterNameSorting { get; set; }
        public string WorkSheetName { get; set; }
        public int MaxRowCount { get; set; }
        public string GraphType { get; set; }
        public double SeriesMaxAfterColumn20 { get; set; }
        public string SeriesIdName { get; set; }
    }
}
