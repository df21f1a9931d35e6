/*
 * Declares the drawing side: open a target file, then render a whole list of graph descriptions in
 * one DrawGraph call.
 */
using GaldaLor.ALBENO.Charting.Drawer.Type;
using System.Collections.Generic;

namespace GaldaLor.ALBENO.Charting.Drawer.Interface
{
    public interface Drawable
    {
        void OpenFile();
        void DrawGraph(List<GraphDrawDetail> graphDetails);
    }
}
