using System.Windows;
using System.Windows.Controls;

namespace BookRoomLib.Windows.Splash
{
    /// <summary>
    /// Shows one splash window at a time while the program starts, opens a book or closes
    /// </summary>
    public static class Splasher
    {
        private static Window _splash;

        /// <summary>
        /// The window that ShowSplash shows and CloseSplash closes
        /// </summary>
        public static Window Splash
        {
            set { _splash = value; }
        }

        /// <summary>
        /// Shows the text on the splash where it has a LoadingMessage label, and lets the splash
        /// repaint; a splash without that label (LoadingWindow) shows only its progress.
        /// </summary>
        public static string Message
        {
            set
            {
                if (_splash == null)
                {
                    return;
                }
                ContentControl label = _splash.FindName("LoadingMessage") as ContentControl;
                if (label != null)
                {
                    label.Content = value;
                    DispatcherHelper.DoEvents();
                }
            }
        }

        public static void ShowSplash()
        {
            if (_splash != null)
            {
                _splash.Show();
            }
        }

        /// <summary>
        /// Closes the splash and forgets it, so later messages go nowhere.
        /// </summary>
        public static void CloseSplash()
        {
            if (_splash != null)
            {
                _splash.Close();
                _splash = null;
            }
        }
    }
}
