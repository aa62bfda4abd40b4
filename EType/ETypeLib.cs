using EType.FileMgr;
using EType.XxtoXAML;
using EType.XxtoXAML.HTMLtoXAML;

namespace EType
{
    public static class ETypeLib
    {
        /// <summary>
        /// Register the converters under the MIME types they read
        /// </summary>
        public static void Init()
        {
            FileType fileType = FileType.Instance;
            HtmlConverter html = new HtmlConverter();
            fileType.RegisterMimeConverter(FileType.MimeHtml, html);
            // EPUB chapters are XHTML, a type that the extension table lacks
            fileType.RegisterMimeConverter(FileType.MimeXhtml, html);
            // EPUB and CHM books are containers of HTML pages, so they are supported through it
            fileType.RegisterMimeConverter(FileType.MimeEpub, html);
            fileType.RegisterMimeConverter(FileType.MimeChm, html);
            fileType.RegisterMimeConverter(FileType.MimePlain, new TextConverter());
            fileType.RegisterMimeConverter(FileType.MimeRtf, new RtfConverter());
        }
    }
}
