/*
 * A Window subclass whose parameterless constructor only calls the base Window constructor.
 */
using System.Windows;
using System.Windows.Controls;


namespace BookRoom2D.Common
{
    public class DialogWindow : Window
    {
        public DialogWindow()
            : base()
        {
        }
    }
}
