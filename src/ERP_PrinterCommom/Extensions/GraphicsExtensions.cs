using System.Drawing;
using System.Drawing.Drawing2D;

namespace ERP_PrinterCommom.Extensions
{
    public static class GraphicsExtension
    {
        /// <summary>
        /// Method to draw a border of a given rectangle based on its two opposite corners' coordinates.
        /// </summary>
        /// <param name="g">Graphic object.</param>
        /// <param name="color">Pen color.</param>
        /// <param name="width">Pen width.</param>
        /// <param name="p1">First point of rectangle (upper left corner).</param>
        /// <param name="p2">Second point of rectangle (bottom right corner).</param>
        public static void DrawBorder(this Graphics g, Color color, float width, Point p1, Point p2)
        {
            // Derives the two missing corners from opposite corners. For example, p1 (0,0) and p2
            // (10,5) give bottom-left (0,5) and top-right (10,0).
            g.DrawBorder(color, width, p1, new Point(p1.X, p2.Y), new Point(p2.X, p1.Y), p2);
        }

        /// <summary>
        /// Method to draw a border of a given rectangle based on its four corners' coordinates.
        /// </summary>
        /// <param name="g">Graphic object.</param>
        /// <param name="color">Pen color.</param>
        /// <param name="width">Pen width.</param>
        /// <param name="p1">First point of rectangle (upper left corner).</param>
        /// <param name="p2">Second point of rectangle (bottom left corner).</param>
        /// <param name="p3">Third point of rectangle (upper right corner).</param>
        /// <param name="p4">Fourth point of rectangle (bottom right corner).</param>
        public static void DrawBorder(this Graphics g, Color color, float width, Point p1, Point p2, Point p3, Point p4)
        {
            // The corners must come in the documented order: p1-p2 left edge, p1-p3 top, p2-p4
            // bottom, p3-p4 right. Any other order draws diagonals instead.
            using var pen = new Pen(color, width);
            g.DrawLine(pen, p1, p2);
            g.DrawLine(pen, p1, p3);
            g.DrawLine(pen, p2, p4);
            g.DrawLine(pen, p3, p4);
        }
    }
}
