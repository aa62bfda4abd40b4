/*
 * Registration dialog that checks a name and key pair as the user types and stores the pair in
 * settings only when it validates. It can also open the configured purchase page.
 */
namespace BookRoom2D.Windows
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using BookRoom2D.Properties;
    using EType.License;

    public partial class RegWindow
    {
        private const string ValidLicense = "The license key is valid.";
        private const string InvalidLicense = "The license key is invalid.";

        public RegWindow()
        {
            InitializeComponent();
        }

        private void OnOrderOnline(object sender, RoutedEventArgs e)
        {
            // Opens the purchase setting through Process.Start; marking the event handled stops it
            // routing any further.
            Process.Start(Settings.Default.PurchaseLink);
            e.Handled = true;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // An invalid pair is ignored here, so the label set by OnRegInfoChanged is the only
            // feedback the user gets.
            if (LicenseCore.ComplexValidLicenseKey(this.RegNameTextBox.Text, this.RegKeyTextBox.Text))
            {
                Settings.Default.LicenseUserName = this.RegNameTextBox.Text;
                Settings.Default.LicenseKey = this.RegKeyTextBox.Text;
            }
        }

        private void OnRegInfoChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Runs on each text change it is wired to, turning the label green with the valid
            // message for a passing pair and red with the invalid message otherwise.
            if (LicenseCore.ComplexValidLicenseKey(this.RegNameTextBox.Text, this.RegKeyTextBox.Text))
            {
                this.InvalidationLabel.Content = RegWindow.ValidLicense;
                this.InvalidationLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
            else
            {
                this.InvalidationLabel.Content = RegWindow.InvalidLicense;
                this.InvalidationLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
