/*
 * A draggable modal message dialog with Caption, Message and Button dependency properties and
 * static Show overloads shaped like MessageBox.Show. Each overload builds a window, sets its owner
 * to the given window or Application.Current.MainWindow, blocks on ShowDialog and maps the bool?
 * result. True becomes OK, or Yes for the overloads that take a button choice; anything else
 * becomes None or No. The OK button sets DialogResult to true, which closes the window. The cancel
 * button starts collapsed and is made visible only by the overloads given a button other than OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BookRoom2D.Windows
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : Window
    {
        #region Caption

        /// <summary>
        /// If Caption is never set it reads "Warning"; no change callback is registered.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(MessageWindow),
                                        new FrameworkPropertyMetadata("Warning", null));

        #endregion

        #region Message

        /// <summary>
        /// If Message is never set it reads as the empty string.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(MessageWindow),
                                        new FrameworkPropertyMetadata("", null));
        #endregion

        #region Button

        /// <summary>
        /// Defaults to OK. The shown code sets btnCancel's visibility directly in the Show
        /// overloads rather than from this property.
        /// </summary>
        public static readonly DependencyProperty ButtonProperty =
            DependencyProperty.Register("Button", typeof(MessageBoxButton), typeof(MessageWindow),
                                        new FrameworkPropertyMetadata(MessageBoxButton.OK, null));

        #endregion

        public MessageWindow()
        {
            // Must run before btnCancel is touched, because the loaded markup creates that field.
            InitializeComponent();
            // ボタンにCancelつけないあなた
            btnCancel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the user move the borderless-style dialog by pressing the left button on the
        /// element wired to this handler.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// MessageBoxButton.
        /// </summary>
        public MessageBoxButton Button
        {
            get { return (MessageBoxButton)GetValue(ButtonProperty); }
            set { SetValue(ButtonProperty, value); }
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and makes ShowDialog
        /// return true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// MessageWindowを生成し表示します。
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(Window owner, string message)
        {
            MessageWindow window = new MessageWindow() { Owner = owner, Message = message };
            // ShowDialog blocks until the window closes. Closing without the OK button leaves the
            // result false, which maps to None.
            bool? result = window.ShowDialog();
            if (result.Value)
            {
                return MessageBoxResult.OK;
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// MessageWindowを生成し表示します。
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message)
        {
            // Application.Current.MainWindowを取得しOwnerに設定する
            MessageWindow window = new MessageWindow()
            { Owner = Application.Current.MainWindow, Message = message };

            // The owner is whatever Application.Current.MainWindow is at call time.
            bool? result = window.ShowDialog();
            if (result.Value)
            {
                return MessageBoxResult.OK;
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// MessageWindowを生成し表示します。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message, string caption)
        {
            MessageWindow window = new MessageWindow()
            { Owner = Application.Current.MainWindow, Message = message, Caption = caption };

            bool? result = window.ShowDialog();
            if (result.Value)
            {
                return MessageBoxResult.OK;
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// MessageWindowを生成し表示します。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="caption"></param>
        /// <param name="button"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button)
        {
            // The nested initializer btnCancel = { ... } sets Visibility on the button instance
            // the constructor already created. YesNo, for example, makes it Visible, while OK
            // keeps it Collapsed.
            MessageWindow window = new MessageWindow()
            {
                Owner = Application.Current.MainWindow,
                Message = message,
                Caption = caption,
                Button = button,
                btnCancel = { Visibility = button == MessageBoxButton.OK ? Visibility.Collapsed : Visibility.Visible }
            };

            bool? result = window.ShowDialog();
            if (result.Value)
            {
                // The mapping ignores the button choice. With OKCancel, pressing OK still returns
                // Yes, and any other close returns No.
                return MessageBoxResult.Yes;
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// MessageWindowを生成し表示します。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="caption"></param>
        /// <param name="button"></param>
        /// <param name="image"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message, string caption,
                                            MessageBoxButton button, MessageBoxImage image)
        {
            // Builds and shows the window exactly as the three-argument overload does and maps the
            // result the same way.
            MessageWindow window = new MessageWindow()
            {
                Owner = Application.Current.MainWindow,
                Message = message,
                Caption = caption,
                Button = button,
                btnCancel = { Visibility = button == MessageBoxButton.OK ? Visibility.Collapsed : Visibility.Visible }
            };

            bool? result = window.ShowDialog();
            if (result.Value)
            {
                return MessageBoxResult.Yes;
            }
            return MessageBoxResult.No;
        }
    }
}
