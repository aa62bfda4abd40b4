/*
 * Lays out children for a book panel: measuring sizes the panel to its largest child along any
 * unbounded axis and to the full available size otherwise. Arranging first gives each child a
 * TranslateTransform for dragging, then walks the children in order, tracking a wrapping row
 * position and the tallest height in the current row.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace BookRoom2D.Controls
{
    public class BookPanel : Panel
    {
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            Size measureSize = new Size(0, 0);

            // measure all the children to fit the bill
            foreach (UIElement child in Children)
            {
                // Every child is measured against the whole available size, not the space left in
                // a row.
                child.Measure(availableSize);
                measureSize.Width = Math.Max(measureSize.Width, child.DesiredSize.Width);
                measureSize.Height = Math.Max(measureSize.Height, child.DesiredSize.Height);
            }

            // Example: with 400 by infinity available and children of 100×50 and 200×30, the
            // result is 400×50.
            measureSize.Width = double.IsPositiveInfinity(availableSize.Width) ? measureSize.Width : availableSize.Width;
            measureSize.Height = double.IsPositiveInfinity(availableSize.Height) ? measureSize.Height : availableSize.Height;
            return measureSize;
        }


        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {

            // make sure we have children
            if (Children == null || Children.Count == 0)
                return finalSize;

            //新加的拖动 2011-1-12
            //如果 Children 是可拖动的，为它们设置 RenderTransformOrigin 和 RenderTransform ，
            //用于拖动操作
            //这个观点假设： 所有的子都是可拖动的
            foreach (UIElement child in Children)
            {
                // 创建一个平移变换，用于保存拖动操作的结果
                if (child.RenderTransform != null)
                {
                    // A child that already has a TranslateTransform keeps it and its drag offset;
                    // any other non-null transform is replaced by a zero translation with origin
                    // (0,0).
                    TranslateTransform translateTransform = child.RenderTransform as TranslateTransform;
                    if (translateTransform == null)
                    {
                        child.RenderTransformOrigin = new Point(0, 0);
                        translateTransform = new TranslateTransform();
                        child.RenderTransform = translateTransform;
                    }
                }
            }

            //拖动end
            double x = 0;
            double y = 0;
            double lineHeight = 0;

            // arrange all the children to be flush against one another
            foreach (UIElement child in Children)
            {
                // move to next row
                if ((x + child.DesiredSize.Width) > finalSize.Width)
                {
                    // Example: with width 300 and children 120 wide, x runs 0, 120, 240; the third
                    // gives 360 > 300, so y advances by the row's tallest height and x resets.
                    y += lineHeight;
                    x = lineHeight = 0;
                }

                // Each child gets exactly its DesiredSize, so this relies on MeasureOverride
                // having run first.
                child.Arrange(new Rect(0, 0, child.DesiredSize.Width, child.DesiredSize.Height));
                x += child.DesiredSize.Width;
                lineHeight = (child.DesiredSize.Height) > lineHeight ? child.DesiredSize.Height : lineHeight;
            }

            // The full final size is reported whatever extent the children take.
            return finalSize;
        }


    }
}
