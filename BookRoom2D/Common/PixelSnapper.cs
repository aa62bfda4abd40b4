using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BookRoom2D.Common
{
	/// <summary>
	/// Snaps the top left corner of its content to a device pixel boundary.
	/// </summary>
	public class PixelSnapper : UserControl
	{
        private static readonly Point _zero = new Point(0.0d, 0.0d);

		// Transform that nudges the content onto a pixel boundary
        private TranslateTransform _transform;

		public PixelSnapper()
		{
            // LayoutUpdated fires after every layout pass in the tree, so the offset is recomputed
            // whenever anything moves.
            this.LayoutUpdated +=
                new EventHandler(Snapper_LayoutUpdated);
            Snap = PixelSnapType.Closest;
        }

        /// <summary>
        /// Gets / sets whether to apply pixel snapping
        /// </summary>
        public PixelSnapType Snap { get; set; }

        private void Snapper_LayoutUpdated(object sender,
            EventArgs e)
        {
            if (this.Content == null)
                return;

            if (Snap == PixelSnapType.None)
            {
                ((FrameworkElement)this.Content).RenderTransform = null;
                return;
            }

            // Clear previously applied transform
            if (_transform != null)
            {
                // Resetting first lets the position below be measured without the old nudge.
                // Otherwise each new offset would build on the previous one.
                _transform.X = 0;
                _transform.Y = 0;
            }

            // Determine where the transform would place our content
            MatrixTransform transformToDevice = ((FrameworkElement)this.Content).
                TransformToVisual(Application.Current.MainWindow)
                as MatrixTransform;
            // This is the content's top-left corner in main window coordinates.
            Point deviceZero = transformToDevice.Matrix.Transform(_zero);

            // Nudge transform so that top left corner of content falls on pixel boundary
            var dx = Snap == PixelSnapType.Closest ? Math.Round(deviceZero.X) - deviceZero.X : (int)deviceZero.X - deviceZero.X;
            var dy = Snap == PixelSnapType.Closest ? Math.Round(deviceZero.Y) - deviceZero.Y : (int)deviceZero.Y - deviceZero.Y;
            if (dx != 0 || dy != 0)
            {
                // Apply transform
                if (_transform == null)
                {
                    // The transform is created only when an offset is first needed.
                    _transform = new TranslateTransform();
                    ((FrameworkElement)this.Content).RenderTransform =
                        _transform;
                }
                if (dx != 0)
                    _transform.X = dx;
                if (dy != 0)
                    _transform.Y = dy;
            }
        }
    }

}
