using System;
using System.Windows.Documents;

namespace EType.FileMgr
{
    /// <summary>
    /// An opened e-book: its chapter tree, its metadata and the documents of its chapters
    /// </summary>
    public class EBook
    {
        // SKELETON: the EType helper replaces this file
        public static EBook Create(string path) { throw new NotImplementedException(); }

        public EBookNavElement ChapterTree { get; protected set; }

        public EBookMetaData EbookMetaData { get; protected set; }

        public FlowDocument GetDocument(string source) { throw new NotImplementedException(); }
    }
}
