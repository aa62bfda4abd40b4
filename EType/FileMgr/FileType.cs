/*
 * Maps file extensions to MIME type strings and looks up conversion handlers registered per MIME
 * type. A lookup by extension first normalizes the extension and turns it into a MIME type through
 * a fixed switch. It then reads that type from a table of registered converters. Each FileType
 * object holds its own table, and Instance hands out one shared object, so converters must be
 * registered on that same object before lookups through it can return anything but null.
 */
using System.Collections;

namespace EType.FileMgr
{
    public class FileType
    {
        // Image types
        public const string MimeJpeg = "image/jpeg";
        public const string MimeTiff = "image/tiff";
        public const string MimeGif = "image/gif";
        public const string MimePng = "image/png";
        public const string MimeBmp = "image/bmp";
        // Text types
        public const string MimeHtml = "text/html";
        public const string MimeCss = "text/css";
        public const string MimePlain = "text/plain";
        // Application types
        public const string MimeZip = "application/zip";
        public const string MimeManifest = "application/manifest";
        public const string MimeXaml = "application/xaml+xml";
        public const string MimeApplication = "application/x-ms-application";
        public const string MimeXps = "application/vnd.ms-xpsdocument";
        public const string MimeXbap = "application/x-ms-xbap";
        public const string MimeOther = "application/octet-stream";
        public const string MimeRtf = "application/rtf";
        // Book containers, and the content type of EPUB chapters
        public const string MimeEpub = "application/epub+zip";
        public const string MimeChm = "application/vnd.ms-htmlhelp";
        public const string MimeXhtml = "application/xhtml+xml";

        private static FileType _instance;

        public static FileType Instance
        {
            // The object is created on the first read of Instance, and every later read returns
            // that same object and its registered converters.
            get { return _instance ?? (_instance = new FileType()); }
        }

        // file extension -> MIME Type
        public static string GetMimeTypeFromExtension(string extension)
        {
            // Leading dots are stripped and the text is lowercased, so ".JPG", "jpg" and "..jpg"
            // all reach the "jpg" case. A null extension throws here.
            var ext = extension.TrimStart('.').ToLower();
            string mime;
            switch (ext)
            {
                case "jpg":
                case "jpeg":
                case "jpe":
                case "jfif":
                case "exif":
                    mime = MimeJpeg;
                    break;
                case "tiff":
                case "tif":
                    mime = MimeTiff;
                    break;
                case "gif":
                    mime = MimeGif;
                    break;
                case "png":
                    mime = MimePng;
                    break;
                case "bmp":
                case "dib":
                case "rle":
                    mime = MimeBmp;
                    break;
                case "html":
                case "htm":
                case "shtml":
                    mime = MimeHtml;
                    break;
                case "css":
                    mime = MimeCss;
                    break;
                case "txt":
                case "text":
                    mime = MimePlain;
                    break;
                case "zip":
                    mime = MimeZip;
                    break;
                case "manifest":
                    mime = MimeManifest;
                    break;
                case "xaml":
                    mime = MimeXaml;
                    break;
                case "application":
                    mime = MimeApplication;
                    break;
                case "xps":
                    mime = MimeXps;
                    break;
                case "xbap":
                    mime = MimeXbap;
                    break;
                case "rtf":
                    mime = MimeRtf;
                    break;
                case "epub":
                    mime = MimeEpub;
                    break;
                case "chm":
                    mime = MimeChm;
                    break;
                // Every unlisted extension lands on octet-stream, so a converter registered under
                // MimeOther would be returned for all unknown extensions.
                default:
                    mime = MimeOther;
                    break;
            }

            return mime;
        }

        public Converter GetConverterFromExtension(string extension)
        {
            // The lookup is a chain: for example "Png" becomes "png", then "image/png", and the
            // result is whatever converter is registered for "image/png".
            return GetConverterFromMimeType(GetMimeTypeFromExtension(extension));
        }

        public bool IsFileSupport(string extension)
        {
            // This is true only when a converter is registered for the mapped type. Types the
            // switch never yields, such as MimeXhtml, cannot make it true.
            return GetConverterFromMimeType(GetMimeTypeFromExtension(extension)) != null;
        }

        // Key: MIME Type, Value: Converter
        private readonly Hashtable _converters = new Hashtable();

        public Converter GetConverterFromMimeType(string mimeType)
        {
            // A missing key gives null, and the as cast also gives null for any stored value that
            // is not a Converter. Keys match by exact, case-sensitive string.
            return _converters[mimeType] as Converter;
        }

        public void RegisterMimeConverter(string mimeType, Converter converter)
        {
            // Registering the same MIME type again replaces the earlier converter, and registering
            // null makes later lookups for that type return null.
            _converters[mimeType] = converter;
        }
    }
}
