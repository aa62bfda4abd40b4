using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;

namespace BookRoom2D.Controls.BookViewer
{
	/// <summary>
	/// PageVisualHost represents the displayed copy of a page.
	/// It is a FrameworkElement hosting a rendered copy of the 
	/// actual visual 
	/// </summary>
	public class PageVisualHost : FrameworkElement
	{
		/// <summary>
		/// The snapshots live in this VisualCollection. The VisualChildrenCount and GetVisualChild
		/// overrides expose them so WPF renders and hit-tests them.
		/// </summary>
		private readonly VisualCollection _children;

		/// <summary>
		/// This creates an empty host with no visual children.
		/// </summary>
		public PageVisualHost()
		{
			_children = new VisualCollection(this);
			SnapsToDevicePixels = true;
		}

		public PageVisualHost(DocumentPage page)
		{
			_children = new VisualCollection(this);
			_children.Add(DuplicatePageVisual(page));
			SnapsToDevicePixels = true;
		}

		public PageVisualHost(DocumentPage page, Size size)
		{
			_children = new VisualCollection(this);
			_children.Add(DuplicatePageVisual(page, size));
			SnapsToDevicePixels = true;
		}

		public PageVisualHost(UIElement ui)
		{
			_children = new VisualCollection(this);
			_children.Add(DuplicateUIVisual(ui));
			SnapsToDevicePixels = true;
		}


		#region Private Methods

		/// <summary>
		/// Create a copy (ie. Duplicate) the original visual
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		private static DrawingVisual DuplicatePageVisual(DocumentPage page)
		{
			// A null page gives a null result. A page of 1 unit or less in either dimension gives
			// an empty DrawingVisual.
			DrawingVisual result = null;
			if (page != null && page.Size.Width >= 0 && page.Size.Height >= 0)
			{
				var rect = new Rect(new Size(page.Size.Width, page.Size.Height));

				result = new DrawingVisual();
				try
				{
					if (rect.Width > 1 && rect.Height > 1)
					{
						// The page is rasterised at 96 DPI, so one bitmap pixel maps to one
						// device-independent unit. Sizes are truncated, e.g. a page 600.7 wide
						// gives a 600-pixel bitmap stretched over the 600.7-wide rectangle.
						var bitmap = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Pbgra32);
						bitmap.Render(page.Visual);

						// The result is a fixed bitmap, so later changes to the page visual do not
						// show in it.
						var bitmapBrush = new ImageBrush(bitmap);

						result.Opacity = 1;
						using (var drawingContext = result.RenderOpen())
						{
							drawingContext.DrawRectangle(bitmapBrush, null, rect);
						}
					}
				}
				catch (OverflowException)
				{
					// This is an empty catch block, usually not good practice.

					// Even though DrawingVisual should never exceed about 4000,
					// rendering at 768 DPI generates an exception at about 6894.
					// Fortunately, this occurs in a forgivable place, and so
					// no crash or MessageWindow need be generated.  If there
					// was going to be some problem rendering or creating any
					// visual, it would have been generated and caught before
					// even this method was called.  This catch represents the
					// one problem that was NOT predicted.  Because it happens
					// in the background, semi-outside of the visualization,
					// no message is needed.  No crash should occur either.
				}
			}
			// An OverflowException leaves the visual empty instead of propagating.
			return result;
		}

		private static DrawingVisual DuplicatePageVisual(DocumentPage page, Size size)
		{
			DrawingVisual result = null;
			if (page != null)
			{
				// The bitmap takes the given size, not the page's size. Page content beyond it is
				// cut off, and any unfilled area stays transparent.
				var rect = new Rect(size);

				result = new DrawingVisual();
				try
				{
					if (rect.Width > 1 && rect.Height > 1)
					{
						var bitmap = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Pbgra32);
						bitmap.Render(page.Visual);

						var bitmapBrush = new ImageBrush(bitmap);

						result.Opacity = 1;
						using (var drawingContext = result.RenderOpen())
						{
							drawingContext.DrawRectangle(bitmapBrush, null, rect);
						}
					}
				}
				catch (OverflowException)
				{
					// This is an empty catch block, usually not good practice.

					// Even though DrawingVisual should never exceed about 4000,
					// rendering at 768 DPI generates an exception at about 6894.
					// Fortunately, this occurs in a forgivable place, and so
					// no crash or MessageWindow need be generated.  If there
					// was going to be some problem rendering or creating any
					// visual, it would have been generated and caught before
					// even this method was called.  This catch represents the
					// one problem that was NOT predicted.  Because it happens
					// in the background, semi-outside of the visualization,
					// no message is needed.  No crash should occur either.
				}
			}
			return result;
		}

		/// <summary>
		/// Create a copy (ie. Duplicate) the original visual
		/// </summary>
		/// <param name="ui"></param>
		/// <returns></returns>
		private DrawingVisual DuplicateUIVisual(UIElement ui)
		{
			DrawingVisual result = null;
			if (ui != null)
			{
				// This uses RenderSize, so the element must already be laid out. An element not
				// yet arranged has zero size and yields an empty visual.
				var rect = new Rect(ui.RenderSize);

				result = new DrawingVisual();
				try
				{
					if (rect.Width > 1 && rect.Height > 1)
					{
					    var bitmap = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Pbgra32);

					    var fe = ui as FrameworkElement;
					    Thickness thickOld = fe.Margin;
					    // The margin is cleared only for the duration of Render and is restored
					    // right after.
					    fe.Margin = new Thickness(0);

						bitmap.Render(ui);

						fe.Margin = thickOld;
						var bitmapBrush = new ImageBrush(bitmap);

						result.Opacity = 1;
						using (var drawingContext = result.RenderOpen())
						{
							drawingContext.DrawRectangle(bitmapBrush, null, rect);
						}
					}
				}
				catch (OverflowException)
				{
					// This is an empty catch block, usually not good practice.

					// Even though DrawingVisual should never exceed about 4000,
					// rendering at 768 DPI generates an exception at about 6894.
					// Fortunately, this occurs in a forgivable place, and so
					// no crash or MessageWindow need be generated.  If there
					// was going to be some problem rendering or creating any
					// visual, it would have been generated and caught before
					// even this method was called.  This catch represents the
					// one problem that was NOT predicted.  Because it happens
					// in the background, semi-outside of the visualization,
					// no message is needed.  No crash should occur either.
				}
			}
			return result;
		}

		#endregion //Private Methods

		#region Overriden properties, methods and event handlers
		protected override int VisualChildrenCount
		{
			get { return _children.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			// Indexes outside the collection throw.
			if (index < 0 || index >= _children.Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			return _children[index];
		}

		private void MyVisualHost_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition((UIElement)sender);

		}
		public HitTestResultBehavior MyCallback(HitTestResult result)
		{
			// The exact-type check skips subclasses of DrawingVisual. Each hit toggles opacity
			// between 1 and 0.4, and Stop ends the test at the first hit, so only the topmost
			// visual toggles.
			if (result.VisualHit.GetType() == typeof(DrawingVisual))
			{
				((DrawingVisual)result.VisualHit).Opacity =
				     ((DrawingVisual)result.VisualHit).Opacity == 1 ? 0.4 : 1;
			}

			// Set the behavior to return visuals at all z-order levels.
			return HitTestResultBehavior.Stop;
		}
		#endregion //Overriden properties, methods and event handlers

	}
}
