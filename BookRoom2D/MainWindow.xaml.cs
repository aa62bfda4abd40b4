/*
 * Runs the main window of an e-book reader, which switches between a desk canvas holding a book
 * and a book shelf view inside a transition box. The constructor binds routed commands for
 * opening, importing and deleting books, zooming the desk, showing contents and going full screen,
 * and every path opened through them goes into a shared recent-file list. OnLoaded restores the
 * saved desk transform and desk items, creates a default book if the desk is empty, picks the book
 * the commands act on, then checks the trial period. OnClose saves the book, desk state and desk
 * items behind a splash, and in full screen the top toolbar slides out of view until the pointer
 * reaches it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using EType;
using Transitionals;
using BookRoom2D.Controls;
using BookRoom2D.Common;
using System.Threading;
using BookRoomLib.Windows.Splash;
using BookRoom2D.Controls.Desktop;
using BookRoom2D.Controls.BookShelf;

namespace BookRoom2D
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// One recent-file list shared by every window; open, recent-file and shelf-selection
        /// handlers insert into it before refreshing the recent-read shelf.
        /// </summary>
        public static RecentFileList RecentReadList = new RecentFileList();

        /// <summary>
        /// Static commands that the XAML can reference; their handlers and CanExecute checks are
        /// attached per window in CreateCommandBindings, and some get key gestures there.
        /// </summary>
        public static RoutedCommand FullScreenCommand = new RoutedCommand();
        public static RoutedCommand BookShelfCommand = new RoutedCommand();
        public static RoutedCommand ContentsCommand = new RoutedCommand();
        public static RoutedCommand OptionCommand = new RoutedCommand();
        public static RoutedCommand AboutCommand = new RoutedCommand();
        public static RoutedCommand AddDecorationCommand = new RoutedCommand();
        public static RoutedCommand ImportCommand = new RoutedCommand();
        public static RoutedCommand DeleteBookCommand = new RoutedCommand();
        #region Book Zoom Routed Commands
        /// <summary>
        /// Zoom commands act on BookRoomCanvas; the fit commands choose a ZoomBoxPanel zoom mode
        /// instead of changing the zoom step.
        /// </summary>
        public static RoutedCommand ZoomInCommand = new RoutedCommand();
        public static RoutedCommand ZoomOutCommand = new RoutedCommand();
        public static RoutedCommand ResetZoomCommand = new RoutedCommand();
        public static RoutedCommand FitPageCommand = new RoutedCommand();
        public static RoutedCommand CustomSizeCommand = new RoutedCommand();
        public static RoutedCommand ActualSizeCommand = new RoutedCommand();
        public static RoutedCommand FitWidthCommand = new RoutedCommand();
        public static RoutedCommand FitHeightCommand = new RoutedCommand();
        public static RoutedCommand FitVisibleCommand = new RoutedCommand();
        #endregion
        /// <summary>
        /// Cleared when the window loses mouse capture.
        /// </summary>
        private bool _inDragging;
        /// <summary>
        /// True once the hide animation has finished and the top panel is hidden; set only by the
        /// animation Completed handlers in ShowHideToolBar.
        /// </summary>
        private bool _isToolbarHidden;
        private bool _inCustomizingMode = false;
        #endregion

        #region Attributes
        /// <summary>
        /// True while a toolbar slide is running; ShowHideToolBar ignores new requests until the
        /// Completed handler clears it, so two slides never overlap.
        /// </summary>
        private bool _isToolbarAnimation;
        /// <summary>
        /// Tracks whether the pointer is over the top panel, so mouse moves elsewhere don't hide a
        /// toolbar that is being used.
        /// </summary>
        private bool _isHoverToolbar;
        #endregion

        #region Properties
        /// <summary>
        /// The book that open, contents and recent-file commands act on; OnLoaded sets it to the
        /// first SoftCoverBook found on the desk.
        /// </summary>
        private SoftCoverBook _myBook;

        /// <summary>
        /// Raises PropertyChanged so bindings see the mode change; OnCustomizeDesktop toggles it
        /// after updating the selection of the desk items.
        /// </summary>
        public bool InCustomizingMode
        {
            get { return _inCustomizingMode; }
            set
            {
                _inCustomizingMode = value;
                OnPropertyChanged("InCustomizingMode");
            }
        }
        #endregion

        #region Routed Event
        /// <summary>
        /// Wires each routed command to its handlers on this window and adds keyboard shortcuts:
        /// F11 full screen, Ctrl+S shelf, Ctrl+C contents, Ctrl+P options, F12 about, Delete
        /// removes a book.
        /// </summary>
        private void CreateCommandBindings()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OpenBookExecuted, OpenBookCanExecute));
            CommandBindings.Add(new CommandBinding(FullScreenCommand, btnFullScreen_Click));
            CommandBindings.Add(new CommandBinding(BookShelfCommand, btnBookShelf_Click));
            CommandBindings.Add(new CommandBinding(ContentsCommand, ContentsExecuted, ContentsCanExecute));
            CommandBindings.Add(new CommandBinding(OptionCommand, OptionButton_Click));
            CommandBindings.Add(new CommandBinding(AboutCommand, AboutButton_Click));
            CommandBindings.Add(new CommandBinding(AddDecorationCommand, AddDecoration_Click));
            // Selection of a book on the shelf arrives as a routed command from ShelfControl and
            // is handled by BookSelectedExecuted.
            CommandBindings.Add(new CommandBinding(ShelfControl.BookSelected, BookSelectedExecuted));
            CommandBindings.Add(new CommandBinding(ImportCommand, ImportBookExecuted, ImportBookCanExecute));
            CommandBindings.Add(new CommandBinding(DeleteBookCommand, DeleteBookExecuted, DeleteBookCanExecute));
            CommandBindings.Add(new CommandBinding(ZoomInCommand, ZoomInExecuted, ZoomInCanExecute));
            CommandBindings.Add(new CommandBinding(ZoomOutCommand, ZoomOutExecuted, ZoomOutCanExecute));
            CommandBindings.Add(new CommandBinding(ResetZoomCommand, ResetZoomExecuted, ResetZoomCanExecute));
            // Picking an item in the recent-file menu raises this command with the file path as
            // its parameter.
            CommandBindings.Add(new CommandBinding(RecentFileList.FileSelected, RecentFileExecuted));
            CommandBindings.Add(new CommandBinding(FitPageCommand, FitPageExecuted, FitPageCanExecute));
            CommandBindings.Add(new CommandBinding(CustomSizeCommand, CustomSizeExecuted, CustomSizeCanExecute));
            CommandBindings.Add(new CommandBinding(ActualSizeCommand, ActualSizeExecuted, ActualSizeCanExecute));
            CommandBindings.Add(new CommandBinding(FitWidthCommand, FitWidthExecuted, FitWidthCanExecute));
            CommandBindings.Add(new CommandBinding(FitHeightCommand, FitHeightExecuted, FitHeightCanExecute));
            CommandBindings.Add(new CommandBinding(FitVisibleCommand, FitVisibleExecuted, FitVisibleCanExecute));

            // The gestures are added to the static commands themselves, so they apply wherever the
            // commands are bound.
            FullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

            BookShelfCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));

            ContentsCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));

            OptionCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));

            AboutCommand.InputGestures.Add(new KeyGesture(Key.F12));

            DeleteBookCommand.InputGestures.Add(new KeyGesture(Key.Delete));
        }

        /// <summary>
        /// Deleting is only offered in shelf view, and only when both a shelf and a book on it are
        /// selected.
        /// </summary>
        private void DeleteBookCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The transition box holds the desk visual while the desktop is shown, so shelf
            // commands are disabled then.
            if (TransitionBox.Content == BookRoomCanvasVisual)
            {
                e.CanExecute = false;
                return;
            }
            if (BookShelfView.Shelf.BookList.SelectedItem == null || BookShelfView.ShelfSelector.Shelves.SelectedItem == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        private void DeleteBookExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The shelf view removes whichever book is selected; the CanExecute check ensures one
            // is.
            BookShelfView.DeleteSelectedBook();

        }

        /// <summary>
        /// The zoom step commands are always enabled, in either view.
        /// </summary>
        private void ZoomInCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ZoomInExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.IncreaseZoom();
        }

        private void ZoomOutCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ZoomOutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.DecreaseZoom();
        }

        private void ResetZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ResetZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.ResetZoom();
        }

        /// <summary>
        /// Besides enabling the command, each fit CanExecute sets its menu item's check mark from
        /// the canvas's current zoom mode, so WPF's repeated CanExecute queries keep the checks in
        /// step with the active mode.
        /// </summary>
        private void FitPageCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            FitPageMenuItem.IsChecked = BookRoomCanvas.IsZoomMode_FitPage;
        }

        private void FitPageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting the mode makes the canvas recompute its zoom; the check mark follows on the
            // next CanExecute query.
            BookRoomCanvas.ZoomMode = ZoomBoxPanel.eZoomMode.FitPage;
        }

        private void CustomSizeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            CustomSizeMenuItem.IsChecked = BookRoomCanvas.IsZoomMode_CustomSize;
        }

        private void CustomSizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.ZoomMode = ZoomBoxPanel.eZoomMode.CustomSize;
        }

        private void FitVisibleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            FitVisibleMenuItem.IsChecked = BookRoomCanvas.IsZoomMode_FitVisible;
        }

        private void FitVisibleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
        }

        private void FitHeightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            FitHeightMenuItem.IsChecked = BookRoomCanvas.IsZoomMode_FitHeight;
        }

        private void FitHeightExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.ZoomMode = ZoomBoxPanel.eZoomMode.FitHeight;
        }

        private void FitWidthCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            FitWidthMenuItem.IsChecked = BookRoomCanvas.IsZoomMode_FitWidth;
        }

        private void FitWidthExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.ZoomMode = ZoomBoxPanel.eZoomMode.FitWidth;
        }

        private void ActualSizeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            ActualSizeMenuItem.IsChecked = BookRoomCanvas.IsZoomMode_ActualSize;
        }

        private void ActualSizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookRoomCanvas.ZoomMode = ZoomBoxPanel.eZoomMode.ActualSize;
        }

        /// <summary>
        /// Lets the user pick several ebook files and hands all of them to the shelf view; any
        /// failure while importing is shown in an exception dialog instead of ending the program.
        /// </summary>
        private void ImportBookExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.AutoUpgradeEnabled = true;
            // Filter text comes in pairs separated by a bar: a label, then the semicolon-separated
            // patterns; the second pair shows all files.
            fileDialog.Filter = "Supported Ebooks(*.epub,*.txt,*.chm,*.htm,*.rtf)|*.epub;*.txt;*.chm;*.htm;*.rtf|All Files (*.*)|*.*";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    BookShelfView.ImportBooks(fileDialog.FileNames);
                }
                catch (Exception ex)
                {
                    BookRoom.Windows.ExceptionDialog.Show(ex);
                }
            }
        }

        /// <summary>
        /// Importing needs the shelf view to be showing and a shelf to be selected to receive the
        /// books.
        /// </summary>
        private void ImportBookCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (TransitionBox.Content == BookRoomCanvasVisual)
            {
                e.CanExecute = false;
                return;
            }
            if (BookShelfView.ShelfSelector.Shelves.SelectedItem == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Opens a book chosen from the recent-file menu; the path is moved into the recent list
        /// only after the book source is set without an exception.
        /// </summary>
        private void RecentFileExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string path = e.Parameter as string;
            try
            {
                _myBook.BookSource = path;
                RecentReadList.InsertFile(path);
                // The recent-read special shelf is refreshed so the shelf view reflects the new
                // order.
                SpecialShelfListViewModel.RecentReadList.Update();
            }
            catch (Exception ex)
            {
                BookRoom.Windows.ExceptionDialog.Show(ex);
            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Builds the window while reporting progress on the splash screen; the book itself is not
        /// loaded here but in OnLoaded.
        /// </summary>
        public MainWindow()
        {
            Splasher.Message = "Initialize Component...";
            InitializeComponent();
            // Overrides the default frame rate for every Timeline in the process, so the toolbar
            // slides and view transitions run at 60 frames per second.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(Timeline),
                new FrameworkPropertyMetadata { DefaultValue = 60 });
            // Commands are bound after InitializeComponent because the CanExecute handlers read
            // named elements created there.
            CreateCommandBindings();
            DesktopToolbar.Visibility = Visibility.Visible;
            BookShelfToolbar.Visibility = Visibility.Hidden;
            Splasher.Message = "Initialize ETypeLib...";
            ETypeLib.Init();
            Splasher.Message = "Loading Desktop...";
            // The shelf view is declared in the grid but taken out, since a WPF element can have
            // only one parent and SwapDesktopAndShelfView later puts it into the transition box as
            // content.
            RootGrid.Children.Remove(BookShelfView);
            TransitionBox.TransitionsEnabled = true;
            Splasher.Message = "Loading Book...";
            // Takes keyboard focus so the window's key gestures and the Ctrl/Escape handling in
            // OnKeyDown work at once.
            Focus();
        }
        #endregion

        #region Method
        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property, if anyone is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Slides the top panel up out of view (show false) or back down (show true) over 500 ms by
        /// animating a new TranslateTransform; a request made while a slide is running is dropped.
        /// </summary>
        public void ShowHideToolBar(bool show)
        {
            if (_isToolbarAnimation)
            {
                //reject the new animation
                return;
            }
            if (!show)
            {
                // Hiding starts from the resting position; the Y animation targets minus the panel
                // height, for example -40 for a 40-pixel panel, moving it fully above the window.
                TranslateTransform transform = new TranslateTransform(0, 0);
                TopPanel_BackGround.RenderTransform = transform;
                DoubleAnimation animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(500)));
                // The X axis is animated to zero, so the panel only moves vertically.
                transform.BeginAnimation(TranslateTransform.XProperty, animation);
                animation.To = -1 * TopPanel_BackGround.ActualHeight;

                animation.Completed += (obj, args) =>
                {
                    _isToolbarHidden = true;
                    _isToolbarAnimation = false;
                    // The panel is hidden only after the slide finishes, so it stays visible
                    // during the animation.
                    TopPanel_BackGround.Visibility = Visibility.Hidden;

                };
                transform.BeginAnimation(TranslateTransform.YProperty, animation);
                _isToolbarAnimation = true;
            }
            else
            {
                // Showing starts from the hidden offset above the window and animates Y back to
                // zero; the panel is made visible before the slide so it can be seen moving in.
                TranslateTransform transform = new TranslateTransform(0, -1 * TopPanel_BackGround.ActualHeight);
                TopPanel_BackGround.RenderTransform = transform;
                DoubleAnimation animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(500)));
                transform.BeginAnimation(TranslateTransform.XProperty, animation);
                TopPanel_BackGround.Visibility = Visibility.Visible;
                animation.Completed += (obj, args) =>
                {
                    _isToolbarHidden = false;
                    _isToolbarAnimation = false;
                };

                animation.To = 0;
                transform.BeginAnimation(TranslateTransform.YProperty, animation);
                // The flag is set after starting the animation; the Completed handler resets it.
                _isToolbarAnimation = true;
            }
        }

        #region Load/Save

        /// <summary>
        /// Toggles the transition box between shelf view and desk visual, records which one is
        /// showing in _isShelfView, and swaps the toolbars and canvas visibility to match.
        /// </summary>
        private void SwapDesktopAndShelfView()
        {
            TransitionBox.Content = TransitionBox.Content != BookShelfView ? BookShelfView : BookRoomCanvasVisual;
            _isShelfView = TransitionBox.Content == BookShelfView;
            DesktopToolbar.Visibility = !_isShelfView ? Visibility.Visible : Visibility.Hidden;
            BookShelfToolbar.Visibility = !_isShelfView ? Visibility.Hidden : Visibility.Visible;
            BookRoomCanvas.Visibility = !_isShelfView ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Reads the saved desk layout from a file in the application folder; a missing or
        /// unreadable file is ignored and the current layout is kept.
        /// </summary>
        public void LoadDesktop(string file)
        {
            XElement root = null;
            try
            {
                root = XElement.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            }
            catch (Exception)
            {
            }

            if (root == null)
                return;
            // Only the DeskStatus element is passed on; if it is absent, DeserializeDeskStatus
            // does nothing.
            DeserializeDeskStatus(root.Element("DeskStatus"));
            InvalidateVisual();

        }

        /// <summary>
        /// Writes the desk state under a Root element to the application folder, replacing any
        /// existing file; LoadDesktop reads this same structure back.
        /// </summary>
        public void SaveDesk(string file)
        {
            XElement status = SerializeDeskStatus();

            XElement root = new XElement("Root");
            root.Add(status);
            root.Save(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        }

        /// <summary>
        /// Captures the desk's position, size, z-order, canvas transform (as XAML text) and zoom;
        /// of these, DeserializeDeskStatus reads back only the transform.
        /// </summary>
        private XElement SerializeDeskStatus()
        {
            // XamlWriter turns the canvas transform group into XAML markup, stored as the text of
            // the Transform element.
            string transformXaml = XamlWriter.Save(BookRoomCanvas.TransformGroup);
            XElement itemXML = new XElement("DeskStatus",
                new XElement("Left", Canvas.GetLeft(BookDesk)),
                new XElement("Top", Canvas.GetTop(BookDesk)),
                new XElement("Width", BookDesk.Width),
                new XElement("Height", BookDesk.Height),
                new XElement("zIndex", Panel.GetZIndex(BookDesk)),
                new XElement("Transform", transformXaml),
                new XElement("Zoom", BookRoomCanvas.Zoom)
                );
            return itemXML;
        }

        /// <summary>
        /// Restores the canvas transform by parsing the saved XAML text; a result that isn't a
        /// TransformGroup leaves the current transform in place.
        /// </summary>
        private void DeserializeDeskStatus(XElement itemXML)
        {
            if (itemXML != null)
            {

                TransformGroup loadTransform = XamlReader.Load(XmlReader.Create(new StringReader(itemXML.Element("Transform").Value))) as TransformGroup;
                if (loadTransform != null)
                {
                    BookRoomCanvas.TransformGroup = loadTransform;
                }
            }
        }


        /// <summary>
        /// While left Ctrl is held, desk items stop receiving mouse input and the cursor becomes a
        /// hand; Escape leaves full screen by restoring the normal border and turning off Topmost.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var keyState = Keyboard.GetKeyStates(Key.LeftCtrl);
            // Both forms are checked because GetKeyStates also reports the toggle bit, so a held
            // key can read as Down or as Down with Toggled.
            if (keyState == (KeyStates.Toggled | KeyStates.Down) ||
                keyState == KeyStates.Down)
            {
                DeskTopCanvas.IsHitTestVisible = false;
                Mouse.OverrideCursor = Cursors.Hand;
            }

            if (e.Key == Key.Escape)
            {
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;
                Topmost = false;

            }
        }

        /// <summary>
        /// When left Ctrl is released, undoes OnKeyDown: desk items take mouse input again and the
        /// cursor override is removed.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            var keyState = Keyboard.GetKeyStates(Key.LeftCtrl);
            if (keyState != (KeyStates.Toggled | KeyStates.Down) &&
                keyState != KeyStates.Down)
            {
                DeskTopCanvas.IsHitTestVisible = true;
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        #region MouseCapture
        /// <summary>
        /// True while the shelf view is in the transition box; set only by SwapDesktopAndShelfView,
        /// and it keeps the toolbar from auto-hiding in shelf view.
        /// </summary>
        private bool _isShelfView;

        /// <summary>
        /// In full screen on the desktop, the pointer at the very top row (Y equal to 0) brings
        /// back a hidden toolbar, and any other move while the toolbar is showing and not hovered
        /// hides it again.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_isShelfView)
            {
                return;
            }
            if (WindowStyle == WindowStyle.None)
            {
                if (e.GetPosition(this).Y == 0 && _isToolbarHidden && !_isToolbarAnimation)
                {
                    ShowHideToolBar(true);
                    return;
                }
            }
            if (WindowStyle == WindowStyle.None && !_isToolbarHidden && !_isToolbarAnimation && !_isHoverToolbar)
            {
                ShowHideToolBar(false);
            }

        }

        #region Need?
        /// <summary>
        /// Releases this window's capture and ends any dragging state when capture is lost.
        /// </summary>
        protected override void OnLostMouseCapture(System.Windows.Input.MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            this.ReleaseMouseCapture();
            _inDragging = false;
        }

        /// <summary>
        /// Keeps the toolbar in line with WindowStyle changes: leaving borderless mode, or being in
        /// shelf view, brings a hidden toolbar back; going borderless on the desktop hides a
        /// visible one.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == WindowStyleProperty)
            {
                if (_isToolbarHidden )
                {
                    if (WindowStyle != WindowStyle.None || _isShelfView)
                    {
                        ShowHideToolBar(true);
                    }
                }
                else if (!_isToolbarHidden && WindowStyle == WindowStyle.None && !_isShelfView)
                {
                    ShowHideToolBar(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Puts every desk item's selection state to the value customizing mode is about to take,
        /// then flips the mode, so entering the mode selects all items and leaving it deselects
        /// them.
        /// </summary>
        private void OnCustomizeDesktop(object sender, RoutedEventArgs e)
        {
            // Assumes each child of the desk canvas is a Control, as the foreach cast requires.
            foreach (Control control in DeskTopCanvas.Children)
            {
                System.Windows.Controls.Primitives.Selector.SetIsSelected(control, !InCustomizingMode);
            }
            InCustomizingMode = !InCustomizingMode;
        }

        private void BookRoomCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Opens one ebook file into the current book; the path goes into the recent list and the
        /// recent-read shelf is refreshed only if setting the source succeeds, and failures go to
        /// the exception dialog.
        /// </summary>
        private void OpenBookExecuted(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.Filter = "Supported Ebooks(*.epub,*.txt,*.chm,*.htm,*.rtf)|*.epub;*.txt;*.chm;*.htm;*.rtf|All Files (*.*)|*.*";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    _myBook.BookSource = fileDialog.FileName;
                    RecentReadList.InsertFile(fileDialog.FileName);
                    SpecialShelfListViewModel.RecentReadList.Update();
                }
                catch (Exception ex)
                {
                    BookRoom.Windows.ExceptionDialog.Show(ex);
                }
            }
        }

        /// <summary>
        /// Opening needs a book with a viewer on the desk.
        /// </summary>
        private void OpenBookCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this._myBook != null && this._myBook.BookViewer != null;
        }

        /// <summary>
        /// Sets a chosen folder as the book source; unlike file opening, the folder is not added to
        /// the recent list.
        /// </summary>
        private void OnOpenFolder(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    _myBook.BookSource = folderDialog.SelectedPath;
                }
                catch (Exception ex)
                {
                    BookRoom.Windows.ExceptionDialog.Show(ex);
                }
            }
        }

        #endregion
        #endregion

        #region Handler
        /// <summary>
        /// Toggles the about button's context menu open or closed, placed just below the button.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (AboutButton.ContextMenu != null)
            {
                AboutButton.ContextMenu.PlacementTarget = AboutButton;
                AboutButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                AboutButton.ContextMenu.IsOpen = !AboutButton.ContextMenu.IsOpen;
            }
        }

        /// <summary>
        /// Shows the contents dialog for the current book and, if the dialog returns true, moves
        /// the viewer to the chosen chapter; a book with no source shows nothing.
        /// </summary>
        private void ContentsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_myBook.BookViewer.BookSource))
            {
                try
                {
                    Windows.ContentsWindow contentsWindow = new Windows.ContentsWindow(_myBook.BookViewer.BookSource)
                    {
                        Owner = this
                    };
                    // ShowDialog returns a nullable bool, and Value is true only when the dialog
                    // result was set to true.
                    if (contentsWindow.ShowDialog().Value)
                    {

                        _myBook.BookViewer.GotoChapter(contentsWindow.ChapterPath);
                    }
                }
                catch (Exception ex)
                {
                    // A book that can't be read has no contents to show: its error is shown instead.
                    BookRoom.Windows.ExceptionDialog.Show(ex);
                }
            }
        }

        /// <summary>
        /// The contents command needs a book with a viewer; the handler itself then also needs a
        /// non-empty source.
        /// </summary>
        private void ContentsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this._myBook != null && this._myBook.BookViewer != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void btnBookShelf_Click(object sender, RoutedEventArgs e)
        {
            SwapDesktopAndShelfView();
        }

        private void btnNewShelf_Click(object sender, RoutedEventArgs e)
        {
            BookShelfView.NewShelf();
        }

        /// <summary>
        /// Toggles full screen: unless already borderless and maximized, it removes the border,
        /// keeps the window on top and maximizes it; otherwise it restores the normal bordered
        /// window.
        /// </summary>
        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            if (WindowStyle != WindowStyle.None || WindowState != System.Windows.WindowState.Maximized)
            {
                // The window is restored before the border is removed and maximized again
                // afterwards, so the maximize is applied to the borderless style.
                WindowState = System.Windows.WindowState.Normal;
                WindowStyle = WindowStyle.None;
                Topmost = true;
                WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;
                Topmost = false;
            }
        }

        /// <summary>
        /// Opens the decoration window modeless, owned by this window, so the desk stays usable
        /// while it is open.
        /// </summary>
        private void AddDecoration_Click(object sender, RoutedEventArgs e)
        {
            Windows.DecorationWindow decorationWindow = new Windows.DecorationWindow()
            {
                Owner = this
            };
            decorationWindow.Show();
        }

        /// <summary>
        /// Runs when the window is closing and saves state behind a loading splash, in an order
        /// that OnLoaded mirrors when reading it back.
        /// </summary>
        private void OnClose(object sender, CancelEventArgs e)
        {
            Windows.LoadingWindow splash = new Windows.LoadingWindow
            {
                Owner = Application.Current.MainWindow
            };
            // The splash is registered with Splasher so the Message updates below appear on it.
            Splasher.Splash = splash;
            Splasher.ShowSplash();
            Splasher.Message = "Closing the opened book...";
            // Steps run in order: book, desk layout, then desk items. DoEvents after each step
            // lets the splash repaint its message and progress (20, 70, 90) between the blocking
            // saves.
            // A desk may hold no book.
            if (_myBook != null && _myBook.BookViewer != null)
                _myBook.BookViewer.SaveAll();
            splash.SetProgress(20);
            DispatcherHelper.DoEvents();
            Splasher.Message = "Saving desktop status...";
            // Both desk files are written to the application folder, the same names OnLoaded reads
            // on the next start.
            SaveDesk("desktop.xml");
            splash.SetProgress(70);
            DispatcherHelper.DoEvents();
            Splasher.Message = "Saving desktop items...";
            DeskTopCanvas.Save("desktopitems.xml");
            splash.SetProgress(90);
            DispatcherHelper.DoEvents();
            Splasher.Message = "Exiting...";
            // The short pause keeps the last message on screen before the splash is closed.
            Thread.Sleep(200);
            Splasher.CloseSplash();
        }

        /// <summary>
        /// Opens the options window modally; it receives this window so it can reach its state.
        /// </summary>
        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            Windows.OptionWindow optionWindow = new Windows.OptionWindow(this);
            optionWindow.ShowDialog();
        }

        /// <summary>
        /// Leaving the top panel clears the hover flag and, in full screen on the desktop, slides a
        /// visible toolbar away.
        /// </summary>
        private void TopPanel_BackGround_MouseLeave(object sender, MouseEventArgs e)
        {
            _isHoverToolbar = false;
            if (_isShelfView)
            {
                return;
            }
            if (WindowStyle == WindowStyle.None && !_isToolbarHidden && !_isToolbarAnimation)
            {
                ShowHideToolBar(false);
            }
        }

        /// <summary>
        /// Entering the top panel sets the hover flag and, in full screen, brings a hidden toolbar
        /// back; OnMouseMove then won't hide it while the flag is set.
        /// </summary>
        private void TopPanel_BackGround_MouseEnter(object sender, MouseEventArgs e)
        {
            _isHoverToolbar = true;
            if (WindowStyle == WindowStyle.None && _isToolbarHidden && !_isToolbarAnimation)
            {
                ShowHideToolBar(true);
            }
        }

        private void OnShowAbout(object sender, RoutedEventArgs e)
        {
            Windows.AboutWindow aboutWindow = new Windows.AboutWindow
            {
                Owner = this
            };
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Process.Start hands the link from the settings to the shell to open; Handled stops the
        /// event from routing further.
        /// </summary>
        private void OnOpenHomepage(object sender, RoutedEventArgs e)
        {
            Process.Start(BookRoom2D.Properties.Settings.Default.HomePageLink);
            e.Handled = true;
        }

        /// <summary>
        /// Process.Start hands the settings value to the shell, which opens its default handler.
        /// </summary>
        private void OnSupport(object sender, RoutedEventArgs e)
        {
            Process.Start(BookRoom2D.Properties.Settings.Default.SupportEmail);
            e.Handled = true;
        }

        private void OnShowRegDialog(object sender, RoutedEventArgs e)
        {
            Windows.RegWindow regWindow = new Windows.RegWindow
            {
                Owner = this
            };
            regWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the purchase link from the settings through the shell.
        /// </summary>
        private void OnPurchase(object sender, RoutedEventArgs e)
        {
            Process.Start(BookRoom2D.Properties.Settings.Default.PurchaseLink);
            e.Handled = true;
        }

        /// <summary>
        /// Runs once the window is laid out, so the desk canvas has an ActualWidth and ActualHeight
        /// for centering a new book.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Splasher.Message = "Loading desktop items...";
            // The desk transform is restored first, then the saved desk items are added to the
            // canvas.
            LoadDesktop("desktop.xml");
            DeskTopCanvas.Load("desktopitems.xml");

            // An empty desk gets a default 1080 by 720 book item centered on the canvas; on a 1920
            // by 1080 canvas that is left (1920-1080)/2 = 420 and top (1080-720)/2 = 180.
            if (DeskTopCanvas.Children.Count == 0)
            {
                SoftCoverBook book = new SoftCoverBook();
                DesktopItem bookItem = new DesktopItem
                {
                    Content = book,
                    Width = 1080,
                    Height = 720
                };

                double left = (DeskTopCanvas.ActualWidth - bookItem.Width) / 2;
                double top = (DeskTopCanvas.ActualHeight - bookItem.Height) / 2;

                Canvas.SetLeft(bookItem, left);
                Canvas.SetTop(bookItem, top);
                DeskTopCanvas.Children.Add(bookItem);

            }

            // The first desk item whose content is a SoftCoverBook becomes the book that commands
            // act on; if none is found, _myBook stays null.
            foreach (var item in DeskTopCanvas.Children)
            {
                DesktopItem desktopItem = item as DesktopItem;
                if (desktopItem != null)
                {
                    Object content = desktopItem.Content;
                    if (content != null)
                    {
                        if (content is SoftCoverBook)
                        {
                            _myBook = content as SoftCoverBook;
                            break;
                        }
                    }
                }
            }

            // The splash opened by the startup code is closed here, after the desk is ready.
            Splasher.CloseSplash();

            //Initialize trail days
            if (BookRoom2D.Properties.Settings.Default.TralTime.Year < 2010)
            {
                // A stored start date with a year below the threshold is treated as unset, so the
                // trial starts today and is saved.
                BookRoom2D.Properties.Settings.Default.TralTime = DateTime.Today;
                BookRoom2D.Properties.Settings.Default.Save();
            }
            else
            {
                // Days since the trial start are measured in whole days from today's date.
                TimeSpan ts = DateTime.Today - BookRoom2D.Properties.Settings.Default.TralTime;
                //Trail version for 30 days
                if (ts.Days > 30)
                {
                    // After 30 days, the stored user name and key are validated; if invalid, the
                    // registration dialog is shown and the settings are read again in case it
                    // saved a new key.
                    string licenseUserName = BookRoom2D.Properties.Settings.Default.LicenseUserName;
                    string licenseKey = BookRoom2D.Properties.Settings.Default.LicenseKey;
                    if (EType.License.LicenseCore.ComplexValidLicenseKey(licenseUserName, licenseKey) == false)
                    {
                        Windows.RegWindow regWindow = new Windows.RegWindow {Owner = this};
                        regWindow.ShowDialog();
                        licenseUserName = BookRoom2D.Properties.Settings.Default.LicenseUserName;
                        licenseKey = BookRoom2D.Properties.Settings.Default.LicenseKey;
                        if (EType.License.LicenseCore.ComplexValidLicenseKey(licenseUserName, licenseKey) == false)
                        {
                            // If the key is still invalid, the title gains an unregistered note
                            // with 30 minus the elapsed days.
                            Title = string.Format("{0} - Unregistered({1} days left)", Title, (30 - (DateTime.Today - BookRoom2D.Properties.Settings.Default.TralTime).Days));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the book chosen on the shelf, records it in the recent list, and then always
        /// switches back to the desk, even when the parameter is not a book or opening fails.
        /// </summary>
        private void BookSelectedExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BookViewModel book = e.Parameter as BookViewModel;
            if (book != null)
            {
                try
                {
                    _myBook.BookSource = book.Path;
                    RecentReadList.InsertFile(book.Path);
                    SpecialShelfListViewModel.RecentReadList.Update();
                }
                catch (Exception ex)
                {
                    BookRoom.Windows.ExceptionDialog.Show(ex);
                }
            }
            SwapDesktopAndShelfView();
        }

        private void OnRecentListClick(object sender, RecentFileList.MenuClickEventArgs e)
        {
        }

        #region Help 2012.4.27
        /// <summary>
        /// Opens the help link from the settings through the shell and marks the event handled.
        /// </summary>
        private void OnHelpPage(object sender, RoutedEventArgs e)
        {
            Process.Start(BookRoom2D.Properties.Settings.Default.HelpLink);
            e.Handled = true;
        }
        #endregion
        #endregion
    }
}
