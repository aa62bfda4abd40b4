using System.Reflection;
using System.Windows;

namespace BookRoom2D.Windows
{
    /// <summary>
    /// The program's name and version; OK closes it.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            AssemblyName name = typeof(AboutWindow).Assembly.GetName();
            ProductText.Text = name.Name;
            VersionText.Text = "Version " + name.Version;
        }
    }
}
