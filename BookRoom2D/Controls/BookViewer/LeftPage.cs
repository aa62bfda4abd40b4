/*
 * Left-hand page view whose second constructor presets the inherited chapter and page number.
 */
namespace BookRoom2D.Controls.BookViewer
{
    class LeftPage : PageView
    {
        public LeftPage()
        {
        }

        public LeftPage(string chapter, int pageNumber)
        {
            PageNumber = pageNumber;
            CurrentChapter = chapter;
        }
    }
}
