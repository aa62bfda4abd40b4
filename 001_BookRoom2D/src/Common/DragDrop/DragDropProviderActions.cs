using System;

namespace BookRoom2D.Common.DragDrop
{
    /// <summary>
    /// The members an <see cref="IDataDropObjectProvider"/> supports.
    /// </summary>
    [Flags]
    public enum DragDropProviderActions
    {
        None = 0,
        Data = 1,
        Visual = 2,
        GiveFeedback = 4,
        ContinueDrag = 8,
        MultiFormatData = 16,
        Unparent = 32
    }
}
