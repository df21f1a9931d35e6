/*
 * Holds one grouping entry as a pair of instance names, with no validation; either name may be
 * null.
 */
using GaldaLor.ALBENO.Charting.Drawer.Interface;
using GaldaLor.ALBENO.Charting.Logger;
using System;

namespace GaldaLor.ALBENO.Charting.Drawer.Type
{
    public class GroupByInfo
    {
        public string InstanceName
        {
            get;
            set;
        }

        public string ParentInstanceName
        {
            get;
            set;
        }

    }
}
