using System.Windows;
using System.Windows.Documents;

namespace EType.FileMgr
{
    /// <summary>
    /// Raised when a hyperlink of a document from EBook.GetDocument is clicked
    /// </summary>
    public class XamlEventHandle
    {
        /// <summary>
        /// pos is the target inside the same document for a "#name" link, else null
        /// </summary>
        public delegate void ParseLinkDelegate(Hyperlink link, TextPointer pos);

        public static event ParseLinkDelegate HyperlinkHandler;

        /// <summary>
        /// Make every hyperlink below node raise HyperlinkHandler when it is clicked
        /// </summary>
        internal static void HookHyperlinks(DependencyObject node)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                Hyperlink link = child as Hyperlink;
                if (link != null)
                {
                    link.Click += OnHyperlinkClick;
                }
                DependencyObject element = child as DependencyObject;
                if (element != null)
                {
                    HookHyperlinks(element);
                }
            }
        }

        private static void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            TextPointer pos = null;
            string uri = link.NavigateUri == null ? "" : link.NavigateUri.OriginalString;
            if (uri.StartsWith("#"))
            {
                // The names of the document's elements are its ids
                TextElement target = link.FindName(uri.Substring(1)) as TextElement;
                if (target != null)
                {
                    pos = target.ContentStart;
                }
            }
            HyperlinkHandler?.Invoke(link, pos);
        }
    }
}
