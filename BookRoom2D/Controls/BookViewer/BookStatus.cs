namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// Where the reader is in the book. None (0) is the "no change pending" value of
    /// MultiPageViewer._nextStatus.
    /// </summary>
    public enum BookStatus
    {
        None,
        FrontCover,
        Reading,
        BackCover
    }
}
