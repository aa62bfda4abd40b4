/*
 * Turns a press and a drag-distance move on one element into a WPF drag whose data object carries
 * a DragDataWrapper. The press handler records the start point and arms the drag, and the move
 * handler checks the distance, asks the provider for data, extra formats and a visual, then blocks
 * in DoDragDrop. While that call runs, GiveFeedback moves the adorner to the cursor, and the
 * finally block removes it afterwards, so _adorner is set only during a drag.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BookRoom2D.Common.DragDrop
{
    /// <summary>
    /// Starts a drag from an element (a list) with the data its <see cref="IDataDropObjectProvider"/>
    /// gives, wrapped in a <see cref="DragDataWrapper"/> for a <see cref="DropHelper"/>.
    /// </summary>
    public class DragHelper
    {
        private readonly UIElement _dragSource;
        private readonly IDataDropObjectProvider _provider;
        /// <summary>
        /// In the drag source's coordinates.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Cleared on release and when a drag starts, so one press starts at most one drag.
        /// </summary>
        private bool _isMouseDown;
        private DragAdorner _adorner;

        public DragHelper(UIElement dragSource, IDataDropObjectProvider provider)
        {
            _dragSource = dragSource;
            _provider = provider;
            // Preview events tunnel, so the helper sees the press and moves before child elements
            // handle the bubbling ones.
            _dragSource.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _dragSource.PreviewMouseLeftButtonUp += (s, e) => _isMouseDown = false;
            _dragSource.PreviewMouseMove += OnPreviewMouseMove;
            _dragSource.GiveFeedback += OnGiveFeedback;
        }

        /// <summary>
        /// True only when every bit of action is set; for BookDragDataProvider, whose
        /// SupportedActions is Data (1), Visual (2) gives 1 &amp; 2 = 0, so GetVisual is never
        /// called.
        /// </summary>
        private bool Supports(DragDropProviderActions action)
        {
            return (_provider.SupportedActions & action) == action;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(_dragSource);
            _isMouseDown = true;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isMouseDown || e.LeftButton != MouseButtonState.Pressed) return;

            Vector moved = e.GetPosition(_dragSource) - _startPoint;
            // The drag starts once the move passes the system threshold on either axis.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            // Cleared before asking for data, so a press over nothing draggable is used up and
            // needs a new press.
            _isMouseDown = false;
            object data = _provider.GetData(e);
            if (data == null) return;

            var wrapper = new DragDataWrapper
                          {
                              Source = _dragSource,
                              Data = data,
                              Shim = _provider,
                              AllowChildrenRemove = Supports(DragDropProviderActions.Unparent)
                          };
            // DropHelper checks for this type, so only drags made here are accepted there.
            IDataObject dataObject = new DataObject(typeof(DragDataWrapper), wrapper);
            if (Supports(DragDropProviderActions.MultiFormatData))
            {
                // The data object is passed by ref, so the provider may replace it.
                _provider.AppendData(ref dataObject, e);
            }

            if (Supports(DragDropProviderActions.Visual))
            {
                UIElement visual = _provider.GetVisual(e);
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_dragSource);
                // Without a visual or an adorner layer, the drag runs with no picture.
                if (visual != null && layer != null)
                {
                    // The grip is the cursor's offset inside the visual, so the picture keeps that
                    // offset as it follows the cursor.
                    _adorner = new DragAdorner(_dragSource, visual, e.GetPosition(visual));
                    layer.Add(_adorner);
                }
            }

            try
            {
                // DoDragDrop blocks until a drop or cancel, and only Copy is offered, the effect
                // DropHelper reports.
                System.Windows.DragDrop.DoDragDrop(_dragSource, dataObject, DragDropEffects.Copy);
            }
            finally
            {
                // Runs even if the drag throws, so the picture never stays on screen.
                if (_adorner != null)
                {
                    AdornerLayer.GetAdornerLayer(_dragSource)?.Remove(_adorner);
                    _adorner = null;
                }
            }
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (_adorner != null)
            {
                // GiveFeedback is raised repeatedly on the source while the drag runs.
                _adorner.UpdatePosition();
            }
        }

        /// <summary>
        /// A faded picture of the dragged element that follows the cursor over the drag source's window.
        /// </summary>
        private class DragAdorner : Adorner
        {
            /// <summary>
            /// Sequential layout matches the Win32 POINT that GetCursorPos fills.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct POINT
            {
                public int X;
                public int Y;
            }

            [DllImport("user32.dll")]
            private static extern bool GetCursorPos(out POINT pt);

            /// <summary>
            /// A VisualBrush paints the visual's current rendering, so the picture shows it as it
            /// is during the drag.
            /// </summary>
            private readonly Rectangle _picture;
            private readonly Point _grip;
            private Point _position;

            public DragAdorner(UIElement adornedElement, UIElement visual, Point grip)
                : base(adornedElement)
            {
                _grip = grip;
                _picture = new Rectangle
                           {
                               Width = visual.RenderSize.Width,
                               Height = visual.RenderSize.Height,
                               Fill = new VisualBrush(visual),
                               Opacity = 0.7
                           };
                // Not hit-testable, so the element under the cursor, not the picture, gets the
                // drag events.
                IsHitTestVisible = false;
                // Registers the rectangle as this adorner's only visual child, the one
                // VisualChildrenCount and GetVisualChild report.
                AddVisualChild(_picture);
                UpdatePosition();
            }

            /// <summary>
            /// The mouse device is not updated during DoDragDrop, so the cursor is read from the system.
            /// </summary>
            public void UpdatePosition()
            {
                POINT pt;
                // PointFromScreen needs a PresentationSource, so nothing moves once the element
                // has left its window.
                if (!GetCursorPos(out pt) || PresentationSource.FromVisual(AdornedElement) == null) return;
                // Screen pixels are turned into element coordinates and the grip is taken off; a
                // cursor at (120, 80) with a grip of (20, 10) puts the picture's corner at (100,
                // 70).
                _position = AdornedElement.PointFromScreen(new Point(pt.X, pt.Y)) - (Vector)_grip;
                // Arranging again places the picture at the new position.
                InvalidateArrange();
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return _picture;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _picture.Measure(constraint);
                return _picture.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The picture keeps its measured size and only moves.
                _picture.Arrange(new Rect(_position, _picture.DesiredSize));
                return finalSize;
            }
        }
    }
}
