namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// User state passed with an asynchronous page number request, so the completion handler
    /// can tell its own requests from others on the same paginator.
    /// </summary>
    internal class BringIntoViewState
    {
        /// <summary>
        /// The viewer that made the request.
        /// </summary>
        public object Source { get; set; }
    }
}
