/*
 * Tests EBook.Create on three kinds of input: an EPUB written into the test folder, single text or
 * HTML files, and files that are missing, of an unsupported type or corrupt. Each success case
 * checks the metadata and the chapter tree, which Tree flattens to one string so a whole tree is
 * compared in a single assertion. The failure cases check that the thrown exception is the one the
 * shared ExceptionTrace gives back on its next Pop.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EType.ErrorTrace;
using EType.FileMgr;
using Xunit;

namespace EType.Tests
{
    public class EBookTests : TestFolder
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so ETypeLib.Init runs before
        /// every test here.
        /// </summary>
        public EBookTests()
        {
            ETypeLib.Init();
        }

        /// <summary>
        /// Each child becomes Text=Source, followed by its own children in brackets or by a
        /// semicolon when it has none. For example, a child One holding Two, followed by a leaf
        /// Three, gives One=Text/ch1.xhtml[Two=Text/ch2.xhtml;]Three=Text/ch3.xhtml;.
        /// </summary>
        private static string Tree(EBookNavElement node)
        {
            return string.Concat(node.Child.Select(c => c.Text + "=" + c.Source + (c.Child.Count > 0 ? "[" + Tree(c) + "]" : ";")));
        }

        /// <summary>
        /// Writes a minimal EPUB 2 zip: container.xml points at OEBPS/content.opf, whose manifest
        /// lists the NCX and three chapters in spine order. The toc.ncx nests One A and Two under
        /// One, with Three after it.
        /// </summary>
        private string WriteEpub()
        {
            string path = Path.Combine(Folder, "nested.epub");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Add(string name, string text)
                {
                    // Disposing the writer closes the entry's stream before the next entry is
                    // created.
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(text);
                    }
                }
                // inner holds the nested navPoints, so the nesting in the NCX follows how the
                // calls to Point are nested.
                string Point(string id, string text, string src, string inner = "") =>
                    $"<navPoint id='{id}'><navLabel><text>{text}</text></navLabel><content src='{src}'/>{inner}</navPoint>";

                Add("mimetype", "application/epub+zip");
                Add("META-INF/container.xml", "<container version='1.0' xmlns='urn:oasis:names:tc:opendocument:xmlns:container'>" +
                    "<rootfiles><rootfile full-path='OEBPS/content.opf' media-type='application/oebps-package+xml'/></rootfiles></container>");
                Add("OEBPS/content.opf", "<package xmlns='http://www.idpf.org/2007/opf' version='2.0' unique-identifier='id'>" +
                    "<metadata xmlns:dc='http://purl.org/dc/elements/1.1/'><dc:title>Nested Book</dc:title><dc:creator>Ann Author</dc:creator>" +
                    "<dc:identifier id='id'>b1</dc:identifier><dc:language>en</dc:language></metadata><manifest>" +
                    "<item id='ncx' href='toc.ncx' media-type='application/x-dtbncx+xml'/>" +
                    string.Concat(new[] { 1, 2, 3 }.Select(i => $"<item id='c{i}' href='Text/ch{i}.xhtml' media-type='application/xhtml+xml'/>")) +
                    "</manifest><spine toc='ncx'><itemref idref='c1'/><itemref idref='c2'/><itemref idref='c3'/></spine></package>");
                // One A points into ch1.xhtml with a fragment, the same file as One. That is why
                // the expected tree leaves it out while keeping Two under One.
                Add("OEBPS/toc.ncx", "<ncx xmlns='http://www.daisy.org/z3986/2005/ncx/' version='2005-1'><head/><docTitle><text>Nested Book</text></docTitle><navMap>" +
                    Point("n1", "One", "Text/ch1.xhtml", Point("n2", "One A", "Text/ch1.xhtml#a") + Point("n3", "Two", "Text/ch2.xhtml")) +
                    Point("n4", "Three", "Text/ch3.xhtml") + "</navMap></ncx>");
                for (int i = 1; i <= 3; i++)
                {
                    Add($"OEBPS/Text/ch{i}.xhtml", $"<html xmlns='http://www.w3.org/1999/xhtml'><head><title>{i}</title></head><body><p id='a'>{i}</p></body></html>");
                }
            }
            return path;
        }

        [Fact]
        public void Create_Epub_ReadsMetadataAndNestedContents()
        {
            EBook book = EBook.Create(WriteEpub());

            Assert.Equal("Nested Book", book.EbookMetaData.Title);
            Assert.Equal("Ann Author", book.EbookMetaData.Creator);
            // Sources are relative to the package's folder; a file stands in the tree once
            Assert.Equal("One=Text/ch1.xhtml[Two=Text/ch2.xhtml;]Three=Text/ch3.xhtml;", Tree(book.ChapterTree));
        }

        [Theory]
        [InlineData("book.txt", "Some text", "book")]
        [InlineData("page.htm", "<html><head><title> A &amp; B </title></head><body>x</body></html>", "A & B")]
        [InlineData("bare.htm", "<p>x</p>", "bare")]
        public void Create_SingleFile_IsOneChapter(string name, string content, string title)
        {
            File.WriteAllText(Path.Combine(Folder, name), content);

            EBook book = EBook.Create(Path.Combine(Folder, name));

            // The title is the HTML title when there is one, trimmed and with its entity decoded.
            // Otherwise it is the file name without its extension, as for book.txt and bare.htm.
            Assert.Equal(title, book.EbookMetaData.Title);
            Assert.Equal("", book.EbookMetaData.Creator);
            // A single file becomes one chapter whose source is the bare file name.
            Assert.Equal(title + "=" + name + ";", Tree(book.ChapterTree));
        }

        [Theory]
        [InlineData("missing.txt", null)]
        [InlineData("book.pdf", "%PDF-1.4")]
        [InlineData("bad.epub", "not a zip")]
        [InlineData("bad.rtf", "not rtf")]
        public void Create_MissingUnsupportedOrCorrupt_ThrowsTracedETypeException(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            // A null content leaves the file missing.
            if (content != null)
            {
                File.WriteAllText(path, content);
            }
            // The trace is shared by all tests, so it is emptied first. Then Pop can only return
            // the thrown exception if this call pushed it.
            ExceptionTrace.Instance.Reset();

            ETypeException exception = Assert.Throws<ETypeException>(() => EBook.Create(path));

            Assert.Same(exception, ExceptionTrace.Instance.Pop());
        }
    }
}
