/*
 * Splash window whose constructor loads its XAML and shows any load exception in an
 * ExceptionDialog instead of passing it on.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows;
using BookRoom.Windows;


namespace BookRoom2D.Windows
{
    public partial class SplashWindow
    {
        public SplashWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ExceptionDialog.Show(ex);
            }
        }
    }
}
