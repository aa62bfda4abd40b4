using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using EType.FileMgr;

namespace EType.XxtoXAML
{
    /// <summary>
    /// Plain text to FlowDocument XAML: blank lines part the paragraphs, a line break inside a
    /// paragraph stays a LineBreak, spaces are kept
    /// </summary>
    public class TextConverter : Converter
    {
        public override string ConvertToXaml(string path, string rootPath)
        {
            byte[] bytes = File.ReadAllBytes(path);
            string text;
            try
            {
                // UTF-8 (or the encoding of a byte order mark) when the bytes are valid for it
                text = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true).ReadToEnd();
            }
            catch (DecoderFallbackException)
            {
                // else the system's code page, as text editors save it
                text = Encoding.Default.GetString(bytes);
            }
            text = XmlText(text.Replace("\r\n", "\n").Replace('\r', '\n'));

            StringBuilder xaml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xaml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("FlowDocument", XamlNamespace);
                writer.WriteAttributeString("xml", "space", null, "preserve");
                foreach (string paragraph in Regex.Split(text, @"\n(?:[ \t]*\n)+"))
                {
                    if (paragraph.Trim().Length == 0)
                    {
                        continue;
                    }
                    writer.WriteStartElement("Paragraph", XamlNamespace);
                    string[] lines = paragraph.TrimEnd('\n').Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (i > 0)
                        {
                            writer.WriteStartElement("LineBreak", XamlNamespace);
                            writer.WriteEndElement();
                        }
                        writer.WriteString(lines[i]);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return xaml.ToString();
        }
    }
}
