/*
 * Fills a combo box with one item per fixed brush name, each pairing the name with the brush
 * BrushNameConverter gives for it, so the list shows and selects brushes by name.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using BookRoom2D.Controls.Desktop;

namespace BookRoom2D.Common
{
    /// <summary>
    /// Lists the brushes BrushNameConverter knows by name, each with the brush it gives.
    /// </summary>
    class ComboBrushPicker : ComboBox
    {
        /// <summary>
        /// BrushViewModel compares by BrushName only, so a new instance with one of these names
        /// finds the matching item.
        /// </summary>
        private static readonly string[] BrushNames =
        {
            "Dark", "DarkGray", "Gray", "Black", "White", "Green", "Blue", "Red", "Yellow",
            "SeaGreen", "SkyBlue", "Goldenrod", "White Paper", "WhiteOrange"
        };

        public ComboBrushPicker()
        {
            var converter = new BrushNameConverter();
            // The converter runs once per name, in list order.
            foreach (string name in BrushNames)
            {
                Items.Add(new BrushViewModel
                {
                    Brush = (Brush) converter.Convert(name, typeof(Brush), null, CultureInfo.CurrentCulture),
                    BrushName = name
                });
            }
        }
    }
}
