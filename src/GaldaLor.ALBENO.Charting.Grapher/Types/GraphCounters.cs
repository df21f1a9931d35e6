/*
 * Holds one configured counter request: the graphers pass Title, SheetName and SeriesName to the
 * data reader, and only the trend grapher also passes NormalizeToZero.
 */
using GaldaLor.ALBENO.Charting.Drawer.Type;

namespace GaldaLor.ALBENO.Charting.Grapher.Types
{
    public class GraphCounters
    {
        public string SheetName
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public string SeriesName
        {
            get;
            set;
        }
        public bool IsSecondaryAxisCounter
        {
            get;
            set;
        }
        public bool NormalizeToZero
        {
            get;
            set;
        }
    }
}
