/*
 * Rebuilds a fixed-name shelf from the application's recent-files list. Each path becomes a
 * non-draggable book, and entries that fail to load are dropped from the recent list itself. A
 * wait cursor is shown while the shelf is refilled.
 */
using System;
using System.IO;
using System.Windows.Input;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// A special shelf for storing the most recently opened books
    /// </summary>
    public class RecentShelfViewModel : SpecialShelfViewModel
    {
        public RecentShelfViewModel()
        {
            _shelfName = "Recently read";
            IsRenamable = false;
        }

        public override void Update()
        {
            // The shelf is emptied first, so repeated calls do not duplicate books.
            Clear();
            Mouse.OverrideCursor = Cursors.Wait;
            BookRoomLib.Windows.Splash.DispatcherHelper.DoEvents();

            foreach (var item in MainWindow.RecentReadList.RecentFiles)
            {
                var file = new FileInfo(item);
                BookViewModel book;
                try
                {
                    book = new BookViewModel(file.FullName, file.Name) { AllowDrag = false };
                }
                catch (Exception)
                {
                    // Any exception from building the book removes that path from the recent list,
                    // so the shelf holds only books that loaded.
                    MainWindow.RecentReadList.RemoveFile(file.FullName);
                    continue;
                }

                Add(book);
            }

            // Clearing the override returns the cursor to whatever the element under the mouse
            // specifies.
            Mouse.OverrideCursor = null;
        }
    }
}
