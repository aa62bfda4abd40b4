using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BookRoom2D.Controls.BookViewer
{
	// Converts a boolean to a FontWeight: bold when true, normal otherwise.
	public class BoldConverter : IValueConverter
	{
		// Converts from a boolean.
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a bool. Null or any other type throws an InvalidCastException.
			var isBold = (bool)value;
			return isBold ? FontWeights.Bold : FontWeights.Normal;
		}

		// Converting back is not supported.
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("Not supported");
		}
	}
}
