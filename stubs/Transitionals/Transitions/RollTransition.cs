// Stand-in for the outside Transitionals assembly: a rolling transition. Only what the program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Transitionals.Transitions
{
    /// <summary>
    /// The old content rolls out about its top left corner while the new one rolls in about the same corner
    /// </summary>
    public class RollTransition : Transition
    {
        protected internal override void BeginTransition(Size size, ContentPresenter oldContent, ContentPresenter newContent, Action done)
        {
            Roll(oldContent, 0, 90, null);
            Roll(newContent, -90, 0, done);
        }

        private void Roll(UIElement element, double from, double to, Action done)
        {
            var rotate = new RotateTransform(from);
            element.RenderTransformOrigin = new Point(0, 0);
            element.RenderTransform = rotate;
            var roll = new DoubleAnimation(from, to, Duration);
            if (done != null) roll.Completed += (s, e) => done();
            rotate.BeginAnimation(RotateTransform.AngleProperty, roll);
        }
    }
}
