using System.Windows;
using System.Windows.Input;
using BookRoom2D.Controls.ContentsTree;

namespace BookRoom2D.Windows
{
    /// <summary>
    /// The contents of a book as a tree. A jump to a chapter (double click or the Jump menu)
    /// closes the dialog with a true DialogResult and leaves the chapter in ChapterPath.
    /// </summary>
    public partial class ContentsWindow : Window
    {
        public ContentsWindow(string bookPath)
        {
            InitializeComponent();
            // Every ContentsTreeControl makes a new JumpCommand, so it is bound once the control
            // is built.
            CommandBindings.Add(new CommandBinding(ContentsTreeControl.JumpCommand, JumpCommandExecuted));
            contentsTree.Load(bookPath);
        }

        public string ChapterPath
        {
            get { return contentsTree.ChapterPath; }
        }

        /// <summary>
        /// A node without a source (such as the book's root) is no chapter, and the dialog stays.
        /// </summary>
        private void JumpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ChapterPath))
                DialogResult = true;
        }
    }
}
