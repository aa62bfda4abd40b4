using System.Windows;

namespace BookRoom2D
{
    /// <summary>
    /// The program's start
    /// </summary>
    public partial class App : Application
    {
    }
}
