/*
 * Right-hand page view whose second constructor presets the inherited chapter and page number.
 */
namespace BookRoom2D.Controls.BookViewer
{
    class RightPage : PageView
    {
        public RightPage()
        {
        }

        public RightPage(string chapter, int pageNumber)
        {
            PageNumber = pageNumber;
            CurrentChapter = chapter;
        }
    }
}
