using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// One sheet of the open book. page0 is the face of the leaf that turns, page1 its back and
    /// page2 the page beneath it. The leaf turns with a horizontal scale about the edge it is
    /// bound at: page0 shows until the leaf stands on edge, page1 after that.
    /// A sheet at rest lies under the live pages of its viewer (the template gives them a higher
    /// Panel.ZIndex), so it shows only where the viewer hides a page. While a leaf turns, the
    /// sheets beside each other are lifted above the pages.
    /// </summary>
    public partial class BookPage : UserControl
    {
        /// <summary>
        /// Time in ms for the leaf to go all the way over, or back, once a drag is let go.
        /// </summary>
        private const int DropDuration = 400;

        /// <summary>
        /// Size of the square at a corner that starts a drag.
        /// </summary>
        private const double CornerSize = 48;

        /// <summary>
        /// Added to the sheets' Panel.ZIndex while a leaf turns; the viewer sets 0 and 1.
        /// </summary>
        private const int RaisedZIndex = 10;

        #region Routed events

        public static readonly RoutedEvent PageTurnedEvent =
            EventManager.RegisterRoutedEvent("PageTurned", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookPage));

        public static readonly RoutedEvent PageTurnCancelEvent =
            EventManager.RegisterRoutedEvent("PageTurnCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookPage));

        /// <summary>
        /// Raised when the leaf has gone over. The leaf is back in place again.
        /// </summary>
        public event RoutedEventHandler PageTurned
        {
            add { AddHandler(PageTurnedEvent, value); }
            remove { RemoveHandler(PageTurnedEvent, value); }
        }

        /// <summary>
        /// Raised when a dragged leaf was let go before the middle and has fallen back.
        /// </summary>
        public event RoutedEventHandler PageTurnCancel
        {
            add { AddHandler(PageTurnCancelEvent, value); }
            remove { RemoveHandler(PageTurnCancelEvent, value); }
        }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty IsTopRightCornerEnabledProperty =
            DependencyProperty.Register("IsTopRightCornerEnabled", typeof(bool), typeof(BookPage), new PropertyMetadata(false));

        public static readonly DependencyProperty IsBottomRightCornerEnabledProperty =
            DependencyProperty.Register("IsBottomRightCornerEnabled", typeof(bool), typeof(BookPage), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTopLeftCornerEnabledProperty =
            DependencyProperty.Register("IsTopLeftCornerEnabled", typeof(bool), typeof(BookPage), new PropertyMetadata(false));

        public static readonly DependencyProperty IsBottomLeftCornerEnabledProperty =
            DependencyProperty.Register("IsBottomLeftCornerEnabled", typeof(bool), typeof(BookPage), new PropertyMetadata(false));

        /// <summary>
        /// 0 while the leaf lies flat, 1 once it lies over on the other side.
        /// </summary>
        private static readonly DependencyProperty TurnProgressProperty =
            DependencyProperty.Register("TurnProgress", typeof(double), typeof(BookPage), new PropertyMetadata(0.0, OnTurnProgressChanged));

        /// <summary>
        /// The leaf can be dragged over by its top right corner.
        /// </summary>
        public bool IsTopRightCornerEnabled
        {
            get { return (bool)GetValue(IsTopRightCornerEnabledProperty); }
            set { SetValue(IsTopRightCornerEnabledProperty, value); }
        }

        /// <summary>
        /// The leaf can be dragged over by its bottom right corner.
        /// </summary>
        public bool IsBottomRightCornerEnabled
        {
            get { return (bool)GetValue(IsBottomRightCornerEnabledProperty); }
            set { SetValue(IsBottomRightCornerEnabledProperty, value); }
        }

        /// <summary>
        /// The leaf can be dragged back over to the right by its top left corner.
        /// </summary>
        public bool IsTopLeftCornerEnabled
        {
            get { return (bool)GetValue(IsTopLeftCornerEnabledProperty); }
            set { SetValue(IsTopLeftCornerEnabledProperty, value); }
        }

        /// <summary>
        /// The leaf can be dragged back over to the right by its bottom left corner.
        /// </summary>
        public bool IsBottomLeftCornerEnabled
        {
            get { return (bool)GetValue(IsBottomLeftCornerEnabledProperty); }
            set { SetValue(IsBottomLeftCornerEnabledProperty, value); }
        }

        private double TurnProgress
        {
            get { return (double)GetValue(TurnProgressProperty); }
            set { SetValue(TurnProgressProperty, value); }
        }

        #endregion

        #region Fields

        private bool _boundLeft = true;
        private bool _fromTop;
        private bool _dragging;
        private bool _autoTurned;
        private AnimationTimeline _animation;
        private UIElement _viewer;

        #endregion

        public BookPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Turns the leaf over from the given corner in duration ms. A leaf already part way over,
        /// as one let go after a drag, goes on from where it is in the rest of that time.
        /// </summary>
        public void AutoTurnPage(CornerOrigin corner, int duration)
        {
            _autoTurned = true;
            if (TurnProgress == 0)
            {
                _boundLeft = corner == CornerOrigin.TopRight || corner == CornerOrigin.BottomRight ||
                             corner == CornerOrigin.fromLeftTop || corner == CornerOrigin.fromLeftBottom;
                _fromTop = corner == CornerOrigin.TopLeft || corner == CornerOrigin.TopRight ||
                           corner == CornerOrigin.fromLeftTop || corner == CornerOrigin.fromRightTop;
            }
            TurnTo(1, duration * (1 - TurnProgress));
        }

        #region Turning

        /// <summary>
        /// Lifts the sheets lying beside this one, this one included, above the live pages, or
        /// lays them back under them.
        /// </summary>
        private void Raise(bool raise)
        {
            Panel panel = VisualTreeHelper.GetParent(this) as Panel;
            foreach (BookPage sheet in panel != null ? panel.Children.OfType<BookPage>() : new[] { this })
            {
                int zIndex = Panel.GetZIndex(sheet) % RaisedZIndex;
                Panel.SetZIndex(sheet, raise ? zIndex + RaisedZIndex : zIndex);
            }
        }

        private void TurnTo(double target, double milliseconds)
        {
            var animation = new DoubleAnimation(target, new Duration(TimeSpan.FromMilliseconds(Math.Max(1, milliseconds))));
            animation.Completed += delegate
            {
                if (_animation == animation)
                {
                    EndTurn(target == 1);
                }
            };
            _animation = animation;
            Raise(true);
            // The mouse stays with the sheet while the leaf moves, so no hover refills the sheets
            // half way through the turn.
            CaptureMouse();
            BeginAnimation(TurnProgressProperty, animation);
        }

        private void EndTurn(bool turned)
        {
            _animation = null;
            BeginAnimation(TurnProgressProperty, null);
            TurnProgress = 0;
            Raise(false);
            RaiseEvent(new RoutedEventArgs(turned ? PageTurnedEvent : PageTurnCancelEvent, this));
            ReleaseMouseCapture();
        }

        private static void OnTurnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BookPage)d).ShowProgress((double)e.NewValue);
        }

        private void ShowProgress(double progress)
        {
            Leaf.RenderTransformOrigin = new Point(_boundLeft ? 0 : 1, 0.5);
            LeafScale.ScaleX = 1 - 2 * progress;
            // The free edge leans up for a top corner and down for a bottom one.
            LeafSkew.AngleY = (_fromTop == _boundLeft ? -6 : 6) * Math.Sin(progress * Math.PI);
            Face.Visibility = progress < 0.5 ? Visibility.Visible : Visibility.Hidden;
            Back.Visibility = progress < 0.5 ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion

        #region Corner drag

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A sheet at rest lies under the pages, so a press on its corners reaches the viewer
            // first.
            if (_viewer == null)
            {
                _viewer = TemplatedParent as UIElement;
                if (_viewer != null)
                {
                    _viewer.PreviewMouseLeftButtonDown += OnViewerMouseDown;
                }
            }
        }

        private void OnViewerMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_animation != null || !IsVisible)
                return;

            Point point = e.GetPosition(this);
            bool right = point.X >= ActualWidth - CornerSize && point.X <= ActualWidth;
            bool left = point.X >= 0 && point.X <= CornerSize;
            bool top = (IsTopRightCornerEnabled && right || IsTopLeftCornerEnabled && left) && point.Y >= 0 && point.Y <= CornerSize;
            bool bottom = (IsBottomRightCornerEnabled && right || IsBottomLeftCornerEnabled && left) && point.Y >= ActualHeight - CornerSize && point.Y <= ActualHeight;
            if (top || bottom)
            {
                _dragging = true;
                // A right corner turns the leaf over to the left (forward), a left one over to the
                // right (back).
                _boundLeft = right;
                _fromTop = top;
                Raise(true);
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging && ActualWidth > 0)
            {
                // The free edge follows the mouse: at the free edge nothing is turned, at the far
                // edge of the facing page the leaf is all the way over.
                double x = e.GetPosition(this).X;
                TurnProgress = Math.Max(0, Math.Min(1, (_boundLeft ? ActualWidth - x : x) / (2 * ActualWidth)));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragging)
            {
                e.Handled = true;
                LetGo();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (_dragging)
            {
                LetGo();
            }
        }

        /// <summary>
        /// Past the middle the leaf goes over and the viewer moves to the next pages (the previous
        /// ones for a leaf bound at its right edge); before it the leaf falls back.
        /// </summary>
        private void LetGo()
        {
            _dragging = false;
            if (TurnProgress > 0.5)
            {
                // The viewer normally carries the turn on through AutoTurnPage; without its page
                // animation it only moves, and the leaf finishes here.
                _autoTurned = false;
                (_boundLeft ? NavigationCommands.NextPage : NavigationCommands.PreviousPage).Execute(null, this);
                if (!_autoTurned)
                {
                    TurnTo(1, DropDuration * (1 - TurnProgress));
                }
            }
            else
            {
                TurnTo(0, DropDuration * TurnProgress);
            }
        }

        #endregion
    }
}
