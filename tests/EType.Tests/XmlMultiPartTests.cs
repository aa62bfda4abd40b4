/*
 * Checks that XmlMultiPart keeps named parts in one file across closing and reopening. It also
 * checks that writing an existing name replaces that part and that FileMode.Create empties the
 * file. Content that is not a profile must throw an ETypeException that ExceptionTrace also
 * records. The helpers dispose each ItemStream before the profile is closed.
 */
using System.IO;
using System.Text;
using EType.ErrorTrace;
using EType.XmlMultiStream;
using Xunit;

namespace EType.Tests
{
    public class XmlMultiPartTests : TestFolder
    {
        private static void Write(XmlMultiPart profile, string name, string text)
        {
            using (ItemStream stream = profile.CreateStream(name))
            {
                // The bytes are UTF-8, which matches the StreamReader default that Read uses.
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static string Read(XmlMultiPart profile, string name)
        {
            using (StreamReader reader = new StreamReader(profile.GetStream(name)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void Parts_ReadBackAfterReopening_InANewFolder()
        {
            // The "Reading" subfolder does not exist yet, so OpenOrCreate has to create it.
            string path = Path.Combine(Folder, "Reading", "book.epub.xml");
            XmlMultiPart profile = XmlMultiPart.Open(path, FileMode.OpenOrCreate);
            Write(profile, "Text/ch1.xhtml", "<Annotations/>");
            // The "<" and "&" check that part content is stored as text and not parsed as markup.
            Write(profile, "mark", "second <part> & more");
            profile.Close();

            XmlMultiPart reopened = XmlMultiPart.Open(path, FileMode.OpenOrCreate);

            // The part names come back in the order they were written.
            Assert.Equal(new[] { "Text/ch1.xhtml", "mark" }, reopened.GetPartNames());
            Assert.Equal("<Annotations/>", Read(reopened, "Text/ch1.xhtml"));
            Assert.Equal("second <part> & more", Read(reopened, "mark"));
        }

        [Fact]
        public void CreateStream_ReplacesAPart()
        {
            string path = Path.Combine(Folder, "book.xml");
            XmlMultiPart profile = XmlMultiPart.Open(path, FileMode.Create);
            Write(profile, "part", "old and longer");
            profile.Close();
            profile = XmlMultiPart.Open(path, FileMode.Open);
            // The new text is shorter than the old, so any bytes left over from the old text would
            // show up in the read.
            Write(profile, "part", "new");
            profile.Close();

            XmlMultiPart reopened = XmlMultiPart.Open(path, FileMode.Open);

            Assert.Equal(new[] { "part" }, reopened.GetPartNames());
            Assert.Equal("new", Read(reopened, "part"));
        }

        [Fact]
        public void Open_Create_StartsEmpty()
        {
            string path = Path.Combine(Folder, "book.xml");
            XmlMultiPart profile = XmlMultiPart.Open(path, FileMode.Create);
            Write(profile, "part", "text");
            profile.Close();

            // Create on an existing profile discards its parts.
            XmlMultiPart.Open(path, FileMode.Create).Close();

            Assert.Empty(XmlMultiPart.Open(path, FileMode.OpenOrCreate).GetPartNames());
        }

        [Theory]
        [InlineData("not xml at all")]
        [InlineData("<html><body/></html>")]
        public void Open_NotAProfile_ThrowsTracedETypeException(string content)
        {
            string path = Path.Combine(Folder, "book.xml");
            File.WriteAllText(path, content);
            // ExceptionTrace is a singleton shared by all tests, so earlier entries are cleared
            // first.
            ExceptionTrace.Instance.Reset();

            ETypeException exception = Assert.Throws<ETypeException>(() => XmlMultiPart.Open(path, FileMode.OpenOrCreate));

            // This proves that Open records the very exception it throws.
            Assert.Same(exception, ExceptionTrace.Instance.Pop());
        }
    }
}
