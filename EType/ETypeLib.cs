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
            fileType.RegisterMimeConveter(FileType.MimeHtml, html);
            // EPUB chapters are XHTML, a type that the extension table lacks
            fileType.RegisterMimeConveter(FileType.MimeXhtml, html);
            // EPUB and CHM books are containers of HTML pages, so they are supported through it
            fileType.RegisterMimeConveter(FileType.MimeEpub, html);
            fileType.RegisterMimeConveter(FileType.MimeChm, html);
            fileType.RegisterMimeConveter(FileType.MimePlain, new TextConverter());
            fileType.RegisterMimeConveter(FileType.MimeRtf, new RtfConverter());
        }
    }
}
