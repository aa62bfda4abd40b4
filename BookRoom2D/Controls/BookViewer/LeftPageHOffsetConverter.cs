/*
 * Converts a page number into small horizontal offsets for left and right pages, and gives each
 * page a fixed vertical offset.
 */
namespace BookRoom2D.Controls.BookViewer
{
    using System;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Converter for LeftPage HOffset.
    /// </summary>
    public class LeftPageHOffsetConverter : IValueConverter
    {
        /// <summary>
        /// Convert from <paramref name="value"/> to the progressive transform to apply to position offset.
        /// </summary>
        /// <param name="value">The page number. </param>
        /// <param name="targetType">Irrelevant. </param>
        /// <param name="parameter">Irrelevant.</param>
        /// <param name="culture">Irrelevant. </param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed as Int32, so the bound value must be a boxed int. Pages past
            // 200 count as 200, which caps how small the offset gets.
            double inValue = (Int32)value;
            inValue = Math.Min(inValue, 200);
            // The two formulas meet near page 10: page 9 gives -6*10/15 = -4.0 and page 10 gives
            // -6*10/15.7 ≈ -3.82, so the shift barely jumps.
            if (inValue < 10)
            {
                return -6.0 * (10.0/(10.0 +( (inValue/ 2.0 + 0.5))));
            }
            else
            {
                // The offset shrinks as the page number grows: page 0 gives about -5.71 and page
                // 200 gives -6*10/53.7 ≈ -1.12.
                return -6.0 * (10.0/(10.0 + (((inValue + 1.0) / 5.0) + 3.5)));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }

    /// <summary>
    /// Ignores its input and always returns 1.5.
    /// </summary>
    public class LeftPageVOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }

    /// <summary>
    /// Mirrors the left-page converter with the sign flipped, so it gives the same numbers as
    /// positives: page 0 gives about 5.71 and page 200 about 1.12.
    /// </summary>
    public class RightPageHOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double inValue = (Int32)value;
            inValue = Math.Min(inValue, 200);
            if (inValue < 10)
            {
                return 6.0 * (10.0 / (10.0 + ((inValue / 2.0 + 0.5))));
            }
            else
            {
                return 6.0 * (10.0 / (10.0 + (((inValue + 1.0) / 5.0) + 3.5)));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }

    /// <summary>
    /// Gives the same constant vertical offset as the left page.
    /// </summary>
    public class RightPageVOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
