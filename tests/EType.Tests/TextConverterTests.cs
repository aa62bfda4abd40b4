/*
 * Checks that TextConverter turns a plain text file into a WPF FlowDocument that keeps whitespace
 * and splits paragraphs at blank lines.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EType.XxtoXAML;
using Xunit;

namespace EType.Tests
{
    public class TextConverterTests : TestFolder
    {
        [Fact]
        public void ConvertToXaml_BlankLinesPartParagraphs()
        {
            string path = Path.Combine(Folder, "text.txt");
            // The input mixes CRLF and LF endings, leading spaces, a whitespace-only line, an
            // empty line and markup characters.
            File.WriteAllText(path, "  One\r\ntwo\r\n \r\n\r\nThree & <four>\n");

            XElement root = XElement.Parse(new TextConverter().ConvertToXaml(path, Folder));

            XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            Assert.Equal(ns + "FlowDocument", root.Name);
            Assert.Equal("preserve", (string)root.Attribute(XNamespace.Xml + "space"));
            // Text nodes are kept and any other node becomes "|". So "  One|two" means the leading
            // spaces survive and two lines share one paragraph. The whitespace-only and empty
            // lines together make a single break, and "&" and "<four>" come back as plain text.
            Assert.Equal(new[] { "  One|two", "Three & <four>" },
                root.Elements(ns + "Paragraph").Select(p => string.Concat(p.Nodes().Select(n => n is XText t ? t.Value : "|"))));
        }
    }
}
