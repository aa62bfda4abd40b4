// Stand-in for the outside Transitionals assembly: a rolling transition. Only what the program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Transitionals.Transitions
{
    /// <summary>
    /// The new content rolls in about its top left corner, over the old one
    /// </summary>
    public class RollTransition : Transition
    {
        protected internal override void BeginTransition(Size size, ContentPresenter oldContent, ContentPresenter newContent, Action done)
        {
            var rotate = new RotateTransform(-90);
            newContent.RenderTransformOrigin = new Point(0, 0);
            newContent.RenderTransform = rotate;
            var roll = new DoubleAnimation(-90, 0, Duration);
            roll.Completed += (s, e) => done();
            rotate.BeginAnimation(RotateTransform.AngleProperty, roll);
        }
    }
}
