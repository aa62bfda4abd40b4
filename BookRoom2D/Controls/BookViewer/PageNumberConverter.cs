using System;
using System.Globalization;
using System.Windows.Data;

namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// Shows a PageView's 0-based PageNumber as the page number a reader counts from 1.
    /// </summary>
    public class PageNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((int)value + 1).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
