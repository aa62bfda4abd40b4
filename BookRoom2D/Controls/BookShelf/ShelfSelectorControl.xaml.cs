using System.Windows.Controls;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// Holds the list of shelves (Shelves), each shown by a ShelfItemControl.
    /// </summary>
    public partial class ShelfSelectorControl : UserControl
    {
        public ShelfSelectorControl()
        {
            InitializeComponent();
        }
    }
}
