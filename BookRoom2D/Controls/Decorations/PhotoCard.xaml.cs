/*
 * Decoration card with a photo path and a caption, both dependency properties with defaults. The
 * constructor binds OpenPhotoCommand to this card. Executing the command opens a Windows Forms
 * file dialog, and the chosen file path is stored in PhotoSource.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Controls;

using System.Windows.Forms;

namespace BookRoom2D.Controls.Decorations
{
    public partial class PhotoCard : DecorationBase
    {
        /// <summary>
        /// The default is a pack URI to an image resource in the application; paths chosen later
        /// are plain file paths.
        /// </summary>
        public static DependencyProperty PhotoSourceProperty =
            DependencyProperty.Register("PhotoSource",
                  typeof(string), typeof(PhotoCard),
                  new PropertyMetadata(
"Pack://application:,,,/Resources/Images/MyGirl.jpg",
  OnPhotoSourceChanged));

        public string PhotoSource
        {
            get { return (string)GetValue(PhotoSourceProperty); }
            set { SetValue(PhotoSourceProperty, value); }
        }

        public static DependencyProperty PhotoTextProperty =
            DependencyProperty.Register("PhotoText",
                  typeof(string), typeof(PhotoCard),
                  new PropertyMetadata("My Photo"));

        public string PhotoText
        {
            get { return (string)GetValue(PhotoTextProperty); }
            set { SetValue(PhotoTextProperty, value); }
        }

        public static RoutedCommand OpenPhotoCommand = new RoutedCommand();

        public PhotoCard()
        {
            InitializeComponent();

            CreateCommandBindings();

            this.Focus();

        }

        private void CreateCommandBindings()
        {
            // The binding lives on this card, so the command runs when it is routed from an
            // element inside the card.
            this.CommandBindings.Add(
                new CommandBinding(OpenPhotoCommand,
                    OpenPhotoExecuted, OpenPhotoCanExecute));
        }

        private void OpenPhotoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The first filter entry covers jpg, jpeg, png, bmp and gif; the second lists every
            // file.
            OpenFileDialog dlg = new OpenFileDialog
            {
                AutoUpgradeEnabled = true,
                Filter = "Images(*.jpg,*.png,*.bmp,*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All Files (*.*)|*.*"
            };

            // Cancelling leaves PhotoSource unchanged.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PhotoSource = dlg.FileName;
            }

        }

        private void OpenPhotoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always available.
            e.CanExecute = true;
        }

        /// <summary>
        /// XamlWriter (the copy dropped on the desk, the saved desk) leaves out the template the
        /// XAML sets, so a copy keeps its own template and the "..." button its command.
        /// </summary>
        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            return dp != TemplateProperty && base.ShouldSerializeProperty(dp);
        }

        private static void OnPhotoSourceChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs args)
        {
        }

    }
}
