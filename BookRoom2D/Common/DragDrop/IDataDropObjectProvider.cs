using System.Windows;
using System.Windows.Input;

namespace BookRoom2D.Common.DragDrop
{
    /// <summary>
    /// Supplies the data, the visual and the feedback of a drag started by a <see cref="DragHelper"/>.
    /// </summary>
    public interface IDataDropObjectProvider
    {
        /// <summary>
        /// The members of this provider that the drag helper may call.
        /// </summary>
        DragDropProviderActions SupportedActions { get; }

        /// <summary>
        /// Adds further formats of the dragged data (MultiFormatData).
        /// </summary>
        void AppendData(ref IDataObject data, MouseEventArgs e);

        /// <summary>
        /// The dragged data under the mouse, or null when nothing can be dragged there.
        /// </summary>
        object GetData(MouseEventArgs e);

        /// <summary>
        /// The element shown while dragging (Visual), or null.
        /// </summary>
        UIElement GetVisual(MouseEventArgs e);

        void GiveFeedback(GiveFeedbackEventArgs args);

        void ContinueDrag(QueryContinueDragEventArgs args);

        /// <summary>
        /// Removes the dragged element from its source after a move (Unparent).
        /// </summary>
        bool UnParent();
    }
}
