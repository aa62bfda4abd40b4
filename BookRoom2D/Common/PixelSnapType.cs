namespace BookRoom2D.Common
{
    /// <summary>
    /// How PixelSnapper moves its content onto a device pixel boundary.
    /// </summary>
    public enum PixelSnapType
    {
        /// <summary>No snapping.</summary>
        None,
        /// <summary>To the nearest pixel boundary.</summary>
        Closest,
        /// <summary>To the pixel boundary toward zero (the integer part).</summary>
        Truncate
    }
}
