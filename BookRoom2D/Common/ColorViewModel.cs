/*
 * Pairs a color with a display name and exposes it as a brush, built anew on each read.
 */
using System.Windows;
using System.Windows.Media;

namespace BookRoom2D.Common
{
    public class ColorViewModel
    {
        public Color Color { get; set; }
        public Brush Brush
        {
            get { return new SolidColorBrush(Color); }
        }
        public string Name { get; set; }
    }
}
