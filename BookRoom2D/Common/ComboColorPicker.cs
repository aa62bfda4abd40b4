using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace BookRoom2D.Common
{
    /// <summary>
    /// Lists the named colours of System.Windows.Media.Colors.
    /// </summary>
    class ComboColorPicker : ComboBox
    {
        private Color _selectedColor;

        public ComboColorPicker()
        {
            foreach (PropertyInfo info in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
                Items.Add(new ColorViewModel {Color = (Color) info.GetValue(null, null), Name = info.Name});
        }

        /// <summary>
        /// Setting selects the first item of that colour, or none if no item has it. Reading gives
        /// the selected item's colour, or the colour last set while nothing is selected.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                var item = SelectedItem as ColorViewModel;
                return item != null ? item.Color : _selectedColor;
            }
            set
            {
                _selectedColor = value;
                SelectedItem = null;
                foreach (ColorViewModel item in Items)
                {
                    if (item.Color == value)
                    {
                        SelectedItem = item;
                        break;
                    }
                }
            }
        }
    }
}
