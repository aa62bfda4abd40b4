using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BookRoom2D.Common.DragDrop;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// Drags the selected book of a shelf's list to another shelf. A book whose AllowDrag is false
    /// gives no data, so no drag starts.
    /// </summary>
    public class BookDragDataProvider : IDataDropObjectProvider
    {
        private readonly ListBox _listBox;

        public BookDragDataProvider(ListBox list)
        {
            _listBox = list;
        }

        public DragDropProviderActions SupportedActions
        {
            get { return DragDropProviderActions.Data; }
        }

        /// <summary>
        /// The selected book when the mouse is on it. ShelfItemControl's drop removes the list's
        /// selected item, so only that one is dragged.
        /// </summary>
        public object GetData(MouseEventArgs e)
        {
            var hitTestResults = VisualTreeHelper.HitTest(_listBox, e.GetPosition(_listBox));
            if (hitTestResults == null)
                return null;

            var listBoxItem = ShelfItemControl.FindParent<ListBoxItem>(hitTestResults.VisualHit);
            if (listBoxItem == null || !listBoxItem.IsSelected)
                return null;

            var book = listBoxItem.DataContext as BookViewModel;
            return (book != null && book.AllowDrag) ? book : null;
        }

        public void AppendData(ref IDataObject data, MouseEventArgs e)
        {
            throw new NotSupportedException("Only Data is supported.");
        }

        public UIElement GetVisual(MouseEventArgs e)
        {
            throw new NotSupportedException("Only Data is supported.");
        }

        public void GiveFeedback(GiveFeedbackEventArgs args)
        {
            throw new NotSupportedException("Only Data is supported.");
        }

        public void ContinueDrag(QueryContinueDragEventArgs args)
        {
            throw new NotSupportedException("Only Data is supported.");
        }

        public bool UnParent()
        {
            throw new NotSupportedException("Only Data is supported.");
        }
    }
}
