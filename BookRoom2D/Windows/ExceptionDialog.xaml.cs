using System;
using System.Text;
using System.Windows;
using EType.ErrorTrace;

namespace BookRoom.Windows
{
    /// <summary>
    /// Shows an error: its message, and in the details the exception with what EType traced
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        public ExceptionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the exception in a modal dialog over the main window once that is loaded. The
        /// details hold the exception, then the EType exceptions ExceptionTrace holds, newest
        /// first; they are popped, so each is shown once.
        /// </summary>
        public static void Show(Exception exception)
        {
            StringBuilder details = new StringBuilder(exception.ToString());
            ExceptionTrace trace = ExceptionTrace.Instance;
            while (trace.Count > 0)
            {
                ETypeException traced = trace.Pop();
                if (traced != null && traced != exception)
                {
                    details.AppendLine().AppendLine().Append(traced);
                }
            }

            ExceptionDialog dialog = new ExceptionDialog();
            dialog.MessageText.Text = exception.Message;
            dialog.DetailsText.Text = details.ToString();
            // A window can own others only once it has been shown; while the splash is being
            // made it is the application's main window and not yet shown.
            Window owner = Application.Current.MainWindow;
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }
            dialog.ShowDialog();
        }
    }
}
