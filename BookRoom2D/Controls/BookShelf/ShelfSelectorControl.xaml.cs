using System.Windows.Controls;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// Holds the list of shelves (Shelves), each shown by a ShelfItemConrol.
    /// </summary>
    public partial class ShelfSelectorControl : UserControl
    {
        public ShelfSelectorControl()
        {
            InitializeComponent();
        }
    }
}
