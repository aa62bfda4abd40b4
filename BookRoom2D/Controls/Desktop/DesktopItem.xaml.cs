using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BookRoom2D.Controls.Desktop
{
    /// <summary>
    /// An item on the desk. While it is selected (Selector.IsSelected, set by "Customize Desktop")
    /// it shows handles that move and resize it on its DesktopCanvas.
    /// </summary>
    public partial class DesktopItem : ContentControl
    {
        private const double MinSize = 20;

        public DesktopItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A selected item takes the focus, so Delete (DesktopCanvas) acts on it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (Selector.GetIsSelected(this))
            {
                Focus();
            }
        }

        /// <summary>
        /// Delete on a selected item runs ApplicationCommands.Delete from the item itself, so
        /// DesktopCanvas finds the item from the command's source.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Delete && Selector.GetIsSelected(this))
            {
                ApplicationCommands.Delete.Execute(null, this);
                e.Handled = true;
            }
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Canvas.SetLeft(this, Canvas.GetLeft(this) + e.HorizontalChange);
            Canvas.SetTop(this, Canvas.GetTop(this) + e.VerticalChange);
        }

        /// <summary>
        /// The thumb's alignment says which edges it drags. Dragging the left or top edge moves the
        /// item too, so the opposite edge stays in place.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb)sender;
            double width = ActualWidth;
            double height = ActualHeight;

            switch (thumb.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    double dx = Math.Min(e.HorizontalChange, width - MinSize);
                    Canvas.SetLeft(this, Canvas.GetLeft(this) + dx);
                    Width = width - dx;
                    break;
                case HorizontalAlignment.Right:
                    Width = Math.Max(MinSize, width + e.HorizontalChange);
                    break;
            }

            switch (thumb.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    double dy = Math.Min(e.VerticalChange, height - MinSize);
                    Canvas.SetTop(this, Canvas.GetTop(this) + dy);
                    Height = height - dy;
                    break;
                case VerticalAlignment.Bottom:
                    Height = Math.Max(MinSize, height + e.VerticalChange);
                    break;
            }
        }
    }
}
