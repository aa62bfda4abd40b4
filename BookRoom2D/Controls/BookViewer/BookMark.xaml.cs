/*
 * Shows bookmarks as tabs of a TabControl. AddBookMark makes the control visible, appends and
 * selects a new BookMarkItem, forces a layout pass and puts the tab into edit mode. Context-menu
 * handlers rename or remove the tab named by the menu item's CommandTarget. TabItemMaxWidth splits
 * the control's width among the tabs and is announced through INotifyPropertyChanged when a
 * bookmark is added or ActualWidth changes. BookMarkItem keeps chapter, character offset and
 * length as dependency properties and switches its template's EditSite between display and
 * editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BookRoom2D.Controls.BookViewer
{
    public partial class BookMark : TabControl, INotifyPropertyChanged
    {

        #region Constructors

        public BookMark()
        {
            InitializeComponent();
        }

        #endregion


        #region Methods


        /// <summary>
        /// The new tab is selected and focused before editing starts, so the name the user types
        /// goes into the tab now shown.
        /// </summary>
        public void AddBookMark(string header, string tooltip, string chapter, int charOffset, int length)
        {
            this.Visibility = Visibility.Visible; //让它显示出来
            BookMarkItem newItem = new BookMarkItem(header, chapter, charOffset, length);
            newItem.ToolTip = tooltip;

            Items.Add(newItem);
            SelectedItem = newItem;
            Focus();
            // The layout pass puts the new tab in the panel and applies its template, so
            // EnterEditMode finds its EditSite.
            UpdateLayout();
            newItem.EnterEditMode();

            //update the sizes of bookmark items
            OnPropertyChanged("TabItemMaxWidth");
        }
        #endregion

        /// <summary>
        /// The tab is taken from the MenuItem's CommandTarget. Events from other senders, or with a
        /// target that is not a BookMarkItem, are ignored.
        /// </summary>
        private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem sourceItem = sender as MenuItem;
            if (null != sourceItem)
            {
                BookMarkItem targetItem = sourceItem.CommandTarget as BookMarkItem;
                if (null != targetItem)
                    targetItem.EnterEditMode();
            }
        }

        /// <summary>
        /// The tab to delete is the MenuItem's CommandTarget, as with rename.
        /// </summary>
        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem sourceItem = sender as MenuItem;
            if (null != sourceItem)
            {
                BookMarkItem targetItem = sourceItem.CommandTarget as BookMarkItem;
                Items.Remove(targetItem);
            }
        }


        #region INotifyPropertyChanged Implementation

        public double TabItemMaxWidth
        {
            get
            {
                // The divisor is never below 5, so a few tabs don't get too wide and the division
                // never uses zero. Worked example with ActualWidth 505: 3 tabs give (505-5)/5 =
                // 100, and 10 tabs give 500/10 = 50.
                return (ActualWidth - 5) / (Items.Count < 5 ? 5 : Items.Count);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local means a handler removed during the check cannot turn the
        /// call into a null call.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Width changes reach the control as dependency property changes; this hook passes them on
        /// as TabItemMaxWidth notifications so bindings recompute tab widths.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (ActualWidthProperty == e.Property)
            {
                OnPropertyChanged("TabItemMaxWidth");
            }
        }
        #endregion

    }

    public class BookMarkItem : TabItem
    {
        #region Dependency properties
        /// <summary>
        /// Registered with default 0 and no change callback; it only stores where the bookmark
        /// starts in the chapter text.
        /// </summary>
        public static readonly DependencyProperty CharOffsetProperty = DependencyProperty.Register("CharOffset", typeof(int), typeof(BookMarkItem), new FrameworkPropertyMetadata(0, null));
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(int), typeof(BookMarkItem), new FrameworkPropertyMetadata(0, null));
        /// <summary>
        /// Registered under the name Chaper, with "" as its default.
        /// </summary>
        public static readonly DependencyProperty ChaperProperty = DependencyProperty.Register("Chaper", typeof(string), typeof(BookMarkItem), new FrameworkPropertyMetadata("", null));
        #endregion

        #region Properties

        public int CharOffset
        {
            get { return (int)GetValue(BookMarkItem.CharOffsetProperty); }
            set { SetValue(BookMarkItem.CharOffsetProperty, value); }
        }


        public int Length
        {
            get { return (int)GetValue(BookMarkItem.LengthProperty); }
            set { SetValue(BookMarkItem.LengthProperty, value); }
        }

        public string Chaper
        {
            get { return (string)GetValue(BookMarkItem.ChaperProperty); }
            set { SetValue(BookMarkItem.ChaperProperty, value); }
        }

        #endregion

        #region Constructors

        public BookMarkItem() : base() { }

        /// <summary>
        /// Copies the header and the three bookmark values onto the new tab; the tooltip is set by
        /// the caller.
        /// </summary>
        public BookMarkItem(string header, string chapter, int charOffset, int length) : base()
        {
            this.Header = header;
            this.CharOffset = charOffset;
            this.Length = length;
            this.Chaper = chapter;
        }

        #endregion


        /// <summary>
        /// GetTemplateChild returns null until the template has been applied, and then the call
        /// does nothing. AddBookMark forces layout first for this reason.
        /// </summary>
        public void EnterEditMode()
        {
            Common.EditableTextBlock editSite = GetTemplateChild("EditSite") as Common.EditableTextBlock;
            if (null != editSite)
            {
                editSite.IsEditing = true;
            }
        }

        /// <summary>
        /// Same lookup as EnterEditMode; turns EditSite back to display mode if the template is
        /// present.
        /// </summary>
        public void ExitEditMode()
        {
            Common.EditableTextBlock editSite = GetTemplateChild("EditSite") as Common.EditableTextBlock;
            if (null != editSite)
            {
                editSite.IsEditing = false;
            }
        }
    }
}
