/*
 * Progress window whose bar starts at 10 on load and is then moved by SetProgress.
 */
namespace BookRoom2D.Windows
{
    using System;
    using System.Windows;

    public partial class LoadingWindow
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.progressBar1.Value = 10.0;
        }

        public void SetProgress(double prog)
        {
            // Invoke marshals the update synchronously to the UI thread, so worker threads can
            // call this method and wait until the bar has changed.
            this.progressBar1.Dispatcher.Invoke((Action)(() => this.progressBar1.Value = prog), System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
