/*
 * Abstract base for shelves that are observable collections of BookViewModel and also carry a name
 * plus edit-mode and rename flags. Subclasses supply Update. The flag setters announce their
 * changes through the class's own PropertyChanged event.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BookRoomLib.Windows.Splash;
using BookRoom2D.Windows;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// Some special Shelf need to be dealt with specially
    /// </summary>
    public abstract class SpecialShelfViewModel : ObservableCollection<BookViewModel>
    {
        /// <summary>
        /// Each concrete shelf decides how it refreshes its contents.
        /// </summary>
        public abstract void Update();

        protected override event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected string _shelfName;

        /// <summary>
        /// Unlike the two flags below, setting ShelfName raises no change notification.
        /// </summary>
        public string ShelfName
        {
            get
            {
                return _shelfName;
            }
            set
            {
                _shelfName = value;
            }
        }

        private bool _isInEditMode;

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                // The value is stored before the notification, so handlers that read IsInEditMode
                // see the new value.
                OnPropertyChanged("IsInEditMode");
            }
        }

        private bool _isRenamable;

        public bool IsRenamable
        { 
            get{ return _isRenamable; }
            set
            {
                _isRenamable = value;
                // As with IsInEditMode, listeners are told only after the field is updated.
                OnPropertyChanged("IsRenamable");
            }
        }
    }
}
