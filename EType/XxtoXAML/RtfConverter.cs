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
        /// <summary>
        /// RTF loaded into a FlowDocument, written out as XAML
        /// </summary>
        public override string ConvertToXaml(string path, string rootPath)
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
