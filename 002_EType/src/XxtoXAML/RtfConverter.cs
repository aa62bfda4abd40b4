using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using EType.FileMgr;

namespace EType.XxtoXAML
{
    /// <summary>
    /// RTF to FlowDocument XAML: WPF reads RTF itself
    /// </summary>
    public class RtfConverter : Converter
    {
        public override string ConvertToXaml(string path, string rootPath)
        {
            return RtfToXaml(path);
        }

        /// <summary>
        /// The WPF step: RTF loaded into a FlowDocument, written out as XAML
        /// </summary>
        private static string RtfToXaml(string path)
        {
            FlowDocument document = new FlowDocument();
            using (FileStream stream = File.OpenRead(path))
            {
                new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
            }
            return XamlWriter.Save(document);
        }
    }
}
