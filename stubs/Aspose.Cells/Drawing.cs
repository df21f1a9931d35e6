// Part of the Aspose.Cells stand-in (see Workbook.cs): line, area and check box settings, kept on
// these objects; EPPlus 4.5 writes none of them.
using System.Collections.Generic;
using System.Drawing;

namespace Aspose.Cells.Drawing
{
    public enum WeightType { HairLine, SingleLine, MediumLine }

    public enum LineType { Dash }

    public enum CheckValueType { Checked }

    /// <summary>
    /// A series line or border, or a gridline.
    /// </summary>
    public class Line
    {
        public Line()
        {
            IsVisible = true;
        }

        public bool IsVisible { get; set; }
        public Color Color { get; set; }
        public LineType Style { get; set; }
        public WeightType Weight { get; set; }
        public double WeightPt { get; set; }
    }

    public class Area
    {
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public double Transparency { get; set; }
    }

    /// <summary>
    /// A check box on a worksheet, linked to the cell that it switches.
    /// </summary>
    public class CheckBox
    {
        public CheckBox()
        {
            Font = new Font();
        }

        public int UpperLeftRow { get; internal set; }
        public int UpperLeftColumn { get; internal set; }
        public string Text { get; set; }
        public CheckValueType CheckedValue { get; set; }
        public Font Font { get; private set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string LinkedCell { get; set; }
    }

    public class CheckBoxCollection
    {
        private List<CheckBox> checkBoxes = new List<CheckBox>();

        public CheckBox this[int index]
        {
            get { return checkBoxes[index]; }
        }

        public int Count
        {
            get { return checkBoxes.Count; }
        }

        public int Add(int upperLeftRow, int upperLeftColumn, int height, int width)
        {
            checkBoxes.Add(new CheckBox { UpperLeftRow = upperLeftRow, UpperLeftColumn = upperLeftColumn, Height = height, Width = width });
            return checkBoxes.Count - 1;
        }
    }
}
