/*
 * Shows an e-book's chapter tree and reports the chapter the user picks. Load opens the book,
 * names the root node and binds a ContentsTreeViewModel. The tree model and book path are static,
 * so all instances share them, and loading the same path again keeps the existing model. Tree
 * selection and the context menu set ChapterPath or SelectedChapter and raise PropertyChanged; a
 * double-click and the jump menu item then execute the static JumpCommand.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using EType.FileMgr;

namespace BookRoom2D.Controls.ContentsTree
{
    /// <summary>
    /// Interaction logic for ContentsTreeControl.xaml
    /// </summary>
    public partial class ContentsTreeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance; rebuilt only when Load gets a path different from the last
        /// one.
        /// </summary>
        static ContentsTreeViewModel _contentsTree;
        static string _bookPath;
        public static ICommand JumpCommand;

        string _chapterPath;
        public string ChapterPath { get { return _chapterPath; } }

        string _selectedChapter;
        public string SelectedChapter { get { return _selectedChapter; } }


        public ContentsTreeControl()
        {
            InitializeComponent();

            // Each new control replaces the shared command, so the last one created supplies it.
            JumpCommand = new RoutedCommand();
        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Nothing is searched until Load has built a tree.
            if (e.Key == Key.Return && _contentsTree != null)
                _contentsTree.SearchCommand.Execute(null);
        }

        public void Load(string path)
        {
            EBook book = EBook.Create(path);
            EBookNavElement root = book.ChapterTree;
            // A book with no chapter tree leaves the bound model and stored path as they were.
            if (root != null)
            {
                if (book.EbookMetaData.Title.Length > 0)
                    root.Text = book.EbookMetaData.Title;
                else
                {
                    FileInfo info = new FileInfo(path);
                    root.Text = info.Name;
                }

                // The same path keeps the old model and its expansion state; the new root is then
                // not bound.
                if (_bookPath != path)
                    _contentsTree = new ContentsTreeViewModel(root);
                DataContext = _contentsTree;

                _bookPath = path;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The Tag must be a string or null, or the cast throws.
                if ((string)item.Tag == "JumpCommand")
                {
                    TreeViewItem node = item.CommandTarget as TreeViewItem;
                    if (node != null)
                    {
                        ContentsNodeViewModel viewModel = node.DataContext as ContentsNodeViewModel;
                        if (viewModel != null)
                        {
                            // The path is set and announced before the command runs, so its
                            // handlers read the new chapter.
                            _chapterPath = viewModel.Source;
                            OnPropertyChanged("ChapterPath");

                            if (JumpCommand != null)
                                JumpCommand.Execute(true);
                        }
                    }
                }
                else if ((string)item.Tag == "ExpandAllCommand")
                    _contentsTree.ExpandAll();
                else if ((string)item.Tag == "CollapseAllCommand")
                    _contentsTree.CollapseAll();
            }
        }

        private void myTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ContentsNodeViewModel viewModel = ((TreeView)sender).SelectedItem as ContentsNodeViewModel;
            if (viewModel != null)
            {
                // Selection is the only place SelectedChapter changes; the menu jump updates
                // ChapterPath alone.
                _chapterPath = viewModel.Source;
                OnPropertyChanged("ChapterPath");

                _selectedChapter = viewModel.Name;
                OnPropertyChanged("SelectedChapter");
            }
        }

        #region Notify property new
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private void myTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click does not set ChapterPath itself; it jumps to whatever the last
            // selection stored.
            if (JumpCommand != null)
                JumpCommand.Execute(true);
        }

        private void myTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focusing the clicked item and marking the event handled stops the click from
            // travelling to parent items.
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.Focus();
                e.Handled = true;
            }
        }
    }
}
