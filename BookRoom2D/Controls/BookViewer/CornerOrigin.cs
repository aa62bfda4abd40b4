namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// The corner a BookPage's leaf is turned from. TopLeft..BottomRight name the corner that is
    /// lifted. fromLeft*/fromRight* name the edge the leaf is bound at: fromLeft* is a leaf bound
    /// at its left edge (the right-hand sheet), lifted at its free top or bottom corner and turned
    /// over to the left, so fromLeftTop turns like TopRight; fromRight* is a leaf bound at its
    /// right edge (the left-hand sheet) turned over to the right, like TopLeft and BottomLeft.
    /// </summary>
    public enum CornerOrigin
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        fromLeftTop,
        fromLeftBottom,
        fromRightTop,
        fromRightBottom
    }
}
