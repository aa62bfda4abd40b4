/*
 * Maps an int, capped at 200, to a negative value nearing zero as it grows: 0 gives -0.1, 20 gives
 * -0.05, 200 about -0.009; the value must be a boxed int.
 */
using System;
using System.Windows.Data;

namespace BookRoom2D.Controls.BookViewer
{
    public class LeftPageRotateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double t = (int)value;
            t = Math.Min(t, 200.0);
            return -0.1 * (10.0 / (10.0 + t / 2));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
