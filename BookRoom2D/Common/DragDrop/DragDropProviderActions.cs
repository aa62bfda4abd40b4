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
        MultiFormatData = 4,
        Unparent = 8
    }
}
