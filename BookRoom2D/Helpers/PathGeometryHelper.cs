using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace BookRoom.Helpers
{
    /// <summary>
    /// Hands out PathGeometry, PathFigure and PolyLineSegment objects and takes them back for
    /// reuse, and flattens geometries into polylines.
    /// </summary>
    public class PathGeometryHelper
    {
        private readonly Stack<PathGeometry> _geometries = new Stack<PathGeometry>();
        private readonly Stack<PathFigure> _figures = new Stack<PathFigure>();
        private readonly Stack<PolyLineSegment> _segments = new Stack<PolyLineSegment>();

        /// <summary>
        /// Takes back the geometry with its figures and polyline segments, emptied. Null and frozen
        /// geometries are ignored.
        /// </summary>
        public void CacheAll(PathGeometry geometry)
        {
            if (geometry == null || geometry.IsFrozen) return;

            foreach (PathFigure figure in geometry.Figures)
            {
                if (figure.IsFrozen) continue;
                foreach (PathSegment segment in figure.Segments)
                {
                    PolyLineSegment polyLine = segment as PolyLineSegment;
                    if (polyLine != null && !polyLine.IsFrozen)
                    {
                        polyLine.Points.Clear();
                        _segments.Push(polyLine);
                    }
                }
                figure.Segments.Clear();
                _figures.Push(figure);
            }
            geometry.Figures.Clear();
            _geometries.Push(geometry);
        }

        /// <summary>
        /// The geometry as lines only, within tolerance; null for a null geometry.
        /// </summary>
        public PathGeometry FlattenGeometry(Geometry geometry, double tolerance)
        {
            if (geometry == null) return null;
            return geometry.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
        }

        public PathGeometry GetPathGeometry()
        {
            return _geometries.Count > 0 ? _geometries.Pop() : new PathGeometry();
        }

        public PathFigure GetPathFigure()
        {
            if (_figures.Count == 0) return new PathFigure();
            PathFigure figure = _figures.Pop();
            figure.IsClosed = false;
            figure.IsFilled = true;
            return figure;
        }

        public PolyLineSegment GetPolyLineSegment()
        {
            return _segments.Count > 0 ? _segments.Pop() : new PolyLineSegment();
        }

        /// <summary>
        /// Fills points with the figure's start point and the end points of its line segments
        /// (a flattened figure holds nothing else).
        /// </summary>
        public void DumpFigureToList(List<Point> points, PathFigure figure)
        {
            points.Clear();
            points.Add(figure.StartPoint);
            foreach (PathSegment segment in figure.Segments)
            {
                if (segment is LineSegment)
                {
                    points.Add(((LineSegment)segment).Point);
                }
                else if (segment is PolyLineSegment)
                {
                    points.AddRange(((PolyLineSegment)segment).Points);
                }
            }
        }
    }
}
