using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BookRoom2D.Windows;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// The book shelf that MainWindow swaps with the desk: the shelves on the left, the books of
    /// the selected shelf on the right.
    /// </summary>
    public partial class ShelfView : UserControl
    {
        private ShelfListViewModel _shelves;

        public ShelfView()
        {
            InitializeComponent();
            ShelfSelector.Shelves.SelectionChanged += OnShelfSelectionChanged;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The shelves are read once, when the view is first shown: by then MainWindow has
        /// initialized ETypeLib, which loading the books needs. Each sub-folder of the Books folder
        /// beside the program is a shelf; with none, one is made so there is somewhere to import
        /// to. The "Recently read" shelf follows them.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            DirectoryInfo books = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Books"));
            if (books.GetDirectories().Length == 0)
            {
                books.CreateSubdirectory("My Books");
            }

            ShelfSelector.Shelves.ItemsSource = new CompositeCollection
            {
                new CollectionContainer { Collection = _shelves = new ShelfListViewModel(books) },
                new CollectionContainer { Collection = new SpecialShelfListViewModel() }
            };
            ShelfSelector.Shelves.SelectedIndex = 0;
        }

        /// <summary>
        /// The selected shelf itself becomes the book list, so an import, a delete, a drop or a
        /// rename shows at once.
        /// </summary>
        private void OnShelfSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Shelf.BookList.ItemsSource = ShelfSelector.Shelves.SelectedItem as IEnumerable;
        }

        /// <summary>
        /// Makes a folder for a new shelf under Books ("New Shelf", numbered when the name is
        /// taken) and selects the shelf in rename mode, so its name can be typed at once.
        /// </summary>
        public void NewShelf()
        {
            string name = "New Shelf";
            for (int i = 2; Directory.Exists(Path.Combine(_shelves.Path, name)); i++)
            {
                name = "New Shelf " + i;
            }

            var shelf = new ShelfViewModel(Directory.CreateDirectory(Path.Combine(_shelves.Path, name)).FullName, name, true);
            _shelves.Add(shelf);
            ShelfSelector.Shelves.SelectedItem = shelf;
        }

        /// <summary>
        /// Deletes the selected book's file after asking. Only folder shelves hold their files.
        /// </summary>
        public void DeleteSelectedBook()
        {
            var shelf = Shelf.BookList.ItemsSource as ShelfViewModel;
            if (shelf == null)
            {
                MessageWindow.Show("Books can only be deleted from a book shelf.");
                return;
            }

            shelf.DeleteBook(Shelf.BookList.SelectedItem as BookViewModel);
        }

        /// <summary>
        /// Copies the files into the selected shelf's folder, asking before overwriting.
        /// </summary>
        public void ImportBooks(string[] files)
        {
            var shelf = ShelfSelector.Shelves.SelectedItem as ShelfViewModel;
            if (shelf == null)
            {
                MessageWindow.Show("Please select a book shelf to import to.");
                return;
            }

            foreach (string file in files)
            {
                shelf.ImportBook(file);
            }
        }
    }
}
