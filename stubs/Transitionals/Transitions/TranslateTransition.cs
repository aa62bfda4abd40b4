// Stand-in for the outside Transitionals assembly: a sliding transition. Only what the program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Transitionals.Transitions
{
    /// <summary>
    /// The new content slides in from StartPoint (in units of the element's size); with
    /// SlideMode the old content slides out ahead of it
    /// </summary>
    public class TranslateTransition : Transition
    {
        public Point StartPoint { get; set; } = new Point(-1, 0);

        public bool SlideMode { get; set; }

        protected internal override void BeginTransition(Size size, ContentPresenter oldContent, ContentPresenter newContent, Action done)
        {
            var start = new Vector(StartPoint.X * size.Width, StartPoint.Y * size.Height);
            Slide(newContent, start, new Vector(), done);
            if (SlideMode)
            {
                Slide(oldContent, new Vector(), -start, null);
            }
        }

        private void Slide(UIElement element, Vector from, Vector to, Action done)
        {
            var transform = new TranslateTransform(from.X, from.Y);
            element.RenderTransform = transform;
            var x = new DoubleAnimation(from.X, to.X, Duration);
            var y = new DoubleAnimation(from.Y, to.Y, Duration);
            if (done != null) y.Completed += (s, e) => done();
            transform.BeginAnimation(TranslateTransform.XProperty, x);
            transform.BeginAnimation(TranslateTransform.YProperty, y);
        }
    }
}
