using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using EType.ErrorTrace;
using EType.XxtoXAML.HTMLtoXAML;
using HtmlAgilityPack;
using SharpSevenZip;
using VersOne.Epub;
using VersOne.Epub.Options;

namespace EType.FileMgr
{
    /// <summary>
    /// An opened e-book: its chapter tree, its metadata and the documents of its chapters.
    /// EPUB and CHM books are containers, unpacked to a temporary folder when a chapter is first
    /// read; TXT, HTM and RTF books are one chapter, the file itself.
    /// </summary>
    public class EBook
    {
        /// <summary>
        /// Full path of the book file
        /// </summary>
        private string _path;

        /// <summary>
        /// MIME type of the book file
        /// </summary>
        private string _mimeType;

        /// <summary>
        /// Folder inside the container that the chapter sources are relative to
        /// </summary>
        private string _contentDirectory = "";

        /// <summary>
        /// Folder on disk that the chapter sources are relative to; null until the container is unpacked
        /// </summary>
        private string _root;

        /// <summary>
        /// MIME types that the container declares for its pages, by source
        /// </summary>
        private readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>();

        /// <summary>
        /// Sources already in the chapter tree: a content file stands in it once
        /// </summary>
        private readonly HashSet<string> _sources = new HashSet<string>();

        /// <summary>
        /// Open a book; a missing, unsupported or corrupt file throws an ETypeException
        /// </summary>
        public static EBook Create(string path)
        {
            if (!File.Exists(path))
            {
                throw ETypeException.Trace("File not found: " + path);
            }
            string extension = Path.GetExtension(path);
            if (!FileType.Instance.IsFileSupport(extension))
            {
                throw ETypeException.Trace("Unsupported file type: " + path);
            }
            EBook book = new EBook
            {
                _path = Path.GetFullPath(path),
                _mimeType = FileType.GetMimeTypeFromExtension(extension),
                ChapterTree = new EBookNavElement()
            };
            try
            {
                if (book._mimeType == FileType.MimeEpub)
                {
                    book.ReadEpub();
                }
                else if (book._mimeType == FileType.MimeChm)
                {
                    book.ReadChm();
                }
                else
                {
                    book.ReadFile();
                }
            }
            catch (Exception exception)
            {
                throw ETypeException.Trace("The format is corrupt: " + path, exception);
            }
            return book;
        }

        public EBookNavElement ChapterTree { get; protected set; }

        public EBookMetaData EbookMetaData { get; protected set; }

        /// <summary>
        /// The document of a chapter, its hyperlinks raising XamlEventHandle.HyperlinkHandler
        /// </summary>
        public FlowDocument GetDocument(string source)
        {
            try
            {
                FlowDocument document = (FlowDocument)XamlReader.Parse(GetXaml(source));
                XamlEventHandle.HookHyperlinks(document);
                return document;
            }
            catch (Exception exception) when (!(exception is ETypeException))
            {
                throw ETypeException.Trace("The chapter cannot be read: " + source, exception);
            }
        }

        /// <summary>
        /// The XAML of a chapter, from the converter registered for its type
        /// </summary>
        private string GetXaml(string source)
        {
            if (_root == null)
            {
                _root = Unpack();
            }
            string mimeType;
            if (!_mimeTypes.TryGetValue(source, out mimeType))
            {
                mimeType = FileType.GetMimeTypeFromExtension(Path.GetExtension(source));
            }
            Converter converter = FileType.Instance.GetConverterFromMimeType(mimeType);
            if (converter == null)
            {
                throw ETypeException.Trace("Unsupported chapter type: " + source);
            }
            return converter.ConvertToXaml(Path.Combine(_root, source), _root);
        }

        /// <summary>
        /// Title and author from the package metadata, the chapter tree from the table of contents
        /// </summary>
        private void ReadEpub()
        {
            using (EpubBookRef epub = EpubReader.OpenBook(_path, EpubReaderOptionsPreset.RELAXED))
            {
                EbookMetaData = new EBookMetaData { Title = epub.Title ?? "", Creator = epub.Author ?? "" };
                _contentDirectory = epub.Schema.ContentDirectoryPath ?? "";
                foreach (EpubLocalTextContentFileRef page in epub.Content.Html.Local)
                {
                    _mimeTypes[InBook(page.FilePath)] = page.ContentMimeType;
                }
                ReadNavigation(epub.GetNavigation(), ChapterTree);
            }
        }

        private void ReadNavigation(List<EpubNavigationItemRef> items, EBookNavElement parent)
        {
            foreach (EpubNavigationItemRef item in items ?? new List<EpubNavigationItemRef>())
            {
                string source = item.Link == null ? null : InBook(item.Link.ContentFilePath);
                ReadNavigation(item.NestedItems, AddChapter(parent, item.Title, source));
            }
        }

        /// <summary>
        /// A path of the container made relative to its content folder
        /// </summary>
        private string InBook(string filePath)
        {
            return _contentDirectory.Length > 0 && filePath.StartsWith(_contentDirectory + "/")
                ? filePath.Substring(_contentDirectory.Length + 1)
                : filePath;
        }

        /// <summary>
        /// The chapter tree from the table of contents (.hhc sitemap); the title is the file's name
        /// </summary>
        private void ReadChm()
        {
            HtmlDocument contents = new HtmlDocument();
            using (SharpSevenZipExtractor chm = new SharpSevenZipExtractor(_path))
            using (MemoryStream stream = new MemoryStream())
            {
                string hhc = chm.ArchiveFileNames.First(name => name.EndsWith(".hhc", StringComparison.OrdinalIgnoreCase));
                chm.ExtractFile(hhc, stream);
                stream.Position = 0;
                contents.Load(stream);
            }
            EbookMetaData = new EBookMetaData { Title = Path.GetFileNameWithoutExtension(_path) };
            ReadSitemap(contents.DocumentNode, ChapterTree, null);
        }

        /// <summary>
        /// Entries of a sitemap (OBJECT type="text/sitemap" with Name and Local); a nested UL holds
        /// the entries below the one before it
        /// </summary>
        private EBookNavElement ReadSitemap(HtmlNode node, EBookNavElement parent, EBookNavElement last)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (child.Name == "object" && child.GetAttributeValue("type", "").Equals("text/sitemap", StringComparison.OrdinalIgnoreCase))
                {
                    Func<string, string> param = name => child.Elements("param")
                        .Where(p => p.GetAttributeValue("name", "").Equals(name, StringComparison.OrdinalIgnoreCase))
                        .Select(p => HtmlEntity.DeEntitize(p.GetAttributeValue("value", ""))).FirstOrDefault();
                    string local = param("Local");
                    string source = local == null ? null : local.Split('#')[0].Replace('\\', '/').TrimStart('/');
                    last = AddChapter(parent, param("Name"), source);
                }
                else if (child.Name == "ul")
                {
                    ReadSitemap(child, last ?? parent, null);
                }
                else
                {
                    last = ReadSitemap(child, parent, last);
                }
            }
            return last;
        }

        /// <summary>
        /// A TXT, HTM or RTF book: one chapter, the file itself
        /// </summary>
        private void ReadFile()
        {
            string title = null;
            if (_mimeType == FileType.MimeHtml)
            {
                HtmlNode node = HtmlConverter.Load(_path).DocumentNode.SelectSingleNode("//title");
                title = node == null ? null : HtmlEntity.DeEntitize(node.InnerText).Trim();
            }
            else if (_mimeType == FileType.MimeRtf)
            {
                char[] head = new char[5];
                using (StreamReader reader = new StreamReader(_path))
                {
                    reader.Read(head, 0, head.Length);
                }
                if (new string(head) != @"{\rtf")
                {
                    throw new InvalidDataException("Not an RTF file");
                }
            }
            _root = Path.GetDirectoryName(_path);
            EbookMetaData = new EBookMetaData { Title = string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(_path) : title };
            AddChapter(ChapterTree, EbookMetaData.Title, Path.GetFileName(_path));
        }

        /// <summary>
        /// Add a chapter below parent and return it; an entry without a file, or whose file is
        /// already in the tree, adds none and returns parent, which then takes its entries
        /// </summary>
        private EBookNavElement AddChapter(EBookNavElement parent, string text, string source)
        {
            if (string.IsNullOrEmpty(source) || !_sources.Add(source))
            {
                return parent;
            }
            EBookNavElement element = new EBookNavElement { Text = text, Source = source };
            parent.Child.Add(element);
            return element;
        }

        /// <summary>
        /// Unpack the container into a temporary folder kept for this file and its date, and
        /// return the folder that the chapter sources are relative to
        /// </summary>
        private string Unpack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "EType",
                (_path + File.GetLastWriteTimeUtc(_path).Ticks).GetHashCode().ToString("x8"));
            if (!Directory.Exists(folder))
            {
                string part = folder + ".part";
                if (Directory.Exists(part))
                {
                    Directory.Delete(part, true);
                }
                if (_mimeType == FileType.MimeEpub)
                {
                    ZipFile.ExtractToDirectory(_path, part);
                }
                else
                {
                    Directory.CreateDirectory(part);
                    using (SharpSevenZipExtractor chm = new SharpSevenZipExtractor(_path))
                    {
                        chm.ExtractArchive(part);
                    }
                }
                Directory.Move(part, folder);
            }
            return Path.Combine(folder, _contentDirectory);
        }
    }
}
