using System.Windows;
using BookRoom2D.Properties;
using BookRoom2D.Windows;
using BookRoomLib.Windows.Splash;

namespace BookRoom2D
{
    /// <summary>
    /// The program's start
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shows the splash, then the main window, whose constructor writes its progress on the
        /// splash and whose OnLoaded closes it. The splash is the first window, so it became the
        /// main window: the real one takes its place before it is shown, else closing the splash
        /// would end the program.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Splasher.Splash = new SplashWindow();
            Splasher.ShowSplash();
            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// Nothing else saves the settings: the trial's start date, the licence and the options
        /// are kept for the next start here.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Settings.Default.Save();
            base.OnExit(e);
        }
    }
}
