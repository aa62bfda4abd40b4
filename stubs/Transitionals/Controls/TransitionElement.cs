// Stand-in for the outside Transitionals assembly: the element that plays a transition when
// its content changes. Only what the program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Transitionals.Controls
{
    /// <summary>
    /// Shows its content; when the content changes while transitions are enabled and a
    /// transition is set, the old content leaves and the new one arrives through it
    /// </summary>
    [ContentProperty("Content")]
    public class TransitionElement : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionElement),
                new FrameworkPropertyMetadata(null, (d, e) => ((TransitionElement)d).OnContentChanged(e.NewValue)));

        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionElement));

        public static readonly DependencyProperty TransitionsEnabledProperty =
            DependencyProperty.Register("TransitionsEnabled", typeof(bool), typeof(TransitionElement),
                new PropertyMetadata(true));

        private readonly Grid _host = new Grid { ClipToBounds = true };
        private ContentPresenter _current = new ContentPresenter();
        private ContentPresenter _previous;

        public TransitionElement()
        {
            _host.Children.Add(_current);
            AddVisualChild(_host);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public bool TransitionsEnabled
        {
            get { return (bool)GetValue(TransitionsEnabledProperty); }
            set { SetValue(TransitionsEnabledProperty, value); }
        }

        private void OnContentChanged(object newContent)
        {
            // A transition still running ends at once, so its old content is free to come back.
            EndTransition();
            var transition = Transition;
            if (!TransitionsEnabled || transition == null || _current.Content == null || !IsLoaded)
            {
                _current.Content = newContent;
                return;
            }

            _previous = _current;
            _current = new ContentPresenter { Content = newContent };
            _host.Children.Add(_current);
            var previous = _previous;
            transition.BeginTransition(RenderSize, previous, _current, () =>
            {
                if (_previous == previous) EndTransition();
            });
        }

        private void EndTransition()
        {
            if (_previous == null) return;
            _host.Children.Remove(_previous);
            _previous.Content = null;
            _previous = null;
            _current.RenderTransform = Transform.Identity;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _host;

        protected override Size MeasureOverride(Size availableSize)
        {
            _host.Measure(availableSize);
            return _host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _host.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
