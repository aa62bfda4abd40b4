using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BookRoom2D.Common
{
    /// <summary>
    /// Shows its child (the desk) through a scale and a translation: the zoom mode fits the desk to
    /// the panel, the mouse wheel zooms around the pointer and a drag pans the desk.
    /// </summary>
    public class ZoomBoxPanel : Panel
    {
        public enum eZoomMode
        {
            CustomSize,
            ActualSize,
            FitWidth,
            FitHeight,
            FitPage,
            FitVisible
        }

        private const double ZoomStep = 1.2;
        private const double MinZoom = 0.1;
        private const double MaxZoom = 10.0;

        private readonly TransformGroup _transformGroup = new TransformGroup();
        private readonly ScaleTransform _scale = new ScaleTransform();
        private readonly TranslateTransform _translate = new TranslateTransform();
        private eZoomMode _zoomMode = eZoomMode.CustomSize;
        private Point _panStart;
        private Vector _panStartOffset;
        private bool _isPanning;

        public ZoomBoxPanel()
        {
            _transformGroup.Children.Add(_scale);
            _transformGroup.Children.Add(_translate);
            ClipToBounds = true;
        }

        #region Properties...
        public eZoomMode ZoomMode
        {
            get { return _zoomMode; }
            set
            {
                _zoomMode = value;
                InvalidateArrange();
            }
        }

        public bool IsZoomMode_CustomSize { get { return _zoomMode == eZoomMode.CustomSize; } }
        public bool IsZoomMode_ActualSize { get { return _zoomMode == eZoomMode.ActualSize; } }
        public bool IsZoomMode_FitWidth { get { return _zoomMode == eZoomMode.FitWidth; } }
        public bool IsZoomMode_FitHeight { get { return _zoomMode == eZoomMode.FitHeight; } }
        public bool IsZoomMode_FitPage { get { return _zoomMode == eZoomMode.FitPage; } }
        public bool IsZoomMode_FitVisible { get { return _zoomMode == eZoomMode.FitVisible; } }

        /// <summary>
        /// The scale, then the translation, applied to the child. Setting it takes over the values
        /// of the given group's ScaleTransform and TranslateTransform and switches to CustomSize.
        /// </summary>
        public TransformGroup TransformGroup
        {
            get { return _transformGroup; }
            set
            {
                var scale = value.Children.OfType<ScaleTransform>().FirstOrDefault();
                var translate = value.Children.OfType<TranslateTransform>().FirstOrDefault();
                SetTransform(scale != null ? scale.ScaleX : Zoom,
                             translate != null ? new Vector(translate.X, translate.Y) : new Vector(_translate.X, _translate.Y));
                ZoomMode = eZoomMode.CustomSize;
            }
        }

        public double Zoom
        {
            get { return _scale.ScaleX; }
        }
        #endregion

        #region Zoom...
        public void IncreaseZoom()
        {
            ZoomAt(new Point(ActualWidth / 2, ActualHeight / 2), ZoomStep);
        }

        public void DecreaseZoom()
        {
            ZoomAt(new Point(ActualWidth / 2, ActualHeight / 2), 1 / ZoomStep);
        }

        public void ResetZoom()
        {
            SetTransform(1, new Vector());
            ZoomMode = eZoomMode.CustomSize;
        }

        /// <summary>
        /// Scales by factor while the point (in panel coordinates) stays where it is.
        /// </summary>
        private void ZoomAt(Point point, double factor)
        {
            double zoom = Math.Max(MinZoom, Math.Min(MaxZoom, Zoom * factor));
            factor = zoom / Zoom;
            Vector offset = new Vector(_translate.X, _translate.Y);
            SetTransform(zoom, (Vector)point - ((Vector)point - offset) * factor);
            ZoomMode = eZoomMode.CustomSize;
        }

        private void SetTransform(double zoom, Vector offset)
        {
            _scale.ScaleX = zoom;
            _scale.ScaleY = zoom;
            _translate.X = offset.X;
            _translate.Y = offset.Y;
        }

        /// <summary>
        /// The bounds, in the child's coordinates, of the items of the first panel inside the child
        /// (the desk items), or Rect.Empty.
        /// </summary>
        private static Rect GetItemsBounds(UIElement child)
        {
            UIElement element = child;
            while (element is Decorator)
            {
                element = ((Decorator)element).Child;
            }
            Rect bounds = Rect.Empty;
            Panel panel = element as Panel;
            if (panel == null) return bounds;
            foreach (UIElement item in panel.Children)
            {
                if (item.Visibility != Visibility.Visible) continue;
                bounds.Union(item.TransformToAncestor(child).TransformBounds(new Rect(item.RenderSize)));
            }
            return bounds;
        }

        /// <summary>
        /// Sets the transform for a fit mode: the page (the desk and its items, or the items alone
        /// for FitVisible) is scaled to the panel and centred.
        /// </summary>
        private void ApplyZoomMode(UIElement child, Size size)
        {
            if (_zoomMode == eZoomMode.ActualSize)
            {
                SetTransform(1, new Vector());
                return;
            }
            Rect items = GetItemsBounds(child);
            Rect page = new Rect(child.RenderSize);
            if (_zoomMode == eZoomMode.FitVisible && !items.IsEmpty)
            {
                page = items;
            }
            else if (!items.IsEmpty)
            {
                page.Union(items);
            }
            if (page.Width <= 0 || page.Height <= 0) return;

            double zoom = 1;
            switch (_zoomMode)
            {
                case eZoomMode.FitWidth:
                    zoom = size.Width / page.Width;
                    break;
                case eZoomMode.FitHeight:
                    zoom = size.Height / page.Height;
                    break;
                case eZoomMode.FitPage:
                case eZoomMode.FitVisible:
                    zoom = Math.Min(size.Width / page.Width, size.Height / page.Height);
                    break;
            }
            SetTransform(zoom, new Vector((size.Width - page.Width * zoom) / 2 - page.X * zoom,
                                          (size.Height - page.Height * zoom) / 2 - page.Y * zoom));
        }
        #endregion

        #region Layout...
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desired = new Size();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                desired.Width = Math.Max(desired.Width, Math.Min(availableSize.Width, child.DesiredSize.Width));
                desired.Height = Math.Max(desired.Height, Math.Min(availableSize.Height, child.DesiredSize.Height));
            }
            return desired;
        }

        /// <summary>
        /// The child gets at least the panel's size, so an empty desk fills the panel.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.RenderTransform = _transformGroup;
                child.Arrange(new Rect(new Size(Math.Max(finalSize.Width, child.DesiredSize.Width),
                                                Math.Max(finalSize.Height, child.DesiredSize.Height))));
                if (_zoomMode != eZoomMode.CustomSize)
                {
                    ApplyZoomMode(child, finalSize);
                }
            }
            return finalSize;
        }
        #endregion

        #region Mouse...
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled) return;
            ZoomAt(e.GetPosition(this), Math.Pow(ZoomStep, (double)e.Delta / Mouse.MouseWheelDeltaForOneLine));
            e.Handled = true;
        }

        /// <summary>
        /// A press that no desk item handled starts panning (with Ctrl held the items are not hit
        /// tested, so every press reaches the panel).
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled) return;
            _panStart = e.GetPosition(this);
            _panStartOffset = new Vector(_translate.X, _translate.Y);
            _isPanning = false;
            e.Handled = CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured) return;
            Vector moved = e.GetPosition(this) - _panStart;
            // A press without a real move (a click) keeps the zoom mode.
            if (!_isPanning && moved.Length < SystemParameters.MinimumHorizontalDragDistance) return;
            _isPanning = true;
            SetTransform(Zoom, _panStartOffset + moved);
            ZoomMode = eZoomMode.CustomSize;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured) ReleaseMouseCapture();
        }
        #endregion
    }
}
