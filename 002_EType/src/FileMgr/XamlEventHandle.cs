using System.Windows.Documents;

namespace EType.FileMgr
{
    /// <summary>
    /// Raised when a hyperlink of a document from EBook.GetDocument is clicked
    /// </summary>
    public class XamlEventHandle
    {
        public delegate void ParseLinkDelegate(Hyperlink link, TextPointer pos);

        public static event ParseLinkDelegate HyperlinkHandler;
    }
}
