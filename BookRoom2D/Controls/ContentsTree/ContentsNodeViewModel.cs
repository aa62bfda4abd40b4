using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EType.FileMgr;

namespace BookRoom2D.Controls.ContentsTree
{
    /// <summary>
    /// A chapter of the book contents, wrapping one EBookNavElement for a TreeViewItem.
    /// </summary>
    public class ContentsNodeViewModel : INotifyPropertyChanged
    {
        #region Constructors

        public ContentsNodeViewModel(EBookNavElement element)
            : this(element, null)
        {
        }

        private ContentsNodeViewModel(EBookNavElement element, ContentsNodeViewModel parent)
        {
            _element = element;
            _parent = parent;
            _children = new ReadOnlyCollection<ContentsNodeViewModel>(
                element.Child.Select(child => new ContentsNodeViewModel(child, this)).ToList());
        }

        #endregion

        private readonly EBookNavElement _element;
        private readonly ContentsNodeViewModel _parent;
        private readonly ReadOnlyCollection<ContentsNodeViewModel> _children;
        private bool _isExpanded;
        private bool _isSelected;

        #region Properties

        public ReadOnlyCollection<ContentsNodeViewModel> Children
        {
            get { return _children; }
        }

        public ContentsNodeViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// The chapter title shown in the tree.
        /// </summary>
        public string Name
        {
            get { return _element.Text; }
        }

        /// <summary>
        /// The chapter's path inside the book, as GotoChapter takes it.
        /// </summary>
        public string Source
        {
            get { return _element.Source; }
        }

        /// <summary>
        /// Expanding a node expands every ancestor too, so a node found by the search is shown.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        /// <summary>
        /// Case-insensitive; an empty text matches nothing.
        /// </summary>
        public bool NameContainsText(string text)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(Name))
                return false;

            return Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
