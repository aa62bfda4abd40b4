/*
 * Shows an e-book as two-page spreads in a FlowDocumentPageViewer, one chapter at a time. A
 * PageLoader supplies each chapter as a FlowDocument, along with the book metadata, the bookmarks
 * and the saved reading status. The viewer replaces Document when the reader crosses a chapter
 * edge, and it keeps a neighbouring chapter's spread in the hidden "PagePreLoader" viewer so the
 * page-turn sheets can show it. A turn runs in this order: a command handler checks _isAnimating,
 * RefreshSheetsContent fills the two BookPage sheets, AnimateToNextPage or AnimateToPreviousPage
 * starts the turn and sets the flag, and the PageTurned handlers restore the resting layout and
 * clear the flag. BookStatus records whether the front cover, the text or the back cover is
 * showing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using EType.FileMgr;
using System.Diagnostics;
using BookRoomLib.Windows.Splash;
using BookRoom2D.Windows;

namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// Multi pages viewer control
    /// </summary>
    public partial class MultiPageViewer : FlowDocumentPageViewer, INotifyPropertyChanged
    {
        #region PropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Const values

        /// <summary>
        /// Turn length passed to BookPage.AutoTurnPage by both page commands.
        /// </summary>
        private const int AnimationDuration = 600;

        #endregion

        #region const and private fields

        public int PageNum;

        public int ChapterIndex;

        #region IsPaginationCompleted Property

        /// <summary>
        /// Cleared each time Document changes and set by MultiPageViewer_PaginationCompleted.
        /// Bookmark jumps and OnLastPageCommand read it to decide whether a page number can be used
        /// at once.
        /// </summary>
        public bool PaginationCompleted;

        #endregion

        #region Loader

        /// <summary>
        /// Source of chapters, metadata, bookmarks and status. The constructor creates one with the
        /// empty BookSource, and OpenBook swaps in a loader that has loaded a book, so most members
        /// read it without a null check.
        /// </summary>
        private PageLoader _pageLoader;

        #endregion

        private readonly System.IO.FileStream _stream;

        /// <summary>
        /// we can not operate the pages while the animation is in progress, so this flag is set
        /// </summary>
        private bool _isAnimating;

        #endregion

        #region Public Properties

        public FlowDocument NextDocument
        {
            get
            {
                // Hands back whatever the loader's GetNextChapter returns, or null while there is
                // no loader.
                return _pageLoader != null ? _pageLoader.GetNextChapter() : null;
            }
        }

        /// <summary>
        /// book name
        /// </summary>
        public string BookName
        {
            // Empty string while no loader exists; otherwise the title from the loader's metadata.
            get { return _pageLoader != null ? _pageLoader.EBookMetaData.Title : ""; }
        }

        /// <summary>
        /// author name
        /// </summary>
        public string AuthorName
        {
            get
            {
                // Unlike BookName, this also checks the metadata object for null before reading
                // Creator.
                return _pageLoader != null && _pageLoader.EBookMetaData != null
                           ? _pageLoader.EBookMetaData.Creator
                           : "";
            }
        }


        #region BookStatus Property

        /// <summary>
        /// Front cover, reading or back cover. The page commands and the PageTurned handlers switch
        /// on it, and CalculatePageNumbers derives the page figures from it. Starts as Reading.
        /// </summary>
        public static readonly DependencyProperty BookStatusProperty =
            DependencyProperty.Register("BookStatus", typeof(BookStatus), typeof(MultiPageViewer),
            new PropertyMetadata(BookStatus.Reading));

        public BookStatus BookStatus
        {
            get { return (BookStatus)GetValue(BookStatusProperty); }
            set
            {
                // Skips SetValue when the value is unchanged, so property-changed callbacks and
                // bindings are not notified for a no-op assignment.
                if (GetValue(BookStatusProperty).Equals(value) == false)
                {
                    SetValue(BookStatusProperty, value);
                }
            }
        }

        #endregion

        #region BookPageNum Property

        /// <summary>
        /// Book-wide page position estimated by CalculatePageNumbers; OnPreviousPageCommand also
        /// decrements it before turning.
        /// </summary>
        public static readonly DependencyProperty BookPageNumProperty =
            DependencyProperty.Register("BookPageNum", typeof(int), typeof(MultiPageViewer),
            new PropertyMetadata(0, OnBookPageNumPropertyChanged));


        public int BookPageNum
        {
            get { return (int)GetValue(BookPageNumProperty); }
            set
            {
                if (GetValue(BookPageNumProperty).Equals(value) == false)
                {
                    SetValue(BookPageNumProperty, value);
                }
            }

        }

        private static void OnBookPageNumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        #region BookSource Property

        /// <summary>
        /// Path of the book file; the default is the empty string the constructor passes to its
        /// first PageLoader.
        /// </summary>
        public static readonly DependencyProperty BookSourceProperty =
            DependencyProperty.Register("BookSource", typeof(string), typeof(MultiPageViewer), new PropertyMetadata(""));

        public string BookSource
        {
            get { return (string)GetValue(BookSourceProperty); }
            set
            {
                // The value is stored first, so OpenBook reads the new path back through the
                // getter. OpenBook runs only when code assigns through this wrapper; WPF bindings
                // and styles call SetValue directly and never reach it.
                SetValue(BookSourceProperty, value);
                OpenBook(BookSource);
            }
        }

        #endregion

        #region CurrentChapter Property

        /// <summary>
        /// Chapter title text. The Document-change branch of the dependency-property
        /// OnPropertyChanged sets it from the loader's chapter info, and RefreshSheetsContent
        /// passes it to every LeftPage and RightPage it builds.
        /// </summary>
        public static readonly DependencyProperty CurrentChapterProperty =
            DependencyProperty.Register("CurrentChapter", typeof(string), typeof(MultiPageViewer), new PropertyMetadata(""));

        public string CurrentChapter
        {
            get
            {
                return (string)GetValue(CurrentChapterProperty);
            }
            set
            {
                SetValue(CurrentChapterProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// part of <see cref="INotifyPropertyChanged"/> supporting
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot null the invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region BookPageCount Property

        /// <summary>
        /// Estimated total of the whole book: chapter count times the current chapter's page count.
        /// The default of 200 stands until the first CalculatePageNumbers.
        /// </summary>
        public static readonly DependencyProperty BookPageCountProperty =
            DependencyProperty.Register("BookPageCount", typeof(int), typeof(MultiPageViewer), new PropertyMetadata(200));

        public int BookPageCount
        {
            get { return (int)GetValue(BookPageCountProperty); }
            set
            {
                if (GetValue(BookPageCountProperty).Equals(value) == false)
                {
                    // Negative values are stored as 0. For example, a value of -3 assigned while
                    // the property holds 0 differs from 0, so SetValue runs and stores 0.
                    SetValue(BookPageCountProperty, value > 0 ? value : 0);
                }
            }
        }
        #endregion

        #region BookPageLeft Property

        /// <summary>
        /// BookPageCount minus BookPageNum, never stored below 0 because of the clamp in the
        /// setter.
        /// </summary>
        public static readonly DependencyProperty BookPageLeftProperty =
            DependencyProperty.Register("BookPageLeft", typeof(int), typeof(MultiPageViewer), new PropertyMetadata(200));

        public int BookPageLeft
        {
            get { return (int)GetValue(BookPageLeftProperty); }
            set
            {
                if (GetValue(BookPageLeftProperty).Equals(value) == false)
                {
                    // The clamp matters when BookPageNum runs past the estimated total, for
                    // example 62 against 60, which would otherwise give -2.
                    SetValue(BookPageLeftProperty, value > 0 ? value : 0);
                }
            }
        }
        #endregion

        #endregion

        #region Ctor
        /// <summary>
        /// Checked by OnLeftPageTurned and OnRightPageTurned to decide whether a finished turn
        /// lands on a cover; both reset it to None after using it.
        /// </summary>
        private BookStatus _nextStatus;
        // goto page command after pagination completed
        private int _gotoPage = -1;

        public List<UIElement> Pages = new List<UIElement>();

        static MultiPageViewer()
        {
            // CanGoToNextPage is a read-only dependency property of the base class. Overriding its
            // metadata for this type adds CoerceCanGoToNextPage, so every re-evaluation of the
            // value passes through that callback.
            CanGoToNextPagePropertyKey.OverrideMetadata(typeof(MultiPageViewer),
                new FrameworkPropertyMetadata(false, null, CoerceCanGoToNextPage));
        }

        /// <summary>
        /// Runs before the template is applied, so only the loader, the first document, the command
        /// bindings and the hyperlink subscription are set up here. Template parts are looked up
        /// later, on demand.
        /// </summary>
        public MultiPageViewer()
        {
            ChapterIndex = 0;

            try
            {
                // A failure here is shown in a message window and construction continues, so the
                // rest of the constructor still runs on a control whose XAML may not have loaded.
                InitializeComponent();

            }
            catch (System.Exception exp)
            {
                MessageWindow.Show(exp.Message);
            }

            // Create Command Bindings
            CreateCommandBindings();


            // At construction BookSource still holds its default "", so the loader starts without
            // a book. OpenBook replaces it later.
            if (_pageLoader == null)
            {
                _pageLoader = new PageLoader(BookSource);
            }

            if (_pageLoader != null)
            {
                // Gives the viewer the loader's current chapter straight away. This setting of
                // Document also goes through the Document branch of the dependency-property
                // OnPropertyChanged.
                Document = _pageLoader.GetCurrentChapter();
            }

            // Static event: the subscription keeps this viewer reachable until
            // FlowDocumentPageViewer_Unloaded removes it. OnLoaded removes and re-adds it so it
            // exists exactly once.
            XamlEventHandle.HyperlinkHandler += new XamlEventHandle.ParseLinkDelegate(LinkClick);

            // Stops WPF from drawing the dashed keyboard-focus rectangle around the whole viewer;
            // the bookmark click handler moves focus here.
            FocusVisualStyle = null;
        }
        #endregion


        #region Command

        /// <summary>
        /// Routed commands bound to this viewer in CreateCommandBindings. Sources anywhere inside
        /// it, such as bookmark menu items, can raise them.
        /// </summary>
        public static RoutedCommand AddBookMark = new RoutedCommand();
        public static RoutedCommand OverwriteBookMark = new RoutedCommand();
        public static RoutedCommand GotoFrontCover = new RoutedCommand();

        #endregion

        #region Overrides

        protected internal void MyRemoveLogicalChild(object child)
        {
        }



        public void OpenBook(string bookpath)
        {
            // CloseBook runs only after Load succeeds, so a failed load leaves the current book
            // and its bookmarks as they were. The new book gets its own loader, taken on after
            // CloseBook has saved the old book's bookmarks through the old one.
            PageLoader loader = new PageLoader();
            // Load must succeed before anything of the open book is touched.
            if (loader.Load(bookpath))
            {
                CloseBook();
                _pageLoader = loader;

                // Starts the new book at its first chapter and first spread, whatever status the
                // loader saved for the previous book.
                Document = _pageLoader.GoFirstChapter();

                FirstPage();

                OnPropertyChanged("BookName");
                OnPropertyChanged("AuthorName");

                // Refreshes BookPageNum, BookPageCount and BookPageLeft for the new chapter. These
                // values may change again once pagination reports the real PageCount.
                CalculatePageNumbers();

                // The bookmark list is part of the control template. Opening a book before the
                // template is applied reaches this check after the new book is already showing,
                // and then throws.
                var bookMarksControl =
                    GetTemplateChild("BookMarkControl") as BookMark;

                if (bookMarksControl == null)
                {
                    throw new NotImplementedException("Missing BookMarkControl");
                }

                // Fills the template's bookmark list from the newly opened book.
                _pageLoader.LoadBookMarks(bookMarksControl);
            }
        }

        public void CloseBook()
        {
            // With no document showing, nothing is cancelled, saved or cleared, and the bookmark
            // list keeps its items.
            if (Document != null)
            {
                if (Document.DocumentPaginator != null)
                {
                    // Stops any background pagination of the chapter being closed before its
                    // content is emptied.
                    Document.DocumentPaginator.CancelAsync(null);
                }
                FlowDocument fd = Document as FlowDocument;
                if (fd != null)
                {
                    // Emptying the blocks releases the chapter content before the document is
                    // detached.
                    fd.Blocks.Clear();
                }

                // Setting Document to null runs the Document branch of OnPropertyChanged, where
                // the loader's SaveStatus is called.
                Document = null;


                var bookMarksControl =
                    GetTemplateChild("BookMarkControl") as BookMark;

                if (bookMarksControl == null)
                {
                    throw new NotImplementedException("Missing BookMarkControl");
                }

                // Must run before the items are cleared below, and before OpenBook swaps loaders,
                // so the bookmarks are written for the book being closed.
                _pageLoader.SaveBookMarks(bookMarksControl);

                bookMarksControl.Items.Clear();
            }

        }

        /// <summary>
        /// Writes bookmarks and reading status through the current loader. It throws when the
        /// template has no BookMarkControl, even if there is no loader to save through.
        /// </summary>
        public void SaveAll()
        {
            var bookMarksControl =
                GetTemplateChild("BookMarkControl") as BookMark;

            if (bookMarksControl == null)
            {
                throw new NotImplementedException("Missing BookMarkControl");
            }


            if (_pageLoader != null)
            {
                _pageLoader.SaveBookMarks(bookMarksControl);

                _pageLoader.SaveStatus(this);
            }
        }

        /// <summary>
        /// Estimates book-wide page figures by assuming every chapter has as many pages as the
        /// current one. Example while reading: PageCount 12, chapter index 2, master view on page
        /// 4, 5 chapters gives BookPageNum 4 + 2*12 = 28, BookPageCount 5*12 = 60, BookPageLeft 32.
        /// </summary>
        private void CalculatePageNumbers()
        {
            int pagecount = PageCount;
            if (BookStatus == BookStatus.Reading)
            {
                if (GetMasterPageView() != null)
                {
                    // Skipped when no master page view exists yet, so BookPageNum keeps its
                    // previous value and BookPageLeft is worked out from that.
                    BookPageNum = GetMasterPageView().PageNumber +
                                  _pageLoader.CurrentChapterIndex * pagecount;
                }
                BookPageCount = _pageLoader.ChapterCount * pagecount;
                BookPageLeft = BookPageCount - BookPageNum;
            }
            else if (BookStatus == BookStatus.FrontCover)
            {
                // At the front cover, position 0 and every page still to read.
                BookPageNum = 0;
                BookPageCount = _pageLoader.ChapterCount * pagecount;
                BookPageLeft = BookPageCount;
            }
            else if (BookStatus == BookStatus.BackCover)
            {
                BookPageCount = _pageLoader.ChapterCount * pagecount;
                // At the back cover, the position is the estimated total and nothing is left.
                BookPageNum = BookPageCount;
                BookPageLeft = 0;
            }
        }

        private static object CoerceCanGoToNextPage(DependencyObject d, object value)
        {
            // Example with PageCount 10: master page 8 gives 8 < 9, so true; master page 9 gives
            // false, so the command falls through to the chapter-change branch.
            MultiPageViewer viewer = (MultiPageViewer)d;
            // Coerce the CanGoToNextPage value to false when the current page is the last one.
            return (viewer.MasterPageNumber < viewer.PageCount - 1);
        }

        protected override void OnGoToPageCommand(int pageNumber)
        {
            // Moves every requested page to the odd page that starts its spread, using integer
            // division: 4 gives (3/2)*2+1 = 3, 5 stays 5, and 0 gives (-1/2)*2+1 = 1, because C#
            // division truncates toward zero.
            base.OnGoToPageCommand(((pageNumber - 1) / 2) * 2 + 1);
        }

        protected override void OnLastPageCommand()
        {
            // The page count is final only after pagination completes; before that, the jump is
            // skipped and only the scroll below happens.
            if (PaginationCompleted)
            {
                GoToPage(PageCount);
            }

            FlowDocument fd = Document as FlowDocument;
            if (fd != null)
            {
                // Takes the element just before the document's end and brings it into view. Unlike
                // the page jump, this works before pagination has finished.
                FrameworkContentElement element = fd.ContentEnd.GetInsertionPosition(LogicalDirection.Backward).Parent as FrameworkContentElement;

                if (element != null)
                {
                    element.BringIntoView();
                }
            }
        }

        protected override void OnNextPageCommand()
        {
            // While a sheet is turning, clicks and keys are ignored. _isAnimating is cleared only
            // when a turn completes, in OnLeftPageTurned or OnRightPageTurned.
            if (_isAnimating)
                return;

            // Both page containers must exist in the template; a missing one throws before any
            // state changes.
            var grid_second =
                GetTemplateChild("pagecontainer2") as UIElement;

            if (grid_second == null)
            {
                throw new NotImplementedException("Missing pagecontainer2");
            }

            var grid_first =
                GetTemplateChild("pagecontainer1") as UIElement;

            if (grid_first == null)
            {
                throw new NotImplementedException("Missing pagecontainer1");
            }

            if (BookStatus == BookStatus.FrontCover)
            {
                // Fills the sheets while the front cover is still the state, so
                // RefreshSheetsContent places the cover and the preloaded first spread on the
                // turning sheet.
                RefreshSheetsContent();

                // Empties the preloader before the first chapter becomes Document, so the
                // preloader and the main view do not share that document.
                UnloadPreChapter();

                Document = _pageLoader.GoFirstChapter();

                AnimateToNextPage(false, AnimationDuration);

                PreloadNextChapter();

                // Set after the animation has started. The turn's own completion handler sets
                // BookStatus as well.
                BookStatus = BookStatus.Reading;
                return;
            }
            else if (CanGoToNextPage)
            {
                // The sheets are filled from the current spread before GoToPage moves on, so the
                // turning sheet shows the pages being left behind.
                RefreshSheetsContent();
                AnimateToNextPage(false, AnimationDuration);
                // Advances one spread and stops at the last page. Example: master page 7 in a
                // 10-page chapter goes to 9, and master page 9 would go to min(10, 11) = 10.
                GoToPage(Math.Min(PageCount, MasterPageNumber + 2));

                PreloadNextChapter();
            }
            else
            {
                // To next chapter
                if (_pageLoader.CanGoNextChapter)
                {
                    // No animation is started here; the view switches straight to the next
                    // chapter.
                    FlowDocument chapter = _pageLoader.GoNextChapter();
                    if (chapter != null)
                    {
                        UnloadPreChapter();

                        Document = chapter;

                        // As GotoChapter does: the page views may still hold the last spread's numbers.
                        FirstPage();

                        // The chapter just left becomes the preloaded neighbour, positioned at its
                        // last spread, ready for a backward turn.
                        PreloadPreviousChapter();
                    }
                }
            }

            // Reached by the normal-turn and chapter-change branches, but not the front-cover
            // branch, which returns earlier.
            grid_second.Visibility = Visibility.Visible;
        }

        private void PreloadFirstChapter()
        {
        }

        private void PreloadLastChapter()
        {

        }

        private void PreloadNextChapter()
        {
            // Fills the preloader with the following chapter, positioned at its first spread.
            PreloadChapter(_pageLoader.GetNextChapter(), false);
        }

        private void PreloadPreviousChapter()
        {
            // Fills the preloader with the preceding chapter; PreloadChapter moves it to the last
            // spread once paginated.
            PreloadChapter(_pageLoader.GetPreviousChapter(), true);
        }

        /// <summary>
        /// Puts a neighbouring chapter (null for none) in the preloader at its first spread, or at
        /// its last once it has paginated: the left page is then the odd page of the spread that
        /// holds the last page, as OnGoToPageCommand pairs pages.
        /// </summary>
        private void PreloadChapter(FlowDocument document, bool atLastSpread)
        {
            DocumentViewerBase preLoader =
                        GetTemplateChild("PagePreLoader") as DocumentViewerBase;
            // Returns quietly when the template has no preloader.
            if (preLoader == null)
                return;

            preLoader.Document = document;
            // Resets the view numbers to 0 first, so a spread position left over from the previous
            // document does not carry over.
            ShowSpread(preLoader, 0);
            if (document != null && atLastSpread)
            {
                // One-shot handler that removes itself on its first call. The identity check skips
                // the move when a later PreloadChapter has already put another document in the
                // preloader.
                DynamicDocumentPaginator paginator = (DynamicDocumentPaginator)preLoader.Document.DocumentPaginator;
                EventHandler toLastSpread = null;
                toLastSpread = delegate
                {
                    paginator.PaginationCompleted -= toLastSpread;
                    if (preLoader.Document == document)
                        ShowSpread(preLoader, (paginator.PageCount - 1) / 2 * 2);
                };
                paginator.PaginationCompleted += toLastSpread;
                // A document that is already paginated will not raise the event again, so the
                // handler is called at once; its first step unsubscribes it.
                if (paginator.IsPageCountValid)
                    toLastSpread(paginator, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Numbers the viewer's page views from firstPage (0-based), left to right.
        /// </summary>
        private static void ShowSpread(DocumentViewerBase viewer, int firstPage)
        {
            // Numbers consecutive views, so a viewer with two views and firstPage 6 ends with 6
            // and 7.
            foreach (DocumentPageView view in viewer.PageViews)
                view.PageNumber = firstPage++;
        }

        private void UnloadPreChapter()
        {
            DocumentViewerBase preLoader =
                        GetTemplateChild("PagePreLoader") as DocumentViewerBase;
            if (preLoader != null)
            {
                // Detaching the document frees it to become the main viewer's Document.
                preLoader.Document = null;
            }
        }

        public void GotoChapter(string chapter)
        {
            if (_pageLoader != null)
            {
                // The loader resolves the chapter name; null means it could not be found, and the
                // reader stays where they were.
                FlowDocument document = _pageLoader.GotoChapter(chapter);
                if (document != null)
                {
                    Document = document;

                    // Resets the page views to the start, since they may still hold numbers from
                    // the previous chapter's spread.
                    FirstPage();
                }
                else
                {
                    MessageWindow.Show("Invalid Chapter!");
                }
            }
        }

        protected override void OnPreviousPageCommand()
        {
            if (_isAnimating)
                return;

            var grid_second =
                GetTemplateChild("pagecontainer2") as UIElement;

            if (grid_second == null)
            {
                throw new NotImplementedException("Missing pagecontainer2");
            }

            var grid_first =
                GetTemplateChild("pagecontainer1") as UIElement;

            if (grid_first == null)
            {
                throw new NotImplementedException("Missing pagecontainer1");
            }

            // Decrements before the turn. CalculatePageNumbers overwrites the value again when
            // MasterPageNumber or PageCount change.
            if (BookPageNum > 0)
            {
                BookPageNum--;
            }

            if (BookStatus == BookStatus.BackCover)
            {
                // Fills the sheets while BackCover is still the state, so the left sheet carries
                // the back cover and the preloader's spread.
                RefreshSheetsContent();
                UnloadPreChapter();
                // Loads the last chapter and shows its last spread behind the turning sheet.
                Document = _pageLoader.GoLastChapter();

                LastPage();

                AnimateToPreviousPage(false, AnimationDuration);

                // Only a turn that started brings them back, in OnLeftPageTurned.
                if (_isAnimating)
                {
                    // Hides both containers for the length of the turn.
                    grid_second.Visibility = Visibility.Hidden;
                    grid_first.Visibility = Visibility.Hidden;
                }
                BookStatus = BookStatus.Reading;
            }
            else if (CanGoToPreviousPage)
            {
                RefreshSheetsContent();
                AnimateToPreviousPage(false, AnimationDuration);
                // Goes back one spread, never below page 1. Example: master page 5 goes to 3;
                // master page 2 goes to max(1, 0) = 1.
                GoToPage(Math.Max(1, MasterPageNumber - 2));

                PreloadPreviousChapter();
            }
            else
            {
                if (_pageLoader.CanGoPreviousChapter)
                {
                    // As with the forward chapter change, no animation is played here.
                    FlowDocument chapter = _pageLoader.GoPreviousChapter();
                    if (chapter != null)
                    {
                        UnloadPreChapter();
                        Document = chapter;

                        // Enters the previous chapter at its last spread, the natural place for a
                        // backward turn.
                        LastPage();

                        // The chapter just left is preloaded at its first spread for the next
                        // forward turn.
                        PreloadNextChapter();
                    }
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Any change in page count or master page refreshes the book-wide page figures.
            if (e.Property == PageCountProperty || e.Property == MasterPageNumberProperty)
            {
                CalculatePageNumbers();
            }

            if (e.Property == DocumentProperty)
            {
                if (_pageLoader != null)
                {
                    // Runs after Document has already changed, so SaveStatus and LoadStatus both
                    // receive the viewer showing the new chapter.
                    _pageLoader.SaveStatus(this);
                    if (Document != null)
                    {
                        _pageLoader.LoadStatus(this);
                        DynamicDocumentPaginator dp = Document.DocumentPaginator as DynamicDocumentPaginator;
                        if (dp != null)
                        {
                            // Removing before adding keeps the handler attached once even when the
                            // same document is assigned again.
                            dp.PaginationCompleted -= MultiPageViewer_PaginationCompleted;
                            dp.PaginationCompleted += MultiPageViewer_PaginationCompleted;
                        }
                        // Reset for every new document, so bookmark jumps queue through TurnToPage
                        // until this chapter reports pagination complete.
                        PaginationCompleted = false;
                        EBookNavElement info = _pageLoader.GetCurrentChapterInfo();
                        CurrentChapter = info.Text;
                    }
                }
            }
        }


        void MultiPageViewer_PaginationCompleted(object sender, EventArgs e)
        {
            // Uses a pending page from TurnToPage once. The -1 default is not a valid page number,
            // so nothing moves when no request is pending.
            if (CanGoToPage(_gotoPage))
            {
                GoToPage(_gotoPage);
            }
            // Reset even when the jump was refused, so a later pagination pass cannot replay an
            // old request.
            _gotoPage = -1;
            PaginationCompleted = true;
        }

        public void TurnToPage(int pageNumber)
        {
            // Only records the page; the jump happens in MultiPageViewer_PaginationCompleted when
            // the current document's paginator finishes.
            _gotoPage = pageNumber;
        }

        public void CountCompleteHandler(object sender, AsyncCompletedEventArgs e)
        {
        }

        public void GetPageNumberCompletedHandler(object sender, EventArgs e)
        {
            // Unlike the pagination handler, this neither checks nor resets _gotoPage.
            GoToPage(_gotoPage);
        }

        public override bool CanGoToNextPage
        {
            get
            {
                // The base getter returns the stored property value, which CoerceCanGoToNextPage
                // has already limited.
                return base.CanGoToNextPage;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            KeyStates state = Keyboard.GetKeyStates(Key.LeftCtrl);
            // A wheel turn while Left Ctrl is down, toggled or not, is swallowed here, so the base
            // class never receives it; without Ctrl the base scrolls pages as usual.
            if (state == (KeyStates.Down | KeyStates.Toggled))
            {
                return;
            }
            else if (state == (KeyStates.Down))
            {
                return;
            }
            base.OnMouseWheel(e);
        }

        public void AnimateToNextPage(bool fromTop, int duration)
        {
            // With animation disabled the turn is skipped and _isAnimating is never set.
            if (Properties.Settings.Default.EnablePageAnimation == false)
                return;

            if (_isAnimating == false)
            {
                var sheet0 =
                    GetTemplateChild("sheet0") as BookPage;
                var sheet1 =
                    GetTemplateChild("sheet1") as BookPage;
                if (sheet0 == null || sheet1 == null)
                {
                    return;
                }

                // The right sheet's back face is hidden for the duration of the turn.
                var page2 = sheet1.FindName("page2") as ContentPresenter;
                if (page2 != null)
                {
                    page2.Visibility = Visibility.Hidden;
                }
                sheet0.Visibility = Visibility.Visible;
                sheet1.Visibility = Visibility.Visible;

                Panel.SetZIndex(sheet0, 0);
                // The right sheet is raised above the left one so the turning page covers it.
                Panel.SetZIndex(sheet1, 1);

                // Starts the turn from the left-hand corner, top or bottom, of the right sheet.
                // The finish arrives as PageTurned on sheet1, which OnRightPageTurned handles.
                sheet1.AutoTurnPage(fromTop ? CornerOrigin.fromLeftTop : CornerOrigin.fromLeftBottom, duration);

                // Set only after a turn has really been started; a missing sheet returns earlier
                // and leaves the flag false.
                _isAnimating = true;
            }
        }

        public void AnimateToPreviousPage(bool fromTop, int duration)
        {
            if (Properties.Settings.Default.EnablePageAnimation == false)
                return;

            if (_isAnimating == false)
            {
                var sheet0 =
                    GetTemplateChild("sheet0") as BookPage;
                var sheet1 =
                    GetTemplateChild("sheet1") as BookPage;
                if (sheet0 == null || sheet1 == null)
                {
                    return;
                }

                // Mirror image of AnimateToNextPage: the left sheet's back face is hidden and the
                // left sheet turns.
                var page2 = sheet0.FindName("page2") as ContentPresenter;
                if (page2 != null)
                {
                    page2.Visibility = Visibility.Hidden;
                }
                sheet0.Visibility = Visibility.Visible;
                sheet1.Visibility = Visibility.Visible;

                Panel.SetZIndex(sheet1, 0);
                Panel.SetZIndex(sheet0, 1);

                // Starts from the right-hand corner of the left sheet. The finish arrives as
                // PageTurned on sheet0, which OnLeftPageTurned handles.
                sheet0.AutoTurnPage(fromTop ? CornerOrigin.fromRightTop : CornerOrigin.fromRightBottom, duration);

                _isAnimating = true;
            }
        }

#endregion

#region Event Handlers

        /// <summary>
        /// set the page content for paging effect
        /// </summary>
        private void RefreshSheetsContent()
        {
            // Turns are off, so the sheets are never filled and the page commands change pages
            // directly.
            if (Properties.Settings.Default.EnablePageAnimation == false)
                return;

            var sheet0 =
                GetTemplateChild("sheet0") as BookPage;
            if (sheet0 == null)
            {
                return;
            }


            var sheet1 =
                GetTemplateChild("sheet1") as BookPage;
            if (sheet1 == null)
            {
                return;
            }

            // Each sheet carries three presenters: page0 for the face that turns, page1 for what
            // it reveals, and page2 for the page beyond.
            ContentPresenter pg0 = sheet0.FindName("page0") as ContentPresenter;
            ContentPresenter pg1 = sheet0.FindName("page1") as ContentPresenter;
            ContentPresenter pg2 = sheet0.FindName("page2") as ContentPresenter;

            ContentPresenter s1pg0 = sheet1.FindName("page0") as ContentPresenter;
            ContentPresenter s1pg1 = sheet1.FindName("page1") as ContentPresenter;
            ContentPresenter s1pg2 = sheet1.FindName("page2") as ContentPresenter;

            sheet1.IsTopRightCornerEnabled = true;
            sheet1.IsBottomRightCornerEnabled = true;

            UIElement pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            // At the back cover the left sheet turns the cover away to reveal the preloader's
            // spread, which holds the last chapter's last spread.
            if (BookStatus == BookStatus.BackCover)
            {
                UIElement BackCover =
                    GetTemplateChild("BackCoverContent") as UIElement;

                DocumentViewerBase PreviewPage =
                    GetTemplateChild("PagePreLoader") as DocumentViewerBase;

                UIElement PreLoaderLeftPageContainer =
                    PreviewPage.Template.FindName("PreLoaderLeftPageContainer", PreviewPage) as UIElement;

                UIElement PreLoaderRightPageContainer =
                    PreviewPage.Template.FindName("PreLoaderRightPageContainer", PreviewPage) as UIElement;

                pg0.Content = new PageVisualHost(BackCover);
                pg1.Content = new PageVisualHost(PreLoaderRightPageContainer);

                pg2.Content = new PageVisualHost(PreLoaderLeftPageContainer);
            }
            else
            {
                if (CanGoToPreviousPage)
                {
                    // Page numbers here are zero-based indexes. With MasterPageNumber 3, pg0 gets
                    // a live view of index 2, the current left page, and pg1 gets a fixed visual
                    // of index 1, the right page of the previous spread.
                    LeftPage left_page = new LeftPage(CurrentChapter, MasterPageNumber - 1);

                    DocumentPageView view = new DocumentPageView();
                    view.DocumentPaginator = Document.DocumentPaginator;
                    view.PageNumber = MasterPageNumber - 1;

                    left_page.Content = view;

                    pg0.Content = left_page;

                    left_page = new LeftPage(CurrentChapter, MasterPageNumber - 2);
                    left_page.Content = new PageVisualHost(Document.DocumentPaginator.GetPage(MasterPageNumber - 2));

                    pg1.Content = left_page;
                }
                else
                {
                    DocumentViewerBase PreviewPage =
                        GetTemplateChild("PagePreLoader") as DocumentViewerBase;

                    UIElement PreLoaderLeftPageContainer =
                        PreviewPage.Template.FindName("PreLoaderLeftPageContainer", PreviewPage) as UIElement;

                    UIElement PreLoaderRightPageContainer =
                        PreviewPage.Template.FindName("PreLoaderRightPageContainer", PreviewPage) as UIElement;

                    // At the first spread of a chapter that has a predecessor, the revealed pages
                    // come from the preloader, which PreloadPreviousChapter set to that chapter's
                    // last spread.
                    if (_pageLoader.CanGoPreviousChapter)
                    {
                        LeftPage left_page = new LeftPage(CurrentChapter, MasterPageNumber - 1);

                        DocumentPageView view = new DocumentPageView();
                        view.DocumentPaginator = Document.DocumentPaginator;
                        view.PageNumber = MasterPageNumber - 1;

                        left_page.Content = view;

                        pg0.Content = left_page;

                        pg1.Content = new PageVisualHost(PreLoaderRightPageContainer);
                        pg2.Content = new PageVisualHost(PreLoaderLeftPageContainer);
                    }
                    else
                    {

                        // At the very first spread of the book, turning back reveals the front
                        // cover and nothing beyond.
                        UIElement FrontCover =
                            GetTemplateChild("FrontCoverContent") as UIElement;

                        LeftPage left_page = new LeftPage(CurrentChapter, MasterPageNumber - 1);

                        DocumentPageView view = new DocumentPageView();
                        view.DocumentPaginator = Document.DocumentPaginator;
                        view.PageNumber = MasterPageNumber - 1;

                        left_page.Content = view;

                        pg0.Content = left_page;

                        pg1.Content = new PageVisualHost(FrontCover);

                        pg2.Content = null;
                    }
                }
            }

            sheet0.IsEnabled = true;

            if (BookStatus == BookStatus.FrontCover)
            {
                UIElement FrontCover =
                    GetTemplateChild("FrontCoverContent") as UIElement;

                DocumentViewerBase PreviewPage =
                    GetTemplateChild("PagePreLoader") as DocumentViewerBase;

                UIElement PreLoaderLeftPageContainer =
                    PreviewPage.Template.FindName("PreLoaderLeftPageContainer", PreviewPage) as UIElement;

                UIElement PreLoaderRightPageContainer =
                    PreviewPage.Template.FindName("PreLoaderRightPageContainer", PreviewPage) as UIElement;

                // At the front cover the right sheet turns the cover over and reveals the
                // preloader, which holds the first chapter's first spread.
                s1pg0.Content = new PageVisualHost(FrontCover);
                s1pg1.Content = new PageVisualHost(PreLoaderLeftPageContainer);
                s1pg2.Content = new PageVisualHost(PreLoaderRightPageContainer);
            }
            else
                if (CanGoToNextPage == false)
                {
                    DocumentViewerBase PreviewPage =
                        GetTemplateChild("PagePreLoader") as DocumentViewerBase;

                    UIElement PreLoaderLeftPageContainer =
                        PreviewPage.Template.FindName("PreLoaderLeftPageContainer", PreviewPage) as UIElement;

                    UIElement PreLoaderRightPageContainer =
                        PreviewPage.Template.FindName("PreLoaderRightPageContainer", PreviewPage) as UIElement;

                    // On a chapter's last spread the turning face shows the current right page
                    // container, and what it reveals comes from the next chapter in the preloader.
                    if (_pageLoader.CanGoNextChapter)
                    {
                        s1pg0.Content = new PageVisualHost(pgcontainer2);
                        s1pg1.Content = new PageVisualHost(PreLoaderLeftPageContainer);
                        s1pg2.Content = new PageVisualHost(PreLoaderRightPageContainer);
                    }
                    else
                    {
                        // On the last spread of the last chapter, turning forward reveals the back
                        // cover.
                        UIElement BackCover =
                            GetTemplateChild("BackCoverContent") as UIElement;

                        s1pg0.Content = new PageVisualHost(pgcontainer2);
                        s1pg1.Content = new PageVisualHost(BackCover);
                        s1pg2.Content = null;
                    }
                }
                else
                {
                    RightPage right_page = new RightPage(CurrentChapter, MasterPageNumber);
                    right_page.SnapsToDevicePixels = true;

                    DocumentPageView view = new DocumentPageView();
                    view.DocumentPaginator = Document.DocumentPaginator;
                    // The turning face is a live view of index MasterPageNumber, the current right
                    // page, and the revealed page is a fixed visual of the next index.
                    view.PageNumber = MasterPageNumber;

                    right_page.Content = view;

                    s1pg0.Content = right_page;
                    // Forces layout of the live page view before the page behind it is fetched.
                    s1pg0.UpdateLayout();
                    right_page = new RightPage(CurrentChapter, MasterPageNumber + 1);
                    // The revealed page is left empty when CanGoToPage rejects that number.
                    right_page.Content = CanGoToPage(MasterPageNumber + 1)
                        ? new PageVisualHost(Document.DocumentPaginator.GetPage(MasterPageNumber + 1))
                        : null;
                    s1pg1.Content = right_page;
                }

            // Both sheets and all six presenters end visible, so each caller decides which sheet
            // sits on top through the z-index.
            sheet0.Visibility = Visibility.Visible;
            sheet1.Visibility = Visibility.Visible;

            pg0.Visibility = Visibility.Visible;
            pg1.Visibility = Visibility.Visible;
            pg2.Visibility = Visibility.Visible;

            s1pg0.Visibility = Visibility.Visible;
            s1pg1.Visibility = Visibility.Visible;
            s1pg2.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Create all the command bindings
        /// </summary>
        private void CreateCommandBindings()
        {
            // Each bookmark command is enabled only while some text is selected. Without a
            // selection object, CanExecute keeps its default of false.
            CommandBindings.Add(new CommandBinding(AddBookMark, OnAddBookMarkCommand, AddBookMarkCanExecute));
            CommandBindings.Add(new CommandBinding(GotoFrontCover, OnGotoFrontCoverCommand));
            CommandBindings.Add(new CommandBinding(OverwriteBookMark, OnOverwriteBookMark, OverwriteBookMarkCanExecute));
        }

        private void OnAddBookMarkCommand(object sender, ExecutedRoutedEventArgs e)
        {
            BookMark bookMarksControl =
                GetTemplateChild("BookMarkControl") as BookMark;

            if (bookMarksControl == null)
            {
                throw new NotImplementedException("Missing BookMarkControl");
            }
            FlowDocument doc = this.Document as FlowDocument;
            if (doc != null && Selection != null)
            {
                // The offset counts symbols from the start of the chapter, element edges included.
                // The click handler turns it back into a position with GetPositionAtOffset.
                int offset = doc.ContentStart.GetOffsetToPosition(Selection.Start);

                EBookNavElement info = _pageLoader.GetCurrentChapterInfo();
                if (info != null)
                {
                    // Stored as header text, tooltip (chapter title, a newline, then the
                    // selection), chapter source, offset and character length.
                    bookMarksControl.AddBookMark(Selection.Text,
                                                 info.Text + "\n" + Selection.Text,
                                                 info.Source,
                                                 offset,
                                                 Selection.Text.Length);
                }
            }
        }

        private void AddBookMarkCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Selection != null)
            {
                e.CanExecute = !Selection.IsEmpty;
            }
        }

        private void OnOverwriteBookMark(object sender, ExecutedRoutedEventArgs e)
        {
            // The item to rewrite is the command's original source, so the command has to be
            // raised from a BookMarkItem.
            BookMarkItem item = e.OriginalSource as BookMarkItem;

            FlowDocument doc = this.Document as FlowDocument;
            if ((doc != null) && (item != null) && (Selection != null))
            {
                int offset = doc.ContentStart.GetOffsetToPosition(Selection.Start);

                EBookNavElement info = _pageLoader.GetCurrentChapterInfo();
                // The header and position are always replaced; the chapter and tooltip change only
                // when chapter info is available.
                item.Header = Selection.Text;
                if (info != null)
                {
                    item.Chaper = info.Source;
                    item.ToolTip = info.Text + "\n" + Selection.Text;
                }
                item.CharOffset = offset;
                item.Length = Selection.Text.Length;
            }
        }

        private void OverwriteBookMarkCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Selection != null)
            {
                e.CanExecute = !Selection.IsEmpty;
            }
        }

        private void OnGotoFrontCoverCommand(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hooks the sheets and the bookmarks of the template. The markup compiler cannot connect
        /// events on this assembly's own controls inside a template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            BookPage sheet0 = GetTemplateChild("sheet0") as BookPage;
            BookPage sheet1 = GetTemplateChild("sheet1") as BookPage;
            BookMark bookMarksControl = GetTemplateChild("BookMarkControl") as BookMark;
            if (sheet0 != null && sheet1 != null && bookMarksControl != null)
            {
                // The sheets and the bookmark list are hooked only when all three parts are found;
                // otherwise none of these handlers are attached.
                sheet0.PageTurned += OnLeftPageTurned;
                sheet0.PageTurnCancel += OnLeftPageTurnCancel;
                sheet1.PageTurned += OnRightPageTurned;
                sheet1.PageTurnCancel += OnRightPageTurnCancel;
                bookMarksControl.SelectionChanged += TabControl_SelectionChanged;
                bookMarksControl.MouseLeftButtonUp += BookMarkControl_MouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Fires when the left sheet finishes a backward turn. It puts the viewer back in its
        /// resting layout: sheets hidden, page containers shown, cover chosen from _nextStatus.
        /// </summary>
        private void OnLeftPageTurned(object sender, RoutedEventArgs args)
        {
            BookPage sheet0 =
                    GetTemplateChild("sheet0") as BookPage;

            if (sheet0 == null)
            {
                throw new NotImplementedException("Missing sheet0");
            }

            BookPage sheet1 =
                    GetTemplateChild("sheet1") as BookPage;

            if (sheet1 == null)
            {
                throw new NotImplementedException("Missing sheet1");
            }


            UIElement pgcontainer1 =
                GetTemplateChild("pagecontainer1") as UIElement;

            if (pgcontainer1 == null)
            {
                throw new NotImplementedException("Missing pagecontainer1");
            }

            UIElement pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            if (pgcontainer2 == null)
            {
                throw new NotImplementedException("Missing pagecontainer2");
            }


            // Template parts "FrontCover" and "BackCover" are distinct from "FrontCoverContent"
            // and "BackCoverContent", which RefreshSheetsContent uses as sheet content.
            UIElement FrontCover =
                GetTemplateChild("FrontCover") as UIElement;

            if (FrontCover == null)
            {
                throw new NotImplementedException("Missing FrontCover");
            }


            UIElement BackCover =
                GetTemplateChild("BackCover") as UIElement;

            if (BackCover == null)
            {
                throw new NotImplementedException("Missing BackCover");
            }


            sheet0.Visibility = Visibility.Hidden;
            sheet1.Visibility = Visibility.Hidden;

            pgcontainer1.Visibility = Visibility.Visible;
            pgcontainer2.Visibility = Visibility.Visible;

            if (_nextStatus == BookStatus.FrontCover)
            {
                FrontCover.Visibility = Visibility.Visible;
                // On the front cover only the right-hand container stays visible, with the cover
                // shown over it.
                pgcontainer1.Visibility = Visibility.Hidden;
                BookStatus = BookStatus.FrontCover;
                _nextStatus = BookStatus.None;
            }
            else
            {
                BookStatus = BookStatus.Reading;
                FrontCover.Visibility = Visibility.Hidden;
                BackCover.Visibility = Visibility.Hidden;
            }


            ContentPresenter page0 = sheet0.FindName("page0") as ContentPresenter;
            ContentPresenter page1 = sheet0.FindName("page1") as ContentPresenter;
            ContentPresenter page2 = sheet0.FindName("page2") as ContentPresenter;

            // Releases the page visuals that RefreshSheetsContent put on the left sheet.
            page0.Content = null;
            page1.Content = null;
            page2.Content = null;

            // Cleared last, so a new page command can start only after the layout is restored.
            _isAnimating = false;
        }

        /// <summary>
        /// Forward-turn counterpart of OnLeftPageTurned. It also requires LeftEdge and RightEdge in
        /// the template and throws without them, though it makes no other use of them.
        /// </summary>
        private void OnRightPageTurned(object sender, RoutedEventArgs args)
        {
            BookPage sheet0 =
                    GetTemplateChild("sheet0") as BookPage;

            if (sheet0 == null)
            {
                throw new NotImplementedException("Missing sheet0");
            }

            BookPage sheet1 =
                    GetTemplateChild("sheet1") as BookPage;

            if (sheet1 == null)
            {
                throw new NotImplementedException("Missing sheet1");
            }


            UIElement pgcontainer1 =
                GetTemplateChild("pagecontainer1") as UIElement;

            if (pgcontainer1 == null)
            {
                throw new NotImplementedException("Missing pagecontainer1");
            }

            UIElement pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            if (pgcontainer2 == null)
            {
                throw new NotImplementedException("Missing pagecontainer2");
            }


            UIElement FrontCover =
                GetTemplateChild("FrontCover") as UIElement;

            if (FrontCover == null)
            {
                throw new NotImplementedException("Missing FrontCover");
            }


            UIElement BackCover =
                GetTemplateChild("BackCover") as UIElement;

            if (BackCover == null)
            {
                throw new NotImplementedException("Missing BackCover");
            }

            UIElement LeftEdge =
                GetTemplateChild("LeftEdge") as UIElement;

            if (LeftEdge == null)
            {
                throw new NotImplementedException("Missing LeftEdge");
            }


            UIElement RightEdge =
                GetTemplateChild("RightEdge") as UIElement;

            if (RightEdge == null)
            {
                throw new NotImplementedException("Missing RightEdge");
            }

            sheet0.Visibility = Visibility.Hidden;
            sheet1.Visibility = Visibility.Hidden;

            pgcontainer1.Visibility = Visibility.Visible;
            pgcontainer2.Visibility = Visibility.Visible;

            FrontCover.Visibility = Visibility.Hidden;

            if (_nextStatus == BookStatus.BackCover)
            {
                BackCover.Visibility = Visibility.Visible;
                // On the back cover the right-hand container is hidden and the cover shows in its
                // place.
                pgcontainer2.Visibility = Visibility.Hidden;
                BookStatus = BookStatus.BackCover;
                _nextStatus = BookStatus.None;
            }
            else
            {
                BookStatus = BookStatus.Reading;
                FrontCover.Visibility = Visibility.Hidden;
                BackCover.Visibility = Visibility.Hidden;
            }
            ContentPresenter page0 = sheet1.FindName("page0") as ContentPresenter;
            ContentPresenter page1 = sheet1.FindName("page1") as ContentPresenter;
            ContentPresenter page2 = sheet1.FindName("page2") as ContentPresenter;

            // Releases the visuals that RefreshSheetsContent put on the right sheet.
            page0.Content = null;
            page1.Content = null;
            page2.Content = null;

            _isAnimating = false;
        }

        private void OnRightPageTurnCancel(object sender, RoutedEventArgs args)
        {
            BookPage sheet0 =
                GetTemplateChild("sheet0") as BookPage;

            BookPage sheet1 =
                GetTemplateChild("sheet1") as BookPage;

            // A cancelled drag restores the resting layout: both sheets hidden and both page
            // containers shown.
            sheet0.Visibility = Visibility.Hidden;
            sheet1.Visibility = Visibility.Hidden;

            UIElement pgcontainer1 =
                GetTemplateChild("pagecontainer1") as UIElement;

            if (pgcontainer1 == null)
            {
                throw new NotImplementedException();
            }

            pgcontainer1.Visibility = Visibility.Visible;

            UIElement pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            if (pgcontainer2 == null)
            {
                throw new NotImplementedException();
            }

            pgcontainer2.Visibility = Visibility.Visible;
        }

        private void OnLeftPageTurnCancel(object sender, RoutedEventArgs e)
        {
            BookPage sheet0 =
                GetTemplateChild("sheet0") as BookPage;

            BookPage sheet1 =
                GetTemplateChild("sheet1") as BookPage;

            sheet0.Visibility = Visibility.Hidden;
            sheet1.Visibility = Visibility.Hidden;

            UIElement pgcontainer1 =
                GetTemplateChild("pagecontainer1") as UIElement;

            pgcontainer1.Visibility = Visibility.Visible;

            UIElement pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            pgcontainer2.Visibility = Visibility.Visible;
        }

        private void OnNextPageButtonClick(object sender, RoutedEventArgs args)
        {
            // NextPage and PreviousPage go through the overridden page commands, so the animation
            // guard and the chapter changes apply to the buttons too.
            NextPage();
        }

        private void OnPreviousPageButtonClick(object sender, RoutedEventArgs args)
        {
            PreviousPage();
        }


        private void OnRightPageMouseEnter(object sender, MouseEventArgs e)
        {
            // Fills the sheets as soon as the pointer is over the right page, so a corner drag can
            // begin with the right content in place.
            RefreshSheetsContent();

            var sheet0 =
                GetTemplateChild("sheet0") as BookPage;

            var sheet1 =
                GetTemplateChild("sheet1") as BookPage;

            if (sheet1 != null)
                sheet1.Visibility = Visibility.Visible;

            // The right sheet goes above the left one, as for a forward turn.
            Panel.SetZIndex(sheet0, 0);
            Panel.SetZIndex(sheet1, 1);
        }

        private void OnRightPageMouseLeave(object sender, MouseEventArgs e)
        {
            UIElement pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            // Brings back the right page container, which OnLeftPageMouseEnter hides.
            pgcontainer2.Visibility = Visibility.Visible;
        }

        private void OnLeftPageMouseEnter(object sender, MouseEventArgs e)
        {
            // Without the page animation the sheets stay empty, so the right page is not hidden
            // behind them.
            if (Properties.Settings.Default.EnablePageAnimation == false)
                return;

            RefreshSheetsContent();

            var sheet0 =
                GetTemplateChild("sheet0") as BookPage;

            var sheet1 =
                GetTemplateChild("sheet1") as BookPage;

            if (sheet0 != null)
                sheet0.Visibility = Visibility.Visible;

            var pgcontainer2 =
                GetTemplateChild("pagecontainer2") as UIElement;

            // Hiding the right page container leaves the left sheet's contents visible through
            // that area.
            if (pgcontainer2 != null)
                pgcontainer2.Visibility = Visibility.Hidden;

            if (sheet1 != null)
                Panel.SetZIndex(sheet1, 0);

            if (sheet0 != null)
                Panel.SetZIndex(sheet0, 1);
        }

        #endregion

        #region Helper Methods

        private int GetPageFromPos(ContentPosition pos)
        {
            // Returns the zero-based page holding the position, or 0 when the paginator is not
            // dynamic.
            DynamicDocumentPaginator dp = GetMasterPageView().DocumentPaginator as DynamicDocumentPaginator;
            if (dp != null)
            {
                return dp.GetPageNumber(pos);
            }
            return 0;
        }

        #endregion

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl ctrl = sender as TabControl;
            if (ctrl != null)
            {
                BookMarkItem item = ctrl.SelectedItem as BookMarkItem;
                if (item != null)
                {
                    FlowDocument document;
                    // When the bookmark is in another chapter, that chapter is loaded first. An
                    // unknown chapter shows a message and stops.
                    if (item.Chaper != _pageLoader.GetCurrentChapterInfo().Source)
                    {
                        document = _pageLoader.GotoChapter(item.Chaper);
                        if (document != null)
                        {
                            Document = document;
                        }
                        else
                        {
                            MessageWindow.Show("Invalid bookmark!");
                            return;
                        }
                    }

                    document = Document as FlowDocument;
                    if (document != null)
                    {
                        // Rebuilds the position from the stored symbol offset; null means the
                        // offset falls outside this chapter.
                        TextPointer pos = document.ContentStart.GetPositionAtOffset(item.CharOffset);
                        if (pos != null)
                        {
                            // GetPageFromPos returns 0 when the paginator is not dynamic. It counts
                            // from 0, GoToPage from 1. A chapter already paginated raises no
                            // PaginationCompleted again, so it turns at once.
                            if (PaginationCompleted)
                                GoToPage(GetPageFromPos(pos) + 1);
                            else
                                TurnToPage(GetPageFromPos(pos) + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves forward from startPointer by a number of text characters. Only steps taken where
        /// text lies ahead are counted. Example: charOffset 3 inside the run "hello" returns the
        /// position after "hel". Offset 0 returns the start, and reaching the document end returns
        /// ContentEnd.
        /// </summary>
        public TextPointer GetPointerFromCharOffset(int charOffset, TextPointer startPointer, FlowDocument document)
        {
            TextPointer pointer = startPointer;
            if (charOffset == 0)
            {
                return pointer; // Pointer is already at charOffset of 0.
            }
            else
            {
                // Count until we get to the correct charOffset, skipping non-text characters.
                TextPointer navigator = pointer;
                int count = 0;
                while (navigator != null)
                {
                    // Checked before each step, so the walk can never move past the document end.
                    if (navigator.CompareTo(document.ContentEnd) == 0)
                    {
                        return navigator; // Return the endpoint.
                    }
                    else if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                        count++;
                        if (count >= charOffset)
                        {
                            return navigator; // Return the current "real character" position.
                        }
                    }
                    else
                    {
                        navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                    }
                }

                // Reached only when the insertion positions run out before the end is met;
                // navigator is then null.
                return navigator;
            }
        }

        private void FlowDocumentPageViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            // The static event would keep this viewer alive, and reacting to every link click.
            XamlEventHandle.HyperlinkHandler -= LinkClick;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Once again after an Unloaded; the constructor's subscription is not doubled.
            XamlEventHandle.HyperlinkHandler -= LinkClick;
            XamlEventHandle.HyperlinkHandler += LinkClick;
        }

        private void pagecontainer1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FlowDocument document = Document as FlowDocument;
            if (document != null)
            {
                // A column width far beyond the page width leaves one column per page.
                document.ColumnWidth = double.MaxValue;
            }

        }

        #region XamlEventHandle

        private void LinkClick(Hyperlink link, TextPointer pos)
        {
            // A link with a resolved target position is inside the book: the element holding it is
            // brought into view.
            if (pos != null)
            {
                FrameworkContentElement temp = pos.Parent as FrameworkContentElement;
                if (temp != null)
                {
                    temp.BringIntoView();
                }
            }
            else if (link != null)
            {
                if (link.NavigateUri.IsAbsoluteUri == false)
                {
                    string content = link.NavigateUri.ToString();
                    
                    
                    // A relative link names a chapter; its fragment is dropped, so
                    // "ch2.xhtml#sec1" becomes "ch2.xhtml".
                    int index = content.IndexOf('#');
                    if (index >= 0)
                        content = content.Remove(index);
                    FlowDocument document = _pageLoader.GotoChapter(content);
                    if (document != null)
                    {
                        Document = document;
                        FirstPage();
                    }
                    else { MessageWindow.Show("Invalid Hyperlink!"); }
                }
                else
                {
                    string url = link.NavigateUri.ToString();
                    string scheme = link.NavigateUri.Scheme;
                    // Only http, https and mailto links are handed to the shell; links with any
                    // other absolute scheme are ignored.
                    if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeMailto)
                    {
                        Process.Start(new ProcessStartInfo(url));
                    }

                }

            }
        }

        #endregion

        /// <summary>
        /// BookMarkControl use a timer to check double click...
        /// </summary>
        private int lastTimestamp;

        private void BookMarkControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TabControl ctrl = sender as TabControl;
            // Timestamps are in milliseconds. Any button-up less than 500 after the previous one
            // is ignored and still becomes the new reference. Example: ups at 1000, 1300 and 1700
            // act only on the first.
            if (e.Timestamp - lastTimestamp < 500)
            {
                lastTimestamp = e.Timestamp;
                return;
            }
            lastTimestamp = e.Timestamp;
            // Double clicks are left to the bookmark control; only single clicks navigate.
            if ((ctrl != null) && e.ClickCount < 2)
            {
                BookMarkItem item = ctrl.SelectedItem as BookMarkItem;
                if (item != null)
                {
                    FlowDocument document;
                    // Same chapter check as TabControl_SelectionChanged: another chapter is loaded
                    // first, and an unknown one stops with a message.
                    if (item.Chaper != _pageLoader.GetCurrentChapterInfo().Source)
                    {
                        document = _pageLoader.GotoChapter(item.Chaper);
                        if (document != null)
                        {
                            Document = document;
                        }
                        else
                        {
                            MessageWindow.Show("Invalid bookmark!");
                            return;
                        }
                    }



                    // Runs after any chapter switch and before the position lookup on the current
                    // Document.
                    DispatcherHelper.DoEvents();



                    document = Document as FlowDocument;

                    if (document != null)
                    {
                        TextPointer start = document.ContentStart.GetPositionAtOffset(item.CharOffset);
                        if (start != null)
                        {
                            // Length counts characters, not symbols: element edges are stepped over.
                            TextPointer end = GetPointerFromCharOffset(item.Length, start, document);
                            FrameworkContentElement temp =
                                start.Parent as FrameworkContentElement;
                            if (temp != null)
                            {
                                temp.BringIntoView();
                            }
                            // Focus comes to the viewer so that the restored selection is shown.
                            Focus();
                            Keyboard.Focus(this);

                            if (Selection != null)
                                Selection.Select(start, end);
                        }
                    }
                }
                // Marked handled only on the single-click path that passed the time check.
                e.Handled = true;
            }
        }

        private void HandleGetPageNumberCompleted(object sender, GetPageNumberCompletedEventArgs e)
        {
            // Accepts only a successful, uncancelled result from the current document's paginator
            // whose state object came from this viewer.
            if ((Document != null) && (sender == Document.DocumentPaginator)
                && (e != null) && (!e.Cancelled) && (e.Error == null))
            {
                BringIntoViewState storedBringIntoViewState
                    = e.UserState as BringIntoViewState;
                if ((storedBringIntoViewState != null)
                    && (storedBringIntoViewState.Source == this))
                {
                }
            }
        }

        /// <summary>
        /// Renumbers every page view by the same amount, for example views 4 and 5 shifted by 2
        /// become 6 and 7. A zero offset does nothing.
        /// </summary>
        private void ShiftPagesByOffset(int offset)
        {
            if (offset != 0)
            {
                for (int i = 0; i < PageViews.Count; i++)
                {
                    DocumentPageView view = PageViews[i];
                    view.PageNumber += offset;
                }

                // Tells the base class that the master page number has changed, so that anything
                // bound to it is refreshed.
                OnMasterPageNumberChanged();
            }
        }


    }
}
