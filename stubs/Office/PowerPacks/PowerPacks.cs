// Stand-in for Microsoft.VisualBasic.PowerPacks (ShapeContainer and LineShape as FilterDialog uses them).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic.PowerPacks
{
    public abstract class Shape
    {
        public string Name { get; set; }

        internal abstract void Draw(Graphics g);
    }

    public class LineShape : Shape
    {
        public int X1 { get; set; }
        public int X2 { get; set; }
        public int Y1 { get; set; }
        public int Y2 { get; set; }

        internal override void Draw(Graphics g)
        {
            // Always draws one pixel wide in the control-text colour, where a real LineShape uses
            // its BorderColor and BorderWidth.
            g.DrawLine(SystemPens.ControlText, X1, Y1, X2, Y2);
        }
    }

    public class ShapeContainer : Control
    {
        public List<Shape> Shapes { get; } = new List<Shape>();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Shape shape in Shapes)
                shape.Draw(e.Graphics);
        }
    }
}
