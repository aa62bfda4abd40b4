/*
 * Maps a color name string to a brush for one-way data binding. Most names give a new solid brush
 * of a named or fixed RGB color. Two names instead look up resources in the application's resource
 * dictionaries. Any other name yields null, and converting back is rejected.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BookRoom2D.Controls.Desktop
{
    [ValueConversion(typeof(string), typeof(Brush))]
    public class BrushNameConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws here. A null value matches no case and falls through to
            // return null.
            var colorString = (string)value;

            switch (colorString)
            {
                case "Dark":
                    // The only entry with a custom RGB value rather than a named WPF color.
                    return new SolidColorBrush(Color.FromRgb(48, 48, 48));
                case "DarkGray":
                    return new SolidColorBrush(Colors.DarkGray);
                case "Gray":
                    return new SolidColorBrush(Colors.Gray);
                case "Black":
                    return new SolidColorBrush(Colors.Black);
                case "White":
                    return new SolidColorBrush(Colors.White);
                case "Green":
                    return new SolidColorBrush(Colors.Green);
                case "Blue":
                    return new SolidColorBrush(Colors.Blue);
                case "Red":
                    return new SolidColorBrush(Colors.Red);
                case "Yellow":
                    return new SolidColorBrush(Colors.Yellow);
                case "SeaGreen":
                    return new SolidColorBrush(Colors.SeaGreen);
                case "SkyBlue":
                    return new SolidColorBrush(Colors.SkyBlue);
                case "Goldenrod":
                    return new SolidColorBrush(Colors.Goldenrod);
                case "White Paper":
                    // TryFindResource returns null when the key is absent, and the result need not
                    // be a brush.
                    return Application.Current.TryFindResource("PageTexture");

                case "WhiteOrange":
                    return Application.Current.TryFindResource("PageBackgroundOrange");
            }
            // Matching is exact and case-sensitive, so "white" or "WhitePaper" end up here.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only, from name to brush, and cannot be used in a
            // two-way binding.
            throw new NotSupportedException("Not supported");
        }
    }
}
