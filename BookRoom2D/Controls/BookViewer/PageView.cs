/*
 * Defines the base page control, which carries a page number and a chapter title as WPF dependency
 * properties so both can take part in data binding and styles.
 */
namespace BookRoom2D.Controls.BookViewer
{
    using System.Windows;
    using System.Windows.Controls;

    class PageView : ContentControl
    {
        /// <summary>
        /// Unset properties read as page 0 and an empty chapter string, the registered defaults,
        /// rather than null.
        /// </summary>
        public static readonly DependencyProperty PageNumberProperty = DependencyProperty.Register("PageNumber", typeof(int), typeof(PageView), new PropertyMetadata(0));
        public static readonly DependencyProperty CurrentChapterProperty = DependencyProperty.Register("CurrentChapter", typeof(string), typeof(PageView), new PropertyMetadata(""));

        public int PageNumber
        {
            get { return (int)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }
        public string CurrentChapter
        {
            get { return (string)GetValue(CurrentChapterProperty); }
            set { SetValue(CurrentChapterProperty, value); }
        }
    }
}
