/*
 * Checks FileType's mapping from extensions to MIME types and its converter registry on the shared
 * FileType.Instance. The registry tests register a do-nothing converter for XPS, then register
 * null for it again in finally so that later tests find XPS unsupported.
 */
using EType.FileMgr;
using Xunit;

namespace EType.Tests
{
    public class FileTypeTests
    {
        /// <summary>
        /// Its output is never read; the tests compare converters only by identity.
        /// </summary>
        private class StubConverter : Converter
        {
            public override string ConvertToXaml(string path, string rootPath) => "";
        }

        private readonly FileType _fileType = FileType.Instance;

        /// <summary>
        /// These cases show that the lookup ignores case and accepts a missing dot or extra dots.
        /// Unknown or empty extensions give MimeOther.
        /// </summary>
        [Theory]
        [InlineData(".JPG", FileType.MimeJpeg)]
        [InlineData("..png", FileType.MimePng)]
        [InlineData("htm", FileType.MimeHtml)]
        [InlineData(".txt", FileType.MimePlain)]
        [InlineData(".rtf", FileType.MimeRtf)]
        [InlineData(".epub", FileType.MimeEpub)]
        [InlineData(".chm", FileType.MimeChm)]
        [InlineData(".pdf", FileType.MimeOther)]
        [InlineData("", FileType.MimeOther)]
        public void GetMimeTypeFromExtension_MapsExtensions(string extension, string mimeType)
        {
            Assert.Equal(mimeType, FileType.GetMimeTypeFromExtension(extension));
        }

        [Fact]
        public void Converter_FoundOnlyForTheTypeItIsRegisteredFor()
        {
            StubConverter converter = new StubConverter();
            try
            {
                _fileType.RegisterMimeConverter(FileType.MimeXps, converter);

                // The converter is found by the extension in upper case and by the extension
                // without its dot. TIFF has no converter and is reported unsupported.
                Assert.Same(converter, _fileType.GetConverterFromExtension(".XPS"));
                Assert.True(_fileType.IsFileSupport("xps"));
                Assert.Null(_fileType.GetConverterFromMimeType(FileType.MimeTiff));
                Assert.False(_fileType.IsFileSupport(".tif"));
            }
            finally
            {
                _fileType.RegisterMimeConverter(FileType.MimeXps, null);
            }
            // Registering null removed the converter, so the extension is now reported
            // unsupported.
            Assert.False(_fileType.IsFileSupport(".xps"));
        }

        [Fact]
        public void RegisterMimeConverter_LaterReplacesEarlier()
        {
            StubConverter earlier = new StubConverter(), later = new StubConverter();
            try
            {
                _fileType.RegisterMimeConverter(FileType.MimeXps, earlier);
                // The second registration for the same type replaces the first rather than
                // failing.
                _fileType.RegisterMimeConverter(FileType.MimeXps, later);

                Assert.Same(later, _fileType.GetConverterFromMimeType(FileType.MimeXps));
            }
            finally
            {
                _fileType.RegisterMimeConverter(FileType.MimeXps, null);
            }
        }
    }
}
