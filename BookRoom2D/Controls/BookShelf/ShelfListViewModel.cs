/*
 * Two observable lists of shelves for binding. ShelfListViewModel holds one ShelfViewModel per
 * sub-folder of its directory and rebuilds itself whenever that directory is replaced, whether
 * through a constructor, Path or Directory. SpecialShelfListViewModel holds the shared recent-read
 * shelf and asks each of its items to refresh itself.
 */
using System;
using System.Windows;


using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Threading;

using BookRoom2D.Windows;

namespace BookRoom2D.Controls.BookShelf
{
    public class ShelfListViewModel : ObservableCollection<ShelfViewModel>
    {
        private DirectoryInfo _directory;

        /// <summary>
        /// Leaves _directory null, so Path or Directory must be set before Path is read.
        /// </summary>
        public ShelfListViewModel()
        {
        }

        public ShelfListViewModel(String path)
            : this(new DirectoryInfo(path))
        {
        }

        public ShelfListViewModel(DirectoryInfo directory)
        {
            _directory = directory;
            Update();
        }

        /// <summary>
        /// Setting Path or Directory again replaces the shelves with those of the new folder.
        /// </summary>
        private void Update()
        {
            // Clearing first means a new folder replaces the old shelves rather than adding to
            // them. GetDirectories lists only the direct sub-folders, not nested ones.
            Clear();
            foreach (var directoryInfo in _directory.GetDirectories())
            {
                Add(new ShelfViewModel(directoryInfo.FullName, directoryInfo.Name));
            }
        }

        public string Path
        {
            get
            {
                return _directory.FullName;
            }
            set
            {
                // A bad path or a folder that can't be listed is reported in a message window
                // instead of being thrown back to the binding.
                try
                {
                    _directory = new DirectoryInfo(value);
                    Update();
                }
                catch (Exception e)
                {
                    MessageWindow.Show(e.Message);
                }
            }
        }

        public DirectoryInfo Directory
        {
            set
            {
                // Unlike Path, this setter lets any error from listing the folder propagate.
                _directory = value; Update();
            }
            get
            {
                return _directory;
            }
        }
    }

    public class SpecialShelfListViewModel : ObservableCollection<SpecialShelfViewModel>
    {
        private DirectoryInfo _directory;
        /// <summary>
        /// Static, so every instance holds the same recent-read shelf.
        /// </summary>
        public static RecentShelfViewModel RecentReadList = new RecentShelfViewModel();

        public SpecialShelfListViewModel()
        {
            Add( RecentReadList);
            Update();
        }

        public void Update()
        {
            foreach (var item in this)
            {
                item.Update();
            }
        }

        public string DataPath
        {
            get { return _directory.FullName; }
            set
            {
                try
                {
                    _directory = new DirectoryInfo(value);
                    Update();
                }
                catch (Exception e)
                {
                    MessageWindow.Show(e.Message);
                }
            }
        }
    }
}
