/*
 * Shape that draws Number polyline copies of Data, each shifted sideways so that neighbors are Gap
 * plus StrokeThickness apart and the set is centered on the original line. Changing Data or
 * Tolerance flattens Data into pathGeoSrc and then regenerates the copies. Changing Number or Gap
 * only regenerates pathGeoDst from the flattened source, and DefiningGeometry hands pathGeoDst to
 * the Shape base for layout and drawing. Geometry objects come from pathHelper's Get methods, and
 * the previous ones are passed to its CacheAll before each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media;
using Shapes = System.Windows.Shapes;
using BookRoom.Helpers;

namespace BookRoom2D.Controls.Shapes
{
    /// <summary>
    /// 平行曲线
    /// </summary>
    public class ParallelPath : System.Windows.Shapes.Shape
    {
        private PathGeometryHelper pathHelper = new PathGeometryHelper();
        private PathGeometry pathGeoSrc = null;
        private PathGeometry pathGeoDst = null;

        /// <summary>
        /// Scratch list reused by GenerateGeometry for each source figure's points.
        /// </summary>
        private List<Point> points = new List<Point>();

        public ParallelPath()
        {
        }

        /// <summary>
        /// Reuses Path.Data's property with its own metadata, so setting Data here re-flattens the
        /// shape.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
                               Path.DataProperty.AddOwner(typeof(ParallelPath),
                              new FrameworkPropertyMetadata(null,
                              new PropertyChangedCallback(SourcePropertyChanged)));
        /// <summary>
        /// Tolerance, Number and Gap must be above zero, and setting zero or less throws
        /// ArgumentException. Tolerance defaults to 0.25, Number to 2 and Gap to 2.0.
        /// </summary>
        public static readonly DependencyProperty ToleranceProperty =
                              DependencyProperty.Register("Tolerance", typeof(double), typeof(ParallelPath),
                              new FrameworkPropertyMetadata(0.25d,
                              new PropertyChangedCallback(SourcePropertyChanged)), ValidateTolerance);
        /// <summary>
        /// Number and Gap only regenerate the copies, reusing the flattened source.
        /// </summary>
        public static readonly DependencyProperty NumberProperty =
                              DependencyProperty.Register("Number", typeof(int), typeof(ParallelPath),
                              new FrameworkPropertyMetadata(2,
                              new PropertyChangedCallback(DestinationPropertyChanged)), ValidateNumber);
        public static readonly DependencyProperty GapProperty =
                               DependencyProperty.Register("Gap", typeof(double), typeof(ParallelPath),
                               new FrameworkPropertyMetadata(2.0d,
                               new PropertyChangedCallback(DestinationPropertyChanged)), ValidateGap);



        /// <summary>
        /// Static callbacks forward to the instance methods of the same name.
        /// </summary>
        private static void SourcePropertyChanged(DependencyObject obj,
                                                  DependencyPropertyChangedEventArgs args)
        {
            (obj as ParallelPath).SourcePropertyChanged(args);
        }

        private static void DestinationPropertyChanged(DependencyObject obj,
                                                       DependencyPropertyChangedEventArgs args)
        {
            (obj as ParallelPath).DestinationPropertyChanged(args);
        }

        private void SourcePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            //clear previous cache and create new one
            pathHelper.CacheAll(pathGeoSrc);

            // The flattened result is kept so that later Number or Gap changes skip this step.
            pathGeoSrc = pathHelper.FlattenGeometry(this.Data,
                                          this.Tolerance);
            //Generate destination
            DestinationPropertyChanged(args);
        }

        private void DestinationPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            //clear previous cache and create new one
            pathHelper.CacheAll(pathGeoDst);

            pathGeoDst = GenerateGeometry(pathGeoSrc);

            //Cause update
            this.InvalidateMeasure();
        }

        private static bool ValidateTolerance(object value)
        {
            return ((double)value) > 0;
        }

        private static bool ValidateNumber(object value)
        {
            return ((int)value) > 0;
        }

        private static bool ValidateGap(object value)
        {
            return ((double)value) > 0;
        }

        public Geometry Data
        {
            set
            {
                SetValue(DataProperty, value);
            }
            get
            {
                return ((Geometry)GetValue(DataProperty));
            }
        }

        /// <summary>
        /// 平坦化的精度
        /// </summary>
        public double Tolerance
        {
            set
            {
                SetValue(ToleranceProperty, value);
            }
            get
            {
                return ((double)GetValue(ToleranceProperty));
            }
        }

        /// <summary>
        /// 数量
        /// </summary>
        public int Number
        {
            set
            {
                SetValue(NumberProperty, value);
            }
            get
            {
                return ((int)GetValue(NumberProperty));
            }
        }

        /// <summary>
        /// 曲线间的间隔
        /// </summary>
        public double Gap
        {
            set
            {
                SetValue(GapProperty, value);
            }
            get
            {
                return ((double)GetValue(GapProperty));
            }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Null until one of the property callbacks has run once.
                return pathGeoDst;
            }
        }

        private PathGeometry GenerateGeometry(PathGeometry pathSrc)
        {
            // A fresh empty geometry is returned when there is no flattened source, so nothing is
            // drawn.
            PathGeometry pathGeo = pathHelper.GetPathGeometry();

            if (pathSrc == null)
            {
                return pathGeo;
            }

            for (int i = 0; i < Number; i++)
            {
                // Example: Number 3, Gap 2 and StrokeThickness 1 give a step of 3, totalGap 6 and
                // offsets -3, 0 and 3; Number 2 gives -1.5 and 1.5. StrokeThickness has no
                // callback here, so changing it alone does not regenerate the copies.
                double totalGap = (Number - 1) * (Gap + this.StrokeThickness);
                double offset = i * (Gap + this.StrokeThickness) - totalGap / 2;

                foreach (PathFigure figureSrc in pathSrc.Figures)
                {
                    pathHelper.DumpFigureToList(points, figureSrc);

                    PathFigure figure = pathHelper.GetPathFigure();
                    PolyLineSegment plsegment = pathHelper.GetPolyLineSegment();

                    // Each copy gets one new figure per source figure, with the same closed flag
                    // and a single polyline segment.
                    figure.IsClosed = figureSrc.IsClosed;

                    for (int j = 0; j < points.Count; j++)
                    {
                        Point point = GetParallelPoint(points, j, offset, figureSrc.IsClosed);

                        // The first shifted point starts the figure and the rest become the
                        // polyline's points.
                        if (j == 0)
                        {
                            figure.StartPoint = point;
                        }
                        else
                        {
                            plsegment.Points.Add(point);
                        }
                    }

                    figure.Segments.Add(plsegment);
                    pathGeo.Figures.Add(figure);
                }
            }

            return pathGeo;
        }

        /// <summary>
        /// Shifts point index by offset along edge normals. An open figure's first and last points
        /// use the normal of their one edge. Every other point, and every point of a closed figure,
        /// comes from Line2D's * operator on the two neighboring edges, each moved by offset along
        /// its normal. Closed figures wrap to the other end for their neighbors.
        /// </summary>
        private Point GetParallelPoint(List<Point> points, int index, double offset, bool isClosed)
        {
            // Open ends get (0,0) as the missing neighbor; the vector built from it is computed,
            // but its normal is not used for that point.
            Point prev = new Point();
            if (index != 0)
            {
                prev = points[index - 1];
            }
            else if (isClosed)
            {
                prev = points[points.Count - 1];
            }

            Point current = points[index];

            Point next = new Point();
            if (index < points.Count - 1)
            {
                next = points[index + 1];
            }
            else if (isClosed)
            {
                next = points[0];
            }

            Point result;
            Vector v = current - prev;
            // Two equal consecutive points give a zero vector, whose normalized form has NaN
            // components.
            v.Normalize();
            // Rotating by 90 degrees as (-y, x) for both edges makes a positive offset shift every
            // point to the same side of the path.
            Vector vn = new Vector(-v.Y, v.X);

            Vector u = next - current;
            u.Normalize();
            Vector un = new Vector(-u.Y, u.X);

            if (index == 0 && isClosed == false)
            {
                result = current + offset * un;
            }
            else if (index == points.Count - 1 && isClosed == false)
            {
                result = current + offset * vn;
            }
            else
            {
                Line2D lineV = new Line2D(current, prev);
                Line2D lineU = new Line2D(current, next);
                Line2D lineParallelV = lineV + offset * vn;
                Line2D lineParallelU = lineU + offset * un;

                result = lineParallelV * lineParallelU;
            }

            return result;
        }
    }
}
