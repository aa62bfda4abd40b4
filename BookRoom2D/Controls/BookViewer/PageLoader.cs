/*
 * Loads an e-book, flattens its chapter tree into an ordered chapter list and hands out each
 * chapter as a FlowDocument while tracking a current chapter index. The Get* chapter methods only
 * read a chapter, while the Go* methods and GotoChapter also move the current index. LoadPage maps
 * a book-wide page number onto a page inside one chapter of a MultiPageViewer, swapping in a
 * neighbouring chapter's document when the page falls outside the shown one and caching those
 * documents by source. Annotations and bookmarks are kept in XML multi-part files under the
 * application's Reading folder; LoadStatus opens the annotation profile, SaveStatus flushes and
 * closes it, and both bookmark methods do nothing until LoadStatus has opened it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using BookRoom.Windows;
using BookRoom2D.Windows;
using EType.FileMgr;
using EType.XmlMultiStream;

namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// CalculatePage is the only virtual page member here that does anything, and it only stores
    /// the size and resets the total; derived classes can override the others.
    /// </summary>
    internal class PageLoader
    {
        private const int PagePadding = 10;
        #region fields
        private FlowDocument _currentDocument;
        /// <summary>
        /// Index into _chapterlist. The navigation guards keep it between 0 and Count - 1 when the
        /// list has chapters, and it stays 0 when the list is empty.
        /// </summary>
        private int _currentChapterIndex;
        private int _pageindex;

        /// <summary>
        /// Protected, so a derived loader can set the value that PageCount returns.
        /// </summary>
        protected int _pageCount;
        #endregion
        #region properties

        public int PageCount
        {
            get { return _pageCount; }
        }

        private EBook _book;

        private FlowDocumentPageViewer _viewer;

        /// <summary>
        /// Chapters in depth-first pre-order, as built by CountChapter; the tree's root node itself
        /// is never included.
        /// </summary>
        private List<EBookNavElement> _chapterlist;

        /// <summary>
        /// Page count of each chapter, by the same index as _chapterlist. LoadPage adds up the
        /// counts of the earlier chapters to find where a chapter starts in book-wide page numbers.
        /// </summary>
        private List<int> _pagecountlist;

        private Thread _thread;
        /// <summary>
        /// Set by CalculatePage and applied to every chapter's paginator in CalculatePageCount.
        /// </summary>
        private Size _pageSize;

        /// <summary>
        /// Reset to 0 by CalculatePage and added to by CalculatePageCount, one chapter at a time.
        /// </summary>
        public int TotalPageCount;
        private string _bookPath;

        /// <summary>
        /// Keyed by chapter Source. Only LoadPage adds entries, GetDocument reads them, and Load
        /// clears them when another book is opened.
        /// </summary>
        private Dictionary<string, FlowDocument> _docCache = new Dictionary<string, FlowDocument>();

        /// <summary>
        /// Returns null while no book has been created, as with the parameterless constructor or an
        /// empty path.
        /// </summary>
        public EBookMetaData EBookMetaData
        {
            get
            {
                if (_book != null)
                {
                    return _book.EbookMetaData;
                }
                return null;
            }
        }

        public int CurrentChapterIndex
        {
            get { return _currentChapterIndex; }
        }

        public int ChapterCount
        {
            get { return _chapterlist.Count; }
        }

        #endregion
        #region constructors

        /// <summary>
        /// A null or empty path gives the same empty loader as the parameterless constructor.
        /// Otherwise the book is created here without a catch, so errors from EBook.Create reach
        /// the caller, unlike in Load. The first chapter's document is fetched at once.
        /// </summary>
        public PageLoader(string bookPath)
        {
            if (string.IsNullOrEmpty(bookPath))
            {
                _chapterlist = new List<EBookNavElement>();
                _pagecountlist = new List<int>();
                _currentDocument = null;
                _viewer = new FlowDocumentPageViewer();
                _bookPath = null;
                return;
            }
            _bookPath = bookPath;
            _book = EBook.Create(bookPath);
            _chapterlist = new List<EBookNavElement>();
            _pagecountlist = new List<int>();
            CountChapter(_book.ChapterTree);
            if (_chapterlist.Count > 0)
            {
                _currentDocument = GetDocument(_chapterlist[0].Source);
            }
        }

        public PageLoader()
        {
            _chapterlist = new List<EBookNavElement>();
            _pagecountlist = new List<int>();
            _currentDocument = null;
            _viewer = new FlowDocumentPageViewer();
            _bookPath = null;
        }

        /// <summary>
        /// Returns false and shows a message when EBook.Create throws. _bookPath is assigned before
        /// the attempt, so after a failure it holds the new path while _book still refers to the
        /// earlier book.
        /// </summary>
        public bool Load(string bookPath)
        {
            _bookPath = bookPath;
            try
            {
                _book = EBook.Create(bookPath);
            }
            catch (Exception)
            {
                MessageWindow.Show("File not found or the format is corrupt.");
                return false;
            }
            // The chapter list, the current chapter and the cached documents start anew for the
            // new book.
            _chapterlist = new List<EBookNavElement>();
            _pagecountlist = new List<int>();
            _currentChapterIndex = 0;
            _docCache.Clear();
            CountChapter(_book.ChapterTree);
            if (_chapterlist.Count > 0)
            {
                _currentDocument = GetDocument(_chapterlist[0].Source);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Looks in the cache first. On a miss the document comes straight from the book and is not
        /// stored, so only chapters that LoadPage has shown are reused.
        /// </summary>
        public FlowDocument GetDocument(string chapterName)
        {
            if (_docCache.ContainsKey(chapterName))
            {
                return _docCache[chapterName];
            }
            return _book.GetDocument(chapterName);
        }

        /// <summary>
        /// Has the DoWorkEventHandler signature. For each chapter it loads the document into
        /// _viewer, applies _pageSize, computes the page count synchronously and adds it to
        /// TotalPageCount. Chapters whose paginator is not a DynamicDocumentPaginator add nothing,
        /// and the total is not reset here.
        /// </summary>
        private void CalculatePageCount(object sender, DoWorkEventArgs e)
        {
            foreach (EBookNavElement element in _chapterlist)
            {
                _viewer.Document = _book.GetDocument(element.Source);


                if (_viewer.Document != null && _viewer.Document.DocumentPaginator != null)
                {
                    _viewer.Document.DocumentPaginator.PageSize = _pageSize;
                    DynamicDocumentPaginator paginator = _viewer.Document.DocumentPaginator as DynamicDocumentPaginator;
                    if (paginator != null)
                    {
                        paginator.ComputePageCount();
                        TotalPageCount += paginator.PageCount;
                    }
                }
            }
        }

        /// <summary>
        /// With 5 chapters, index 3 gives true (5 &gt; 4) and index 4 gives false (5 &gt; 5 is
        /// false).
        /// </summary>
        public bool CanGoNextChapter
        {
            get { return _chapterlist.Count > _currentChapterIndex + 1; }
        }

        public bool CanGoPreviousChapter
        {
            get
            {
                return (_currentChapterIndex > 0 &&
                        _chapterlist.Count > (_currentChapterIndex - 1));
            }
        }

        /// <summary>
        /// 为章节树生成 _chapterlist
        /// </summary>
        private void CountChapter(EBookNavElement treeNode)
        {
            // Each child is added before its own children, so subsections follow their chapter
            // directly. For a root with children A (with A1, A2) and B, the list becomes A, A1,
            // A2, B. A leaf adds nothing and ends the recursion.
            if (treeNode.Child.Count != 0)
            {
                foreach (EBookNavElement child in treeNode.Child)
                {
                    _chapterlist.Add(child);
                    CountChapter(child);
                }
            }
        }

        #region 操作章节
        /// <summary>
        /// Unlike GoFirstChapter, this leaves the current chapter index as it is.
        /// </summary>
        public FlowDocument GetFirstChapter()
        {
            if (_chapterlist.Count > 0)
            {
                return GetDocument(_chapterlist[0].Source);
            }
            return null;
        }

        public FlowDocument GoFirstChapter()
        {
            if (_chapterlist.Count > 0)
            {
                _currentChapterIndex = 0;
                return GetDocument(_chapterlist[0].Source);
            }
            return null;
        }

        public FlowDocument GetLastChapter()
        {
            if (_chapterlist.Count > 0)
            {
                return GetDocument(_chapterlist[_chapterlist.Count - 1].Source);
            }

            return null;
        }

        public FlowDocument GoLastChapter()
        {
            if (_chapterlist.Count > 0)
            {
                _currentChapterIndex = _chapterlist.Count - 1;
                return GetDocument(_chapterlist[_chapterlist.Count - 1].Source);
            }
            return null;
        }

        public FlowDocument GetCurrentChapter()
        {
            if (_chapterlist.Count > _currentChapterIndex)
            {
                return GetDocument(_chapterlist[_currentChapterIndex].Source);
            }
            return null;
        }

        public EBookNavElement GetCurrentChapterInfo()
        {
            if (_chapterlist.Count > _currentChapterIndex)
            {
                return _chapterlist[_currentChapterIndex];
            }
            return null;
        }



        /// <summary>
        /// Only looks ahead one chapter; the index stays where it is, as in GetPreviousChapter.
        /// </summary>
        public FlowDocument GetNextChapter()
        {
            if (_chapterlist.Count > (_currentChapterIndex + 1))
            {
                return GetDocument(_chapterlist[_currentChapterIndex + 1].Source);
            }
            return null;
        }

        public FlowDocument GetPreviousChapter()
        {
            if (_currentChapterIndex > 0 && _chapterlist.Count > (_currentChapterIndex - 1))
            {
                return GetDocument(_chapterlist[_currentChapterIndex - 1].Source);
            }
            return null;
        }

        /// <summary>
        /// The index is incremented before the lookup, so the returned document is the new current
        /// chapter. From index 2 of 5 chapters the index becomes 3 and chapter 3 is returned.
        /// </summary>
        public FlowDocument GoNextChapter()
        {
            if (_chapterlist.Count > (_currentChapterIndex + 1))
            {
                return GetDocument(_chapterlist[++_currentChapterIndex].Source);
            }
            return null;
        }

        public FlowDocument GoPreviousChapter()
        {
            if (_currentChapterIndex > 0 && _chapterlist.Count > (_currentChapterIndex - 1))
            {
                return GetDocument(_chapterlist[--_currentChapterIndex].Source);
            }
            return null;
        }
        /// <summary>
        /// 来自目录的跳转
        /// </summary>
        public FlowDocument GotoChapter(string chapter)
        {
            for (int index = 0; index < _chapterlist.Count; index++)
            {
                EBookNavElement element = _chapterlist[index];
                //目录传的可能是 ./0002.xhtml 而 element.Source是 0002.xhtml
                if (element.Source == chapter || chapter == "./" + element.Source)
                {
                    _currentChapterIndex = index;
                    return GetDocument(element.Source);
                }

            }
            return null;
        }
        #endregion

        #region 操作页

        /// <summary>
        /// Only stores the size and clears the total. The counting itself is done by
        /// CalculatePageCount.
        /// </summary>
        public virtual void CalculatePage(Size pageSize)
        {
            _pageSize = pageSize;
            TotalPageCount = 0;
        }

        public virtual FrameworkElement GetCover()
        {
            return null;
        }

        /// <summary>
        /// pageNum counts pages across the whole book. num becomes the sum of the page counts of
        /// the chapters before the viewer's ChapterIndex, so pageNum - num is the page inside that
        /// chapter. With counts [10, 8, 12] and ChapterIndex 1, num is 10 and book page 14 becomes
        /// page 4 of chapter 1.
        /// </summary>
        public virtual void LoadPage(int pageNum, FlowDocumentPageViewer viewer)
        {
            MultiPageViewer multiViewer = viewer as MultiPageViewer;
            if (viewer == null)
            {
                return;
            }
            int num = 0;
            if (multiViewer != null)
            {
                for (int j = 0; j < multiViewer.ChapterIndex; j++)
                {
                    num += _pagecountlist[j];
                }

                // A viewer with no page views yet has nothing to check against, so it turns
                // straight to the page.
                if (multiViewer.PageViews.Count == 0)
                {
                    multiViewer.TurnToPage(pageNum - num);
                    return;
                }

                if (multiViewer.CanGoToPage(pageNum - num))
                {
                    multiViewer.TurnToPage(pageNum - num);
                    return;
                }




                // Each call moves by exactly one chapter: back when the page comes before the
                // current chapter's first page, forward otherwise.
                if (pageNum < num)
                {
                    multiViewer.ChapterIndex--;
                }
                else
                {
                    multiViewer.ChapterIndex++;
                }

                FlowDocument flowdoc;
                // The first visit to a chapter fetches its document and caches it, and later
                // visits reuse that same instance.
                if (_docCache.ContainsKey(_chapterlist[multiViewer.ChapterIndex].Source))
                {
                    flowdoc = _docCache[_chapterlist[multiViewer.ChapterIndex].Source];
                }
                else
                {
                    flowdoc = _book.GetDocument(_chapterlist[multiViewer.ChapterIndex].Source);
                    _docCache.Add(_chapterlist[multiViewer.ChapterIndex].Source, flowdoc);
                }
                multiViewer.Document = flowdoc;
                // A cached document still holds the handlers from its last visit.
                multiViewer.Document.DocumentPaginator.ComputePageCountCompleted -= multiViewer.CountCompleteHandler;
                ((DynamicDocumentPaginator)multiViewer.Document.DocumentPaginator).PaginationCompleted -= multiViewer.GetPageNumberCompletedHandler;
                // Because the handlers were removed just above, each one is attached once no
                // matter how often the chapter is revisited. Background pagination then drives the
                // count and pagination callbacks.
                multiViewer.Document.DocumentPaginator.ComputePageCountCompleted += new AsyncCompletedEventHandler(multiViewer.CountCompleteHandler);
                ((DynamicDocumentPaginator)multiViewer.Document.DocumentPaginator).PaginationCompleted += new EventHandler(multiViewer.GetPageNumberCompletedHandler);
                ((DynamicDocumentPaginator)multiViewer.Document.DocumentPaginator).IsBackgroundPaginationEnabled = true;




                // The offset is worked out again for the new chapter. Moving from chapter 1 to
                // chapter 2 with counts [10, 8, 12] gives num 18, so book page 20 becomes page 2
                // of chapter 2.
                num = 0;
                for (int j = 0; j < multiViewer.ChapterIndex; j++)
                {
                    num += _pagecountlist[j];
                }
                multiViewer.TurnToPage(pageNum - num);


            }


        }

        public virtual FrameworkElement GetPage(int pageNum)
        {
            return null;
        }

        public virtual void GoNextPage()
        {
        }

        public virtual void GoPreviousPage()
        {
        }
        #endregion
        #region Stream ops

        /// <summary>
        /// 关闭时保存文章笔记,
        /// </summary>
        /// <param name="viewer"></param>
        public void SaveStatus(FlowDocumentPageViewer viewer)
        {
            // Acts only when the viewer has an enabled service. The store is flushed before
            // Disable so pending annotations reach _bookInfoStream, and the streams are closed
            // only after that. With no service, or a disabled one, the streams stay open.
            AnnotationService service = AnnotationService.GetService(viewer);
            if (service != null && service.IsEnabled)
            {
                service.Store.Flush();
                service.Disable();

                //关闭流
                if (_bookInfoStream != null)
                {
                    _bookInfoStream.Close();
                }
                if (_annotationProfile != null)
                {
                    _annotationProfile.Close();
                }
            }
        }
        /// <summary>
        /// 用于读取存储文章笔记,
        /// </summary>
        /// <param name="viewer"></param>
        public void LoadStatus(FlowDocumentPageViewer viewer)
        {
            // The profile path is the base directory, then Reading, then the book's file name plus
            // ".xml". This needs a loaded book with at least one chapter, because the current
            // chapter's Source is read from _chapterlist below.
            FileInfo fileinfo = new FileInfo(_bookPath);
            String profilePath = AppDomain.CurrentDomain.BaseDirectory + @"\Reading\" + fileinfo.Name + ".xml";

            try
            {
                _annotationProfile = XmlMultiPart.Open(profilePath, FileMode.OpenOrCreate);
            }
            catch (Exception)
            {
                // If the existing file cannot be opened, it is opened again with FileMode.Create,
                // which replaces it with an empty profile.
                _annotationProfile = XmlMultiPart.Open(profilePath, FileMode.Create);

            }
            // Annotations are kept per chapter, in a stream named after the chapter's Source; it
            // is created on first use and reopened afterwards.
            string streamName = _chapterlist[_currentChapterIndex].Source;
            _bookInfoStream = _annotationProfile.GetPartNames().Contains(streamName) ? _annotationProfile.GetStream(streamName) :
                                                                                       _annotationProfile.CreateStream(streamName);

            // A viewer that already has a service keeps its existing store, so the stream opened
            // above is not attached to it.
            AnnotationService service = AnnotationService.GetService(viewer);
            // the only thing you need to do to enable annotations is call Enable and provide an AnnotationStore
            if (service == null)
            {
                try
                {


                    service = new AnnotationService(viewer);

                    XmlStreamStore streamStore = new XmlStreamStore(_bookInfoStream);
                    service.Enable(streamStore);

                }
                catch (Exception exception)
                {
                    // Errors while creating or enabling the service are shown in a dialog and not
                    // thrown, and the viewer is left without working annotations.
                    BookRoom.Windows.ExceptionDialog.Show(exception);
                }
            }
        }

        /// <summary>
        /// 存储书签,每个书签一个流
        /// </summary>
        public void SaveBookMarks(BookMark bookMark)
        {
            // Does nothing until LoadStatus has opened the annotation profile. Bookmarks go to a
            // separate ".BookMark.xml" file opened with FileMode.Create, so each save replaces
            // every bookmark saved before.
            if (bookMark != null && _annotationProfile != null)
            {
                FileInfo fileinfo = new FileInfo(_bookPath);
                String profilePath = AppDomain.CurrentDomain.BaseDirectory + @"\Reading\" + fileinfo.Name + ".BookMark.xml";
                XmlMultiPart bookMarkProfile;
                try
                {
                    bookMarkProfile = XmlMultiPart.Open(profilePath, FileMode.Create);
                }
                catch (Exception exception)
                {
                
                    BookRoom.Windows.ExceptionDialog.Show(exception);
                    return;
                }
                foreach (BookMarkItem item in bookMark.Items)
                {
                    // A new GUID per item only keeps the stream names distinct; LoadBookMarks
                    // reads every part whatever its name.
                    string streamName = Guid.NewGuid().ToString();
                    ItemStream markStream = bookMarkProfile.CreateStream(streamName);
                    XamlWriter.Save(item, markStream);
                    markStream.Close();
                }
                bookMarkProfile.Close();
            }
        }
        #endregion

        public void Close(FlowDocumentPageViewer viewer)
        {

        }

        /// <summary>
        /// Opened by LoadStatus and closed by SaveStatus; the bookmark methods also check it before
        /// they run.
        /// </summary>
        XmlMultiPart _annotationProfile;
        /// <summary>
        /// Annotation stream for the chapter that was current when LoadStatus ran.
        /// </summary>
        ItemStream _bookInfoStream;
        /// <summary>
        /// 读取书签
        /// </summary>
        internal void LoadBookMarks(BookMark bookMark)
        {
            // Appends to bookMark.Items without clearing it first, so calling this twice lists
            // each bookmark twice. Parts that do not load as a BookMarkItem are skipped.
            if (bookMark != null && _annotationProfile != null)
            {
                FileInfo fileinfo = new FileInfo(_bookPath);
                String profilePath = AppDomain.CurrentDomain.BaseDirectory + @"\Reading\" + fileinfo.Name + ".BookMark.xml";
                XmlMultiPart bookMarkProfile;

                try
                {
                    bookMarkProfile = XmlMultiPart.Open(profilePath, FileMode.OpenOrCreate);
                }
                catch (Exception)
                {
                    // As in LoadStatus, a file that cannot be opened is replaced by a new, empty
                    // one.
                    bookMarkProfile = XmlMultiPart.Open(profilePath, FileMode.Create);
                }
                List<string> PartNames = bookMarkProfile.GetPartNames();
                if (PartNames != null && PartNames.Count > 0)
                {
                    foreach (string item in PartNames)
                    {
                        ItemStream itemStream = bookMarkProfile.GetStream(item);
                        BookMarkItem bookMarkItem = XamlReader.Load(itemStream) as BookMarkItem;
                        if (bookMarkItem != null)
                        {
                            bookMark.Items.Add(bookMarkItem);
                        }
                        itemStream.Close();
                    }
                }
            }
        }
    }
}
