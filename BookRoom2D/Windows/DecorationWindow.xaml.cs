using System.Windows;
using BookRoom2D.Common.DragDrop;
using BookRoom2D.Controls.Decorations;

namespace BookRoom2D.Windows
{
    /// <summary>
    /// The list of decorations; each one is dragged onto the desk (DesktopCanvas) to add it.
    /// </summary>
    public partial class DecorationWindow : Window
    {
        private readonly DragHelper _dragHelper;

        public DecorationWindow()
        {
            InitializeComponent();
            _dragHelper = new DragHelper(DecorationList, new DecorationDragDataProvider(DecorationList));
        }
    }
}
