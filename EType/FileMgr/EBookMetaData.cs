namespace EType.FileMgr
{
    /// <summary>
    /// A book's title and author
    /// </summary>
    public class EBookMetaData
    {
        public string Title = "";

        public string Creator = "";
    }
}
