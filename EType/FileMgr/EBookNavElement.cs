using System.Collections.Generic;

namespace EType.FileMgr
{
    /// <summary>
    /// A node of a book's chapter tree
    /// </summary>
    public class EBookNavElement
    {
        public List<EBookNavElement> Child = new List<EBookNavElement>();

        public string Source;

        public string Text { get; set; }
    }
}
