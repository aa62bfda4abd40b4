/*
 * Converts one HTML or XHTML file into FlowDocument XAML text by walking the HtmlAgilityPack tree
 * and writing elements through an XmlWriter into a StringBuilder. ConvertToXaml makes a fresh
 * converter for each call to hold the writer and the state flags. Blocks handles nodes at block
 * level, gathering loose inline content into an implicit paragraph, and hands elements to Block or
 * Inline, which recurse back into Blocks and Inlines. Text, LineBreak and Image share the _trim
 * flag so that whitespace collapses across node boundaries. Links and images are resolved against
 * the file's folder and the book's root, and Start and Attribute write every element and
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using EType.FileMgr;
using HtmlAgilityPack;

namespace EType.XxtoXAML.HTMLtoXAML
{
    /// <summary>
    /// HTML and XHTML to FlowDocument XAML: blocks become Paragraph, Section, List and Table,
    /// inline formatting Span, links Hyperlink, ids names and images Image. Every attribute goes
    /// through XamlValidAttrib. Font family, size, weight and colour stay off the FlowDocument,
    /// so that the reader's options reach the text.
    /// </summary>
    public class HtmlConverter : Converter
    {
        /// <summary>
        /// Elements written as block-level XAML (Paragraph, List, Table or Section) when met among
        /// blocks; when met inside a paragraph they become a Span with line breaks around it.
        /// </summary>
        private static readonly HashSet<string> BlockTags = new HashSet<string>
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote", "ul", "ol", "dl",
            "dt", "dd", "li", "table", "section", "article", "header", "footer", "nav", "aside",
            "main", "center", "figure", "figcaption", "address", "form", "body", "html"
        };

        /// <summary>
        /// Block tags that become one Paragraph holding their content as inlines; the other
        /// BlockTags become List, Table or Section.
        /// </summary>
        private static readonly HashSet<string> ParagraphTags = new HashSet<string>
        {
            "p", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "dt", "dd", "figcaption", "address"
        };

        /// <summary>
        /// Elements dropped together with their whole subtree, whether met as a block or as an
        /// inline, and never made list items.
        /// </summary>
        private static readonly HashSet<string> SkippedTags = new HashSet<string>
        {
            "head", "title", "script", "style", "noscript", "hr", "object", "iframe", "svg", "map"
        };

        /// <summary>
        /// Collapses any run of whitespace to one space outside pre.
        /// </summary>
        private static readonly Regex Space = new Regex(@"\s+");

        /// <summary>
        /// Matches a leading URI scheme such as "http:" or "mailto:"; a src or href that matches is
        /// not resolved as a file of the book.
        /// </summary>
        private static readonly Regex Scheme = new Regex("^[a-zA-Z][a-zA-Z0-9+.-]*:");

        /// <summary>
        /// Set by ConvertToXaml for the length of one conversion.
        /// </summary>
        private XmlWriter _writer;

        /// <summary>
        /// Full path of the file being converted
        /// </summary>
        private string _file;

        /// <summary>
        /// Full path of the book's folder, without a separator at the end
        /// </summary>
        private string _root;

        /// <summary>
        /// Names already given, so a repeated id names only its first element, because a name can
        /// stand only once in a XAML document.
        /// </summary>
        private readonly HashSet<string> _names = new HashSet<string>();

        /// <summary>
        /// A paragraph opened for loose inline content is open
        /// </summary>
        private bool _paragraph;

        /// <summary>
        /// The next text starts a line or follows a space: its leading space goes
        /// </summary>
        private bool _trim;

        /// <summary>
        /// Inside a pre paragraph, text keeps its spaces and its newlines become LineBreak
        /// elements.
        /// </summary>
        private bool _pre;

        /// <summary>
        /// Inside a Hyperlink; a nested a is then written as a plain Span, so no Hyperlink ever
        /// holds another.
        /// </summary>
        private bool _link;

        public override string ConvertToXaml(string path, string rootPath)
        {
            HtmlDocument html = Load(path);
            // A new converter for each call keeps the flags and names of one file out of the next,
            // so the registered instance holds no state.
            HtmlConverter converter = new HtmlConverter
            {
                _file = Path.GetFullPath(path),
                _root = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            };
            StringBuilder xaml = new StringBuilder();
            using (converter._writer = XmlWriter.Create(xaml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                converter.Start("FlowDocument", null);
                // Tells the XAML reader to keep the single spaces that Text leaves at the ends of
                // runs.
                converter.Attribute("FlowDocument", "xml:space", "preserve");
                // A file without a body element is read from the document's own children.
                HtmlNode body = html.DocumentNode.SelectSingleNode("//body") ?? html.DocumentNode;
                converter.Blocks(body.ChildNodes);
                // Closes FlowDocument; the using then disposes the writer, flushing it into the
                // builder before ToString is called.
                converter._writer.WriteEndElement();
            }
            return xaml.ToString();
        }

        /// <summary>
        /// Read an HTML file in the encoding it declares, else UTF-8
        /// </summary>
        internal static HtmlDocument Load(string path)
        {
            // UTF-8 is used only when detection finds no encoding declared in the file.
            HtmlDocument html = new HtmlDocument { OptionDefaultStreamEncoding = Encoding.UTF8 };
            html.DetectEncodingAndLoad(path);
            return html;
        }

        /// <summary>
        /// Write nodes where blocks stand; loose inline content is gathered into paragraphs
        /// </summary>
        private void Blocks(IEnumerable<HtmlNode> nodes)
        {
            foreach (HtmlNode node in nodes)
            {
                // A Paragraph cannot hold a block, so an open implicit paragraph is closed first.
                if (node.NodeType == HtmlNodeType.Element && BlockTags.Contains(node.Name))
                {
                    EndParagraph();
                    Block(node);
                }
                else if (node.NodeType == HtmlNodeType.Element && node.Name == "img")
                {
                    EndParagraph();
                    Image(node, "BlockUIContainer");
                }
                else if (_paragraph || node.NodeType == HtmlNodeType.Element && !SkippedTags.Contains(node.Name) ||
                         node.NodeType == HtmlNodeType.Text && HtmlEntity.DeEntitize(node.InnerText).Trim().Length > 0)
                {
                    // Reached when a paragraph is already open, for any element that is not
                    // skipped, or for text with something besides whitespace, so whitespace
                    // between blocks opens no paragraph.
                    if (!_paragraph)
                    {
                        Start("Paragraph", null);
                        _paragraph = true;
                        // The first text of a new paragraph loses its leading space.
                        _trim = true;
                    }
                    Inline(node);
                }
            }
            // Closes the implicit paragraph before the caller writes its own end element.
            EndParagraph();
        }

        private void EndParagraph()
        {
            if (_paragraph)
            {
                _writer.WriteEndElement();
                _paragraph = false;
            }
        }

        private void Block(HtmlNode node)
        {
            if (ParagraphTags.Contains(node.Name))
            {
                Start("Paragraph", node);
                // Among ParagraphTags only h1 to h6 start with 'h', so headings and dt are bold.
                if (node.Name[0] == 'h' || node.Name == "dt")
                {
                    Attribute("Paragraph", "FontWeight", "Bold");
                }
                _pre = node.Name == "pre";
                _trim = true;
                Inlines(node);
                _pre = false;
                _writer.WriteEndElement();
            }
            else if (node.Name == "ul" || node.Name == "ol")
            {
                Start("List", node);
                if (node.Name == "ol")
                {
                    Attribute("List", "MarkerStyle", "Decimal");
                }
                // Each element child becomes a ListItem: an li has its children read as blocks,
                // any other element is itself the item's content, and text lying directly in the
                // list is dropped.
                foreach (HtmlNode item in node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element && !SkippedTags.Contains(n.Name)))
                {
                    Start("ListItem", item);
                    Blocks(item.Name == "li" ? (IEnumerable<HtmlNode>)item.ChildNodes : new[] { item });
                    _writer.WriteEndElement();
                }
                _writer.WriteEndElement();
            }
            else if (node.Name == "table")
            {
                Start("Table", node);
                Start("TableRowGroup", null);
                // Finds rows directly under the table or one level below, such as in thead, tbody
                // or tfoot, and puts them all in one TableRowGroup.
                foreach (HtmlNode row in node.SelectNodes("./tr|./*/tr") ?? Enumerable.Empty<HtmlNode>())
                {
                    Start("TableRow", row);
                    // Only td and th become cells; anything else in the row is dropped.
                    foreach (HtmlNode cell in row.ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
                    {
                        Start("TableCell", cell);
                        // Number returns null for a missing, non-numeric or non-positive span, and
                        // Attribute then writes nothing.
                        Attribute("TableCell", "ColumnSpan", Number(cell.GetAttributeValue("colspan", null)));
                        Attribute("TableCell", "RowSpan", Number(cell.GetAttributeValue("rowspan", null)));
                        if (cell.Name == "th")
                        {
                            Attribute("TableCell", "FontWeight", "Bold");
                        }
                        Blocks(cell.ChildNodes);
                        _writer.WriteEndElement();
                    }
                    _writer.WriteEndElement();
                }
                _writer.WriteEndElement();
                _writer.WriteEndElement();
            }
            else
            {
                // Every other block tag, such as div, section or body, becomes a Section whose
                // children are read as blocks again.
                Start("Section", node);
                Blocks(node.ChildNodes);
                _writer.WriteEndElement();
            }
        }

        private void Inlines(HtmlNode parent)
        {
            foreach (HtmlNode node in parent.ChildNodes)
            {
                Inline(node);
            }
        }

        private void Inline(HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                Text(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text));
                return;
            }
            if (node.NodeType != HtmlNodeType.Element || SkippedTags.Contains(node.Name))
            {
                return;
            }
            if (node.Name == "br")
            {
                LineBreak();
                return;
            }
            if (node.Name == "img")
            {
                Image(node, "InlineUIContainer");
                return;
            }
            // The href is read only on an a outside a link; an a without an href, or a nested one,
            // falls through to a Span below.
            string href = node.Name == "a" && !_link ? node.GetAttributeValue("href", null) : null;
            // Link returns null for an address with a scheme that Uri rejects, and the a then
            // becomes a Span as well.
            string uri = href == null ? null : Link(HtmlEntity.DeEntitize(href).Trim());
            if (uri != null)
            {
                Start("Hyperlink", node);
                Attribute("Hyperlink", "NavigateUri", uri);
                _link = true;
                Inlines(node);
                _link = false;
                _writer.WriteEndElement();
                return;
            }

            // A block inside a paragraph stands on lines of its own
            bool block = BlockTags.Contains(node.Name);
            // Example: in <p>one<div>two</div>three</p>, _trim is false after "one", so a break
            // goes before the span; after "two" it is still false, so another goes after it. A
            // block at the start of a line gets no break before it.
            if (block && !_trim)
            {
                LineBreak();
            }
            // Every remaining element becomes a Span, even one without formatting, so its id still
            // becomes a name.
            Start("Span", node);
            switch (node.Name)
            {
                case "b":
                case "strong":
                    Attribute("Span", "FontWeight", "Bold");
                    break;
                case "i":
                case "em":
                case "cite":
                case "var":
                case "dfn":
                    Attribute("Span", "FontStyle", "Italic");
                    break;
                case "u":
                case "ins":
                    Attribute("Span", "TextDecorations", "Underline");
                    break;
                case "s":
                case "strike":
                case "del":
                    Attribute("Span", "TextDecorations", "Strikethrough");
                    break;
                case "sup":
                    Attribute("Span", "BaselineAlignment", "Superscript");
                    break;
                case "sub":
                    Attribute("Span", "BaselineAlignment", "Subscript");
                    break;
            }
            Inlines(node);
            _writer.WriteEndElement();
            if (block && !_trim)
            {
                LineBreak();
            }
        }

        private void Text(string text)
        {
            text = XmlText(text);
            if (_pre)
            {
                // CRLF is folded to LF, and each line after the first is preceded by a LineBreak:
                // "a\nb" gives "a", LineBreak, "b".
                string[] lines = text.Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        LineBreak();
                    }
                    _writer.WriteString(lines[i]);
                }
                return;
            }
            text = Space.Replace(text, " ");
            // Example: "  Hello   world " becomes " Hello world " and, with _trim set, "Hello
            // world "; it ends in a space, so the next text loses its leading space.
            if (_trim)
            {
                text = text.TrimStart();
            }
            if (text.Length > 0)
            {
                _writer.WriteString(text);
                // Text left empty by trimming leaves _trim as it was.
                _trim = text.EndsWith(" ");
            }
        }

        private void LineBreak()
        {
            _writer.WriteStartElement("LineBreak", XamlNamespace);
            _writer.WriteEndElement();
            _trim = true;
        }

        /// <summary>
        /// An image whose file can be reached; others are left out
        /// </summary>
        private void Image(HtmlNode node, string container)
        {
            string src = node.GetAttributeValue("src", null);
            // A src with a scheme, such as http: or data:, gives no file; only local files that
            // exist are written, as absolute file URIs.
            string file = src == null || Scheme.IsMatch(src) ? null : FullPath(HtmlEntity.DeEntitize(src));
            if (file == null || !File.Exists(file))
            {
                return;
            }
            Start(container, null);
            Start("Image", node);
            Attribute("Image", "Source", new Uri(file).AbsoluteUri);
            Attribute("Image", "Width", Number(node.GetAttributeValue("width", null)));
            Attribute("Image", "Height", Number(node.GetAttributeValue("height", null)));
            _writer.WriteEndElement();
            _writer.WriteEndElement();
            // An image counts as content, so the text after it keeps its leading space.
            _trim = false;
        }

        /// <summary>
        /// A link as the reader follows it: "#name" inside this document, a path relative to the
        /// book's folder for another file of the book (as the chapter sources are), else as written;
        /// null for an address that is no URI
        /// </summary>
        private string Link(string href)
        {
            Uri uri;
            if (href.StartsWith("#"))
            {
                // Passed through XamlName so that it matches the Name that Start gave the target's
                // id.
                return "#" + XamlName(href.Substring(1));
            }
            if (Scheme.IsMatch(href))
            {
                return Uri.TryCreate(href, UriKind.Absolute, out uri) ? href : null;
            }
            int hash = href.IndexOf('#');
            string fragment = hash < 0 ? "" : href.Substring(hash);
            string file = FullPath(hash < 0 ? href : href.Remove(hash));
            // A link that resolves to no path or to a path outside the book's folder is kept as
            // written.
            if (file == null || !file.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return href;
            }
            // A link to this same file with a non-empty fragment becomes an in-document "#name";
            // "page.html#" has a fragment of length 1 and does not.
            if (string.Equals(file, _file, StringComparison.OrdinalIgnoreCase) && fragment.Length > 1)
            {
                return "#" + XamlName(fragment.Substring(1));
            }
            // Example: with root C:\b and file C:\b\html\ch1.html, "../text/ch2.html#s1" resolves
            // to C:\b\text\ch2.html and gives "text/ch2.html#s1".
            return file.Substring(_root.Length + 1).Replace(Path.DirectorySeparatorChar, '/') + fragment;
        }

        /// <summary>
        /// Full path of a file that a link of this document names, or null when it names none
        /// </summary>
        private string FullPath(string href)
        {
            try
            {
                // The query is cut off and percent escapes are decoded before the path is resolved
                // from the folder of the file being converted.
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_file), Uri.UnescapeDataString(href.Split('?')[0])));
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Start an element; the id of the HTML node (or the name of an anchor) becomes its name
        /// </summary>
        private void Start(string element, HtmlNode node)
        {
            _writer.WriteStartElement(element, XamlNamespace);
            // The id is taken first; the name attribute counts only on an a.
            string id = node == null ? null : node.GetAttributeValue("id", null) ?? (node.Name == "a" ? node.GetAttributeValue("name", null) : null);
            // Uniqueness is checked on the converted name: "a b" and "a-b" both give "a_b", so the
            // second one gets no Name.
            if (!string.IsNullOrEmpty(id) && _names.Add(XamlName(id)))
            {
                Attribute(element, "Name", XamlName(id));
            }
        }

        private void Attribute(string element, string name, string value)
        {
            if (value == null || !XamlValidAttrib.Instance.CheckXamlAttribValid(element, name))
            {
                return;
            }
            if (name == "xml:space")
            {
                // The xml prefix maps to the reserved XML namespace, which xml:space needs.
                _writer.WriteAttributeString("xml", "space", null, value);
            }
            else
            {
                // Every other attribute is written without a namespace, as a XAML property.
                _writer.WriteAttributeString(name, value);
            }
        }

        /// <summary>
        /// An id made a valid XAML name
        /// </summary>
        private static string XamlName(string id)
        {
            // Each non-word character becomes an underscore, and a name that does not start with a
            // letter or underscore gets one in front: "1-intro" gives "_1_intro", and "" gives
            // "_".
            string name = Regex.Replace(id, @"[^\w]", "_");
            return name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') ? name : "_" + name;
        }

        /// <summary>
        /// A whole number of an HTML attribute, else null
        /// </summary>
        private static string Number(string value)
        {
            int number;
            // "3" gives "3"; null, "0", "-2" and "50%" give null.
            return int.TryParse(value, out number) && number > 0 ? number.ToString() : null;
        }
    }
}
