/*
 * Two one-way WPF value converters that turn a string URI into a BitmapImage for binding. They
 * differ only on failure. If the cast, the Uri constructor or the BitmapImage constructor throws,
 * PhotoCardImageConverter returns a packaged application image and ImageDecorationImageConverter
 * returns an empty BitmapImage. ConvertBack always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace BookRoom2D.Controls.Decorations
{
    public sealed class PhotoCardImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The value must be a string holding an absolute URI. A non-string value, null or
                // a relative path throws and lands in the catch below.
                return new BitmapImage(new Uri((string)value));
            }
            catch
            {
                // Fallback image loaded from the application's own resources through a pack URI.
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Images/Koala.jpg"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public sealed class ImageDecorationImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return new BitmapImage(new Uri((string)value));
            }
            catch
            {
                // An empty BitmapImage shows nothing, so a bad value leaves the decoration blank.
                return new BitmapImage();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
