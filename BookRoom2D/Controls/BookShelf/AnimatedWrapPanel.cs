/*
 * Lays children out left to right and starts a new row when the next child would pass the
 * available width. MeasureOverride runs the wrapping rule only to report a size. ArrangeOverride
 * runs the same rule but puts every child at the origin, then animates a TranslateTransform on
 * each child to its slot over 300 ms, so children slide when the layout changes. The two passes
 * must keep the same rule, or the arranged rows will not match the measured height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace BookRoom2D.Controls.BookShelf
{
    public class AnimatedWrapPanel : Panel
    {
        TimeSpan _animationLength = TimeSpan.FromMilliseconds(300);

        protected override Size MeasureOverride(Size availableSize)
        {
            // Children are measured with no limit, so each reports its natural size and is never
            // shrunk to fit a row.
            Size infiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

            double currLineWidth = 0.0;
            double accumulatedHeight = 0.0;
            double currLineHeight = 0.0;

            foreach (UIElement element in Children)
            {
                // measure the child
                element.Measure(infiniteSize);

                // With width 250 and three children 100 wide, the third gives 200 + 100 > 250, so
                // it starts a second row at x = 0. A child wider than the panel on an empty row
                // closes a zero-height row and then sits alone.
                if (currLineWidth + element.DesiredSize.Width > availableSize.Width)
                {
                    accumulatedHeight += currLineHeight;
                    currLineWidth = 0.0;
                    currLineHeight = 0.0;
                }

                currLineWidth += element.DesiredSize.Width;

                if (element.DesiredSize.Height > currLineHeight)
                    currLineHeight = element.DesiredSize.Height;
            }

            // The last row is added after the loop because a row's height is only added when the
            // next child wraps.
            accumulatedHeight += currLineHeight;

            // With unbounded width nothing ever wraps, so the single row's width is the total
            // width; bounded sizes are returned unchanged.
            return new Size()
            {
                Width = double.IsPositiveInfinity(availableSize.Width) ? currLineWidth : availableSize.Width,
                Height = double.IsPositiveInfinity(availableSize.Height) ? accumulatedHeight : availableSize.Height
            };
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Children == null || Children.Count == 0)
                return finalSize;

            TranslateTransform trans = null;

            double currLineWidth = 0.0;
            double accumulatedHeight = 0.0;
            double currLineHeight = 0.0;

            foreach (UIElement element in Children)
            {
                // An existing TranslateTransform is reused so the next animation starts from its
                // current offset; any other kind of RenderTransform is replaced.
                trans = element.RenderTransform as TranslateTransform;

                if (trans == null)
                {
                    element.RenderTransformOrigin = new Point(0, 0);
                    trans = new TranslateTransform();
                    element.RenderTransform = trans;
                }

                if (currLineWidth + element.DesiredSize.Width > finalSize.Width)
                {
                    accumulatedHeight += currLineHeight;
                    currLineWidth = 0.0;
                    currLineHeight = 0.0;
                }

                // Arrange the element
                element.Arrange(new Rect(0, 0, element.DesiredSize.Width, element.DesiredSize.Height));

                // Compose handoff starts the new animation from the value currently shown, so an
                // arrange pass during a slide blends in rather than jumping.
                trans.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(currLineWidth, _animationLength), HandoffBehavior.Compose);
                trans.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(accumulatedHeight, _animationLength), HandoffBehavior.Compose);

                currLineWidth += element.DesiredSize.Width;

                if (element.DesiredSize.Height > currLineHeight)
                    currLineHeight = element.DesiredSize.Height;
            }

            return finalSize;
        }

        DoubleAnimation MakeAnimation(double to, double duration)
        {
            return MakeAnimation(to, duration, null);
        }

        /// <summary>
        /// Duration is in milliseconds; the motion speeds up over the first 20% and slows over the
        /// last 70%.
        /// </summary>
        DoubleAnimation MakeAnimation(double to, double duration, EventHandler endEvent)
        {
            DoubleAnimation animation = new DoubleAnimation(to, TimeSpan.FromMilliseconds(duration));
            animation.AccelerationRatio = 0.2;
            animation.DecelerationRatio = 0.7;
            if (endEvent != null)
                animation.Completed += endEvent;
            return animation;
        }
    }
}
