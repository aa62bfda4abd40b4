using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace BookRoom2D.Common
{
    /// <summary>
    /// The recently read files, newest first and each once. The list is kept in a file in the
    /// application folder, so it survives a restart.
    /// </summary>
    public class RecentFileList
    {
        /// <summary>
        /// Inserting more files than this drops the oldest.
        /// </summary>
        private const int MaxFiles = 10;

        private const string ListFile = "recentfiles.txt";

        /// <summary>
        /// Opens a recently read file; the parameter is its path.
        /// </summary>
        public static RoutedCommand FileSelected = new RoutedCommand();

        private readonly List<string> _files = new List<string>();

        /// <summary>
        /// Reads the list saved by an earlier run, if there is one.
        /// </summary>
        public RecentFileList()
        {
            if (File.Exists(ListPath))
            {
                foreach (string line in File.ReadAllLines(ListPath))
                {
                    if (line.Length > 0 && _files.Count < MaxFiles)
                    {
                        _files.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// A copy, so a caller may remove files while it walks the list.
        /// </summary>
        public IEnumerable<string> RecentFiles
        {
            get { return _files.ToArray(); }
        }

        /// <summary>
        /// Puts the file first; an earlier entry of the same path is dropped.
        /// </summary>
        public void InsertFile(string path)
        {
            RemovePath(path);
            _files.Insert(0, path);
            if (_files.Count > MaxFiles)
            {
                _files.RemoveRange(MaxFiles, _files.Count - MaxFiles);
            }
            Save();
        }

        public void RemoveFile(string path)
        {
            RemovePath(path);
            Save();
        }

        /// <summary>
        /// Paths are compared as Windows does, without regard to case.
        /// </summary>
        private void RemovePath(string path)
        {
            _files.RemoveAll(file => string.Equals(file, path, StringComparison.OrdinalIgnoreCase));
        }

        private void Save()
        {
            File.WriteAllLines(ListPath, _files);
        }

        private static string ListPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ListFile); }
        }

        /// <summary>
        /// A click on a recent file's menu entry.
        /// </summary>
        public class MenuClickEventArgs : EventArgs
        {
            public MenuClickEventArgs(string filepath)
            {
                Filepath = filepath;
            }

            public string Filepath { get; private set; }
        }
    }
}
