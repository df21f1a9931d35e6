/*
 * Primary and secondary axis titles that DataReader looks up by graph title.
 */
namespace GaldaLor.ALBENO.Charting.Drawer.Type
{
    public class GraphAxisTitle
    {
        public string PrimaryAxis { get; set; }
        public string SecondaryAxis { get; set; }
    }
}
