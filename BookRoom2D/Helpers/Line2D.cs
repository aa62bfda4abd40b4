using System;
using System.Windows;

namespace BookRoom.Helpers
{
    /// <summary>
    /// A line in the plane through two points.
    /// </summary>
    public struct Line2D
    {
        public Point P1;
        public Point P2;

        public Line2D(Point p1, Point p2)
        {
            P1 = p1;
            P2 = p2;
        }

        /// <summary>
        /// The line shifted by v.
        /// </summary>
        public static Line2D operator +(Line2D line, Vector v)
        {
            return new Line2D(line.P1 + v, line.P2 + v);
        }

        /// <summary>
        /// The intersection of the two lines. Parallel lines give the first point of a.
        /// </summary>
        public static Point operator *(Line2D a, Line2D b)
        {
            Vector da = a.P2 - a.P1;
            Vector db = b.P2 - b.P1;
            double cross = Vector.CrossProduct(da, db);
            if (Math.Abs(cross) < 1e-9)
            {
                return a.P1;
            }
            double t = Vector.CrossProduct(b.P1 - a.P1, db) / cross;
            return a.P1 + t * da;
        }
    }
}
