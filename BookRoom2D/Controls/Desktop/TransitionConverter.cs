/*
 * Turns a transition name into a Transitionals transition: "Translate" gives a new
 * TranslateTransition starting at (0,-1) with SlideMode on, and "Roll" a new RollTransition.
 * "None", null or any other text gives null. Each call builds a new object, a non-string value
 * throws on the cast, and converting back is unsupported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Transitionals.Transitions;
using Transitionals;

namespace BookRoom2D.Controls.Desktop
{
    public class TransitionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var transition = (string)value;
            switch (transition)
            {
                case "Translate":
                    return new TranslateTransition()
                    {
                        StartPoint = new Point(0, -1),
                        SlideMode= true
                    };

                case "Roll":
                    return new RollTransition();

                case "None":
                    return null;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
