using System.Text.RegularExpressions;

namespace EType.FileMgr
{
    /// <summary>
    /// Base of the converters in EType.XxtoXAML: a source in, FlowDocument XAML text out.
    /// No WPF type in its members, so that the registry loads without WPF.
    /// </summary>
    public abstract class Converter
    {
        /// <summary>
        /// Namespace of the XAML the converters write
        /// </summary>
        protected const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Characters that XML cannot hold
        /// </summary>
        private static readonly Regex InvalidXmlChars = new Regex(@"[\x00-\x08\x0B\x0C\x0E-\x1F\uFFFE\uFFFF]");

        /// <summary>
        /// Convert a source file to FlowDocument XAML text
        /// </summary>
        /// <param name="path">the source file on disk</param>
        /// <param name="rootPath">the book's folder on disk: links inside the book are made relative to it</param>
        public abstract string ConvertToXaml(string path, string rootPath);

        /// <summary>
        /// Text without the characters that XML cannot hold
        /// </summary>
        protected static string XmlText(string text)
        {
            return InvalidXmlChars.Replace(text, "");
        }
    }
}
