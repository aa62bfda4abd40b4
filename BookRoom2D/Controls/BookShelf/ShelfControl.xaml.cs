using System.Windows;
using System.Windows.Controls;
using BookRoom2D.Common.DragDrop;
using BookRoom2D.Windows;
using System.Windows.Input;
using System.Windows.Interop;
namespace BookRoom2D.Controls.BookShelf
{
    public partial class ShelfControl : UserControl
    {
        /// <summary>
        /// Each change replaces BookList.ItemsSource with a new ShelfViewModel built from the path.
        /// The default empty string never triggers the callback.
        /// </summary>
        public static readonly DependencyProperty BookSourceProperty =
            DependencyProperty.Register(
                //name of the DP being registered
                "BookSource",
                //type of the DP
                typeof(string),
                //type of the owner
                typeof(ShelfControl),
                //more DP metadata
                new PropertyMetadata("",
                    //property-changed handler
                    new PropertyChangedCallback(OnBookSourceChanged)
                 ));

        /// <summary>
        /// Setting it only copies its ShelfPath into BookSource, so the list shows a new
        /// ShelfViewModel, not this instance. Null leaves BookSource as it was.
        /// </summary>
        public static readonly DependencyProperty
ShelfDataProperty =
            DependencyProperty.Register(
                //name of the DP being registered
                "ShelfData",
                //type of the DP
                typeof(ShelfViewModel),
                //type of the owner
                typeof(ShelfControl),
                //more DP metadata
                new PropertyMetadata(null,
                    //property-changed handler
                    new PropertyChangedCallback(OnShelfDataChanged)
                 ));

        /// <summary>
        /// Executed with a null target, so the command is routed from the element that has keyboard
        /// focus.
        /// </summary>
        public static RoutedCommand BookSelected = new RoutedCommand();

        public string BookSource
        {
            set
            {
                SetValue(BookSourceProperty, value);
            }
            get
            {
                return ((string)GetValue(BookSourceProperty));
            }
        }

        private static void OnBookSourceChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            var sc = d as ShelfControl;
            if (sc != null)
                sc.BookList.ItemsSource = new ShelfViewModel(sc.BookSource);
        }

        public ShelfViewModel ShelfData
        {
            set
            {
                SetValue(ShelfDataProperty, value);
            }
            get
            {
                return ((ShelfViewModel)GetValue(ShelfDataProperty));
            }

        }

        private static void OnShelfDataChanged(DependencyObject d,
                                               DependencyPropertyChangedEventArgs e)
        {
            var sc = d as ShelfControl;
            if (sc != null && sc.ShelfData != null)
                sc.BookSource = sc.ShelfData.ShelfPath;

        }

        private DragHelper _dragHelper;

        /// <summary>
        /// Books are dragged from the list to another shelf through a BookDragDataProvider.
        /// </summary>
        public ShelfControl()
        {
            InitializeComponent();
            _dragHelper = new DragHelper(BookList, new BookDragDataProvider(BookList));
        }

        private void BookItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            var item = (FrameworkElement)sender;
            // The parameter is null when the item's DataContext is not a BookViewModel.
            var viewModel = item.DataContext as BookViewModel;
            if (BookSelected != null)
                BookSelected.Execute(viewModel, null);

        }

    }
}
