/*
 * Shelf entry shown inside a list box row, with ShelfPath, IsEditing and IsSelected as dependency
 * properties. If AllowDrop is set when the template is applied, a DropHelper on the enclosing
 * ListBoxItem routes drops to DropCallback. DropCallback moves a dropped book's file into
 * ShelfPath, removes the selected book from the source list's shelf, and rescans the shelf bound
 * as DataContext. A left press on an already selected row puts its ShelfViewModel into edit mode.
 */
using System.Windows.Controls;
using System.Windows.Input;
using BookRoom2D.Common.DragDrop;
using System.IO;
using BookRoom2D.Windows;
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace BookRoom2D.Controls.BookShelf
{
    /// <summary>
    /// Interaction logic for ShelfItemControl.xaml
    /// </summary>
    public partial class ShelfItemControl : UserControl
    {
        public static readonly DependencyProperty ShelfPathProperty =
  DependencyProperty.Register(
  //name of the DP being registered
  "ShelfPath",
  //type of the DP
  typeof(string),
  //type of the owner
  typeof(ShelfItemControl),
  //more DP metadata
  new UIPropertyMetadata(
       //no default value
       null));

        public static readonly DependencyProperty IsEditingProperty =
  DependencyProperty.Register(
  //name of the DP being registered
  "IsEditing",
  //type of the DP
  typeof(bool),
  //type of the owner
  typeof(ShelfItemControl),
  //more DP metadata
  new UIPropertyMetadata(
       //Default value
       false));

        public static readonly DependencyProperty IsSelectedProperty =
 DependencyProperty.Register(
 //name of the DP being registered
 "IsSelected",
 //type of the DP
 typeof(bool),
 //type of the owner
 typeof(ShelfItemControl),
 //more DP metadata
 new UIPropertyMetadata(
      //Default value
      false));

        /// <summary>
        /// Created only when AllowDrop is true as the template is applied; otherwise it stays null.
        /// </summary>
        private DropHelper _dropHelper;
        public ShelfItemControl()
        {
            // Load errors are shown in a message window, so the constructor does not throw to its
            // caller.
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                MessageWindow.Show(e.Message);
            }
        }

        public string ShelfPath
        {
            get { return (string)GetValue(ShelfPathProperty); }
            set { SetValue(ShelfPathProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Climbs the visual tree one parent at a time and returns the nearest ancestor of type T,
        /// or null at the root; the starting element itself is never tested.
        /// </summary>
        public static T FindParent<T>(DependencyObject from) where T : class
        {
            T result = null;

            DependencyObject parent = VisualTreeHelper.GetParent(from);

            if (parent is T)
            {
                result = parent as T;
            }
            else if (parent != null)
            {
                result = FindParent<T>(parent);
            }

            return result;
        }

        public override void OnApplyTemplate()
        {
            // AllowDrop is read once here, so setting it after the template is applied attaches no
            // helper.
            if (AllowDrop)
            {
                _dropHelper = new DropHelper(FindParent<ListBoxItem>(this));
                _dropHelper.DropCallback += DropCallback;
            }

            base.OnApplyTemplate();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Expects a ListBoxItem ancestor. Only a press on a row that is already selected and
            // not yet editing enters edit mode, and that press is marked handled so ordinary
            // handlers further along the route skip it; presses while editing pass through.
            var item = FindParent<ListBoxItem>(this);

            if (item.IsSelected)
            {
                var shelfViewModel = item.DataContext as ShelfViewModel;
                if (shelfViewModel != null)
                {
                    if (!shelfViewModel.IsInEditMode)
                    {
                        shelfViewModel.IsInEditMode = true;

                        e.Handled = true;
                    }
                }
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }


        private void DropCallback(UIElement sender, DropCallbackArgs e)
        {
            // Only BookViewModel data is handled; any other dropped data is ignored.
            var file = e.Data as BookViewModel;
            if (file != null)
            {
                try
                {


                    var fileName = file.Name;
                    var dirName = ShelfPath;
                    var sourceName = file.Path;

                    // For ShelfPath C:\Shelf2 and book a.txt the target is C:\Shelf2\a.txt; an
                    // ordinal match with the source means the book was dropped on its own shelf,
                    // and nothing happens.
                    var dstName = System.IO.Path.Combine(dirName, fileName);
                    if (dstName == sourceName)
                        return;

                    // File.Move throws when the destination exists, so a same-named file in the
                    // target shelf is replaced instead. If that fails, both files stay.
                    if (System.IO.File.Exists(dstName))
                    {
                        // With no backup name, the source file takes the target's place and no
                        // longer exists at its old path.
                        System.IO.File.Replace(sourceName, dstName, null);
                        // When the drop came from a ListBox showing a ShelfViewModel, that list's
                        // selected book is removed from its collection; the file itself has
                        // already moved.
                        var listBox = e.Source as ListBox;
                        if (listBox != null)
                        {
                            var shelfViewModel = listBox.ItemsSource as ShelfViewModel;
                            var bookViewModel = listBox.SelectedItem as BookViewModel;
                            if (shelfViewModel != null) shelfViewModel.Remove(bookViewModel);
                        }

                    }
                    else
                    {
                        System.IO.File.Move(sourceName, dstName);

                        var listBox = e.Source as ListBox;
                        if (listBox != null)
                        {
                            var shelfViewModel = listBox.ItemsSource as ShelfViewModel;
                            var bookViewModel = listBox.SelectedItem as BookViewModel;
                            if (shelfViewModel != null) shelfViewModel.Remove(bookViewModel);
                        }
                    }

                    // This item's own shelf rescans its folder so the moved book appears here.
                    var vm = DataContext as ShelfViewModel;
                    if (vm != null)
                    {
                        vm.Update();
                    }
                }
                catch (Exception ex)
                {
                    // Any I/O failure is shown to the user; steps already finished, such as a
                    // completed move, are not undone.
                    MessageWindow.Show(ex.Message);
                }

            }
        }
    }
}
