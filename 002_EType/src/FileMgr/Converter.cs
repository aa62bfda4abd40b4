namespace EType.FileMgr
{
    /// <summary>
    /// Base of the converters in EType.XxtoXAML: a source in, FlowDocument XAML text out.
    /// No WPF type in its members, so that the registry loads without WPF.
    /// </summary>
    public abstract class Converter
    {
        /// <summary>
        /// Convert the text of a source to FlowDocument XAML text
        /// </summary>
        /// <param name="content">the source's text</param>
        /// <param name="basePath">folder or path inside the book that relative links start from</param>
        public abstract string ConvertToXaml(string content, string basePath);
    }
}
