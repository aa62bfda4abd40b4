/*
 * Keeps an observable list of BookViewModel entries for the files in one shelf folder. Update
 * clears the list and rescans the folder for a fixed set of book extensions, and assigning
 * ShelfPath, ShelfDirectory or ShelfUri triggers it. ImportBook copies a file into the folder and
 * DeleteBook removes one from disk, asking the user where needed, and then each adjusts the list.
 * After the first assignment, changing ShelfName renames the folder through Rename and points
 * ShelfPath at the new location.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BookRoomLib.Windows.Splash;
using System.Windows.Input;
using BookRoom2D.Windows;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// The shelf object
    /// </summary>
    public class ShelfViewModel : ObservableCollection<BookViewModel>
    {
        // hold the shelf directory information
        private DirectoryInfo _directory;
        // hold the shelf directory path
        private string _path;
        // hold the shelf name
        private string _shelfName;
        // check the shelf selected or not
        private bool _isSelected;
        // check the shelf is in edit mode(when renaming)
        private bool _isInEditMode;

        /// <summary>
        /// Creates an empty object
        /// </summary>
        public ShelfViewModel()
        { }

        /// <summary>
        /// Creates a shelf based upon the path specified.
        /// </summary>
        public ShelfViewModel(string path) : this(new DirectoryInfo(path))
        {
        }

        /// <summary>
        /// Creates a shelf based upon the directory
        /// </summary>
        /// <param name="directory">The directory used as the shelf.</param>
        public ShelfViewModel(DirectoryInfo directory)
        {
            // Only _directory is set, so for this and the single-path constructor ShelfPath stays
            // null.
            _directory = directory;
            Update();
        }

        /// <summary>
        /// Update the Shelf View Model
        /// </summary>
        public void Update()
        {
            this.Clear();

            // The cursor is reset in the finally block, so a missing or unreadable folder, which
            // throws out of Update, still restores it; the list has already been cleared by then.
            Mouse.OverrideCursor = Cursors.Wait; //show the wait status.
            DispatcherHelper.DoEvents();

            try
            {
                // Extensions are searched one after another, so books are grouped by type in this
                // order; Windows pattern matching also lets *.htm match .html files.
                foreach (FileInfo file in GetFilesWithMultipleFilter(_directory, "*.epub,*.txt,*.chm,*.htm,*.rtf"))
                {
                    BookViewModel bookData;
                    try
                    {
                        bookData = new BookViewModel(file.FullName, file.Name);
                    }
                    catch (Exception)
                    {
                        // A file whose BookViewModel cannot be built is skipped rather than ending
                        // the scan.
                        continue;
                    }

                    Add(bookData);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null; //cancel the wait status, also when the folder can't be read.
            }
        }

        public DirectoryInfo ShelfDirectory
        {
            get
            {
                return _directory;
            }
            set
            {
                _directory = value;
                Update();
            }
        }

        public Uri ShelfUri
        {
            get
            {
                return new Uri(_directory.FullName);
            }
            set
            {
                // Only the URI's local path is kept, and the folder is rescanned.
                _directory = new DirectoryInfo(value.LocalPath);
                Update();
            }
        }

        public void ImportBook(string path)
        {
            FileInfo file = new FileInfo(path);
            string newPath = Path.Combine(ShelfPath, file.Name);

            // An ordinal match of target and source means the book already sits in this shelf
            // folder.
            if (newPath == path)
            {
                MessageWindow.Show("This book already exist in the Shelf.");
                return;
            }

            try
            {
                // On a name clash the user is asked, and whether or not the file is overwritten
                // the method returns before Add, so no second entry is added for the same file.
                if (File.Exists(newPath))
                {
                    MessageBoxResult result = MessageWindow.Show("A book with the same name already exist in this Shelf,\n"
                                      + " Do you want to overwite it?", "Overwrite", MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        File.Copy(path, newPath, true);
                    }
                    return;
                }
                else
                {
                    File.Copy(path, newPath);
                }
            }
            catch (Exception)
            {
                // Copy failures leave the list unchanged.
                MessageWindow.Show("Can't Import this book!");
                return;
            }

            Add(new BookViewModel(newPath, file.Name));
        }

        public void DeleteBook(BookViewModel bookData)
        {
            MessageBoxResult result = MessageWindow.Show("Are you sure to delete the book: "
                + bookData.Name, "Delete", MessageBoxButton.YesNo);
            // Only an explicit No cancels; any other result goes on to delete.
            if (result == MessageBoxResult.No)
                return;

            try
            {
                // File.Delete does not throw for a file that is already gone, so such a book is
                // still removed from the list.
                File.Delete(bookData.Path);
            }
            catch (Exception ex)
            {
                MessageWindow.Show("Failed to delete this book!\n" + ex.Message);
                return;
            }

            Remove(bookData);
        }

        public static FileInfo[] GetFilesWithMultipleFilter(DirectoryInfo dirInfo, string filters)
        {
            // Splits on commas without trimming, so "*.txt, *.rtf" would search for " *.rtf";
            // results are appended filter by filter, and a file matching two filters appears
            // twice.
            string[] filterItems = filters.Split(',');
            System.Collections.ArrayList filesAll = new System.Collections.ArrayList();
            foreach (string filter in filterItems)
                filesAll.AddRange(dirInfo.GetFiles(filter));

            return (FileInfo[])filesAll.ToArray(typeof(FileInfo));
        }

        public string ShelfPath
        {
            get { return _path; }
            set
            {
                // The path is stored before DirectoryInfo is built, so an invalid path throws
                // after _path has already changed; the change notice is raised only after the
                // rescan succeeds.
                _path = value;
                ShelfDirectory = new DirectoryInfo(value);
                OnPropertyChanged("ShelfPath");
            }
        }

        public string ShelfName
        {
            get
            {
                return _shelfName;
            }
            set
            {
                // The first assignment only records the name. Later changes to a different name
                // rename the folder, and keep the old name when that fails.
                if (null != _shelfName && value != _shelfName)
                {
                    if (!Rename(value))
                        return;
                }
                _shelfName = value;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
        }

        public bool IsInEditMode
        { get { return _isInEditMode; }
            set
            {
                // Raises a change notice on every assignment, even when the value is unchanged.
                _isInEditMode = value;
                OnPropertyChanged("IsInEditMode");
            } 
        }

        public ShelfViewModel(string path, string name)
        {
            // ShelfPath comes first so the folder is scanned and its path known; _shelfName is
            // still null here, so setting the name records it without renaming the folder.
            this.ShelfPath = path;
            this.ShelfName = name;
        }

        public ShelfViewModel(string path, string name, bool isInEditMode)
        {
            this.ShelfPath = path;
            this.ShelfName = name;
            this.IsInEditMode = isInEditMode;
        }

        /// <summary>
        /// Moves the shelf folder to a sibling with the new name. A folder with no parent is left
        /// as is. True when the shelf now has the new name.
        /// </summary>
        bool Rename(string newName)
        {
            DirectoryInfo di = new DirectoryInfo(this.ShelfPath);
            DirectoryInfo parent = di.Parent;
            if (null != parent)
            {
                string prefix = parent.FullName;

                string newPath = System.IO.Path.Combine(prefix, newName);

                try
                {
                    // MoveTo throws when a folder with the new name already exists, which is
                    // reported here as a failed rename.
                    di.MoveTo(newPath);
                }
                catch (Exception)
                {
                    MessageWindow.Show("Failed to rename shelf!");
                    return false;
                }

                // Example: C:\Books\Old renamed to New becomes C:\Books\New; reassigning ShelfPath
                // then rescans the folder at its new place.
                if (Directory.Exists(newPath))
                {
                    this.ShelfPath = newPath;
                    return true;
                }
                else
                {
                    MessageWindow.Show("Failed to rename shelf!");
                }
            }
            return false;
        }

        public override string ToString()
        {
            // Returns the folder path, which is null for shelves built with the single path or
            // DirectoryInfo constructors.
            return this.ShelfPath;
        }

        protected override event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
