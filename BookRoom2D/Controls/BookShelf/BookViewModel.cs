/*
 * Describes one book on a shelf: its path and name, a thumbnail bitmap, and a title and author
 * taken from an ebook object created from the path. The constructor loads the thumbnail and
 * records its pixel size. It may also lower a scale factor shared by all instances, which
 * OccupiedWidth applies to the width.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EType.FileMgr;

namespace BookRoom2D.Controls.BookShelf
{
    public class BookViewModel
    {
        private const double MaxHeight = 118;
        private readonly string _path;
        private readonly Uri _uri;
        private readonly BitmapImage _bi;
        private readonly string _name;
        /// <summary>
        /// Static, so one scale applies to every book; it starts at 1.0 and the constructor can
        /// only lower it.
        /// </summary>
        private static double _scale = 1.0;
        public bool AllowDrag = true;

        public string Path
        {
            get { return _path; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public ImageSource Image
        {
            get { return _bi; }
        }

        public double Width;
        public double Height;
        public double Thickness;

        public double OccupiedWidth
        {
            get { return (Width * _scale); }
        }

        public double OccupiedHeight
        {
            get
            {
                // Heights of 20 or less yield 20, and anything from 21 up yields the fixed 144,
                // e.g. 20 → 20 and 21 → 144.
                if (Height < 21)
                    return 20;
                return 144; // 118 is max image height; 20 top margin, 6 bottom margin
            }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Returns book title, if any.
        /// </summary>
        public string BookTitle
        {
            // A null reader or missing metadata gives the placeholder text instead of a title.
            get { return (_ebookReader != null && _ebookReader.EbookMetaData != null) ? _ebookReader.EbookMetaData.Title : "Empty"; }

        }

        /// <summary>
        /// Returns author/provider
        /// </summary>
        public string AuthorName
        {
            get { return (_ebookReader != null && _ebookReader.EbookMetaData != null) ? _ebookReader.EbookMetaData.Creator : "Unknown"; }
        }

        private readonly EBook _ebookReader;

        /// <summary>
        /// Gets book string and book image. It is intended for Recent Read List.
        /// </summary>
        /// <param name="path">The book Path</param>
        /// <param name="name">Book Name</param>
        public BookViewModel(string path, string name)
        {
            _path = path;
            // Every book gets the same packaged thumbnail, and the path plays no part in the
            // image.
            _uri = new Uri("Pack://Application:,,,/Resources/Images/BookThumb.png");
            _bi = new BitmapImage();
            _bi.BeginInit();
            // OnLoad decodes the whole image at EndInit, so PixelWidth and PixelHeight can be read
            // on the following lines.
            _bi.CacheOption = BitmapCacheOption.OnLoad;
            _bi.UriSource = _uri;
            _bi.EndInit();
            Width = _bi.PixelWidth;
            Height = _bi.PixelHeight;
            if (Height > MaxHeight)
            {
                // Keeps the smallest ratio seen so far: a 236-pixel-high image gives 118/236 =
                // 0.5, after which a 100-pixel-wide book occupies 50.
                if (_scale > (MaxHeight) / Height)
                    _scale = (MaxHeight) / Height;
            }
            _name = name;
            _ebookReader = EBook.Create(path);
        }

        /// <summary>
        /// Override default toString(); 
        /// </summary>
        /// <returns>return string or book path.</returns>
        public override string ToString()
        {
            return Path;
        }
    }
}
