/*
 * Converts between eZoomMode members and their names, returning "FitPage" when a value has no
 * name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using static BookRoom2D.Common.ZoomBoxPanel;

namespace BookRoom2D.Controls.Desktop
{
	public class ZoomModeConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var strMode = (string)value;
			// A string naming no eZoomMode member makes Enum.Parse throw.
			var res = Enum.Parse(typeof(eZoomMode), strMode);
			return res ?? eZoomMode.FitPage;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var eMode = (eZoomMode)value;
			var strMode = Enum.GetName(typeof(eZoomMode), eMode);
			return string.IsNullOrEmpty(strMode) ? "FitPage" : strMode;
		}

		#endregion
	}
}
