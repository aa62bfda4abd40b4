/*
 * Shows an epub one chapter at a time in a FlowDocumentReader and animates page turns with two
 * BookPage sheets. NextPage and PreviousPage commands, and the page buttons, lead to
 * OnNextPageCommand or OnPreviousPageCommand. These fetch the FlowDocumentPageViewer from the
 * template's PART_ContentHost. Inside a chapter they fill the sheets with page containers, start
 * the corner turn and then move the viewer. At a chapter edge they replace Document with the next
 * or previous chapter from PageLoader. The turned handlers hide the sheets and reveal the
 * container hidden during navigation. _TwoPageViewer is reassigned on each navigation and read by
 * the other helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BookRoom2D.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Markup;
using System.ComponentModel.Design;

namespace BookRoom2D.Controls.BookViewer
{
    /// <summary>
    /// Interaction logic for EBookViewer.xaml
    /// </summary>
    public partial class EBookViewer : FlowDocumentReader
    {
        /// <summary>
        /// Holds the opened epub and the current chapter position. A null chapter from it leaves
        /// the current document shown.
        /// </summary>
        PageLoader pageLoader;
        public int PageNum;
        public int ChapterIndex;

        #region Pages

        public List<UIElement> Pages = new List<UIElement>();

        #endregion
        #region Construct

        int _gotoPage = -1;
        /// <summary>
        /// Re-read from the template at each navigation call; the animation, refresh and
        /// page-turned helpers all depend on it already being set.
        /// </summary>
        FlowDocumentPageViewer _TwoPageViewer;

        public EBookViewer()
        {
            InitializeComponent();
            // Registers the four navigation commands so they reach OnCommandExecuted.
            CreateCommandBindings();
            // The sample's relative path is taken from the application folder, whatever the working
            // directory. The first chapter is loaded as soon as the control is built.
            pageLoader = new PageLoader(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\..\EType\Resource\packfile\sh.epub"));
            Document = pageLoader.GetCurrentChapter();
        }

        private void OnLastPageCommand()
        {
        }

        /// <summary>
        /// Order matters. The sheets get their content before the animation starts and before the
        /// viewer moves, so the turning sheet shows the pages being left.
        /// </summary>
        protected virtual void OnNextPageCommand()
        {
            Decorator viewerHost = GetTemplateChild("PART_ContentHost") as Decorator;
            _TwoPageViewer = viewerHost.Child as FlowDocumentPageViewer;

            if (_TwoPageViewer != null)
            {
                UIElement nextContainer;

                // CanGoToNextPage is false on the last page of the loaded chapter. Then the else
                // branch moves on to a whole new chapter instead.
                if (CanGoToNextPage)
                {
                    RefreshSheetsContent();
                    AnimateToNextPage(false, 500);
                    _TwoPageViewer.NextPage();

                    nextContainer = _TwoPageViewer.Template.FindName("pagecontainer1", _TwoPageViewer) as UIElement;
                    // The new left container stays hidden while the sheets animate;
                    // OnRightPageTurned is the handler that makes pagecontainer1 visible again.
                    nextContainer.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Past the last chapter GoNextChapter gives null, and the reader keeps its
                    // current document.
                    FlowDocument nextChapter = pageLoader.GoNextChapter();
                    if (nextChapter != null)
                    {
                        Document = nextChapter;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnNextPageCommand, but turns the left sheet and loads the previous chapter at
        /// the start of a chapter.
        /// </summary>
        protected virtual void OnPreviousPageCommand()
        {
            Decorator viewerHost = GetTemplateChild("PART_ContentHost") as Decorator;
            _TwoPageViewer = viewerHost.Child as FlowDocumentPageViewer;

            if (_TwoPageViewer != null)
            {
                UIElement nextContainer;

                if (CanGoToPreviousPage)
                {
                    RefreshSheetsContent();
                    AnimateToPreviousPage(false, 500);
                    _TwoPageViewer.PreviousPage();

                    nextContainer = _TwoPageViewer.Template.FindName("pagecontainer2", _TwoPageViewer) as UIElement;
                    // Hidden here and shown again by OnLeftPageTurned once the turn ends.
                    nextContainer.Visibility = Visibility.Hidden;
                }
                else
                {
                    FlowDocument nextChapter = pageLoader.GoPreviousChapter();
                    if (nextChapter != null)
                    {
                        Document = nextChapter;
                    }
                }
            }
        }

        public void CountCompleteHandler(object sender, AsyncCompletedEventArgs e)
        {

        }

        public void GetPageNumberCompletedHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Quietly does nothing if the template has no sheet0 or sheet1. fromTop picks the
        /// top-right or bottom-right corner to turn from, and duration is passed on unchanged; both
        /// callers use 500.
        /// </summary>
        public void AnimateToNextPage(bool fromTop, int duration)
        {
            BookPage sheet0 = _TwoPageViewer.Template.FindName("sheet0", _TwoPageViewer) as BookPage;
            BookPage sheet1 = _TwoPageViewer.Template.FindName("sheet1", _TwoPageViewer) as BookPage;
            if (sheet0 == null || sheet1 == null)
            {
                return;
            }

            // Ensure sheets are visible before starting animation
            sheet0.Visibility = Visibility.Visible;
            sheet1.Visibility = Visibility.Visible;

            // The right sheet is put above the left one, so its folding page covers the left sheet
            // during the turn.
            Panel.SetZIndex(sheet0, 0);
            Panel.SetZIndex(sheet1, 1);
            sheet1.AutoTurnPage(fromTop ? CornerOrigin.TopRight : CornerOrigin.BottomRight, duration);
        }

        /// <summary>
        /// Mirror of AnimateToNextPage: the left sheet goes on top and turns from a left corner.
        /// </summary>
        public void AnimateToPreviousPage(bool fromTop, int duration)
        {
            BookPage sheet0 = _TwoPageViewer.Template.FindName("sheet0", _TwoPageViewer) as BookPage;
            BookPage sheet1 = _TwoPageViewer.Template.FindName("sheet1", _TwoPageViewer) as BookPage;
            if (sheet0 == null || sheet1 == null)
            {
                return;
            }

            // Ensure sheets are visible before starting animation
            sheet0.Visibility = Visibility.Visible;
            sheet1.Visibility = Visibility.Visible;

            Panel.SetZIndex(sheet1, 0);
            Panel.SetZIndex(sheet0, 1);
            sheet0.AutoTurnPage(fromTop ? CornerOrigin.TopLeft : CornerOrigin.BottomLeft, duration);
        }

        /// <summary>
        /// Each sheet holds three ContentPresenters named page0 to page2. They are filled with
        /// PageVisualHost wrappers around the viewer's page containers, and all of them are made
        /// visible. Returns early if either sheet is missing.
        /// </summary>
        private void RefreshSheetsContent()//本函数用于替换书页的内容
        {
            BookPage sheet0 = _TwoPageViewer.Template.FindName("sheet0", _TwoPageViewer) as BookPage;
            if (sheet0 == null)
            {
                return;
            }
            BookPage sheet1 = _TwoPageViewer.Template.FindName("sheet1", _TwoPageViewer) as BookPage;
            if (sheet1 == null)
            {
                return;
            }

            // The names are looked up within each sheet, so both sheets can use the same names
            // page0 to page2.
            ContentPresenter leftFirst = sheet0.FindName("page0") as ContentPresenter;
            ContentPresenter leftSecond = sheet0.FindName("page1") as ContentPresenter;
            ContentPresenter leftThird = sheet0.FindName("page2") as ContentPresenter;

            ContentPresenter rightFirst = sheet1.FindName("page0") as ContentPresenter;
            ContentPresenter rightSecond = sheet1.FindName("page1") as ContentPresenter;
            ContentPresenter rightThird = sheet1.FindName("page2") as ContentPresenter;

            // Both right-hand corners of the right sheet are turned on before any turn begins.
            sheet1.IsTopRightCornerEnabled = true;
            sheet1.IsBottomRightCornerEnabled = true;

            //get old container
            UIElement oldContainerLV1 = _TwoPageViewer.Template.FindName("pagecontainerF2", _TwoPageViewer) as UIElement;
            UIElement oldContainerLV2 = _TwoPageViewer.Template.FindName("pagecontainerF1", _TwoPageViewer) as UIElement;
            //get new container
            UIElement newContainerLV1 = _TwoPageViewer.Template.FindName("pagecontainer1", _TwoPageViewer) as UIElement;
            UIElement newContainerLV2 = _TwoPageViewer.Template.FindName("pagecontainer2", _TwoPageViewer) as UIElement;
            UIElement newContainerRV1 = _TwoPageViewer.Template.FindName("pagecontainer3", _TwoPageViewer) as UIElement;
            UIElement newContainerRV2 = _TwoPageViewer.Template.FindName("pagecontainer4", _TwoPageViewer) as UIElement;

            // Left sheet, in order: pagecontainer1, pagecontainerF1, pagecontainerF2. Right sheet:
            // pagecontainer2, pagecontainer3, pagecontainer4.
            leftFirst.Content = new PageVisualHost(newContainerLV1);
            leftSecond.Content = new PageVisualHost(oldContainerLV2);
            leftThird.Content = new PageVisualHost(oldContainerLV1);
            sheet0.IsEnabled = true;

            rightFirst.Content = new PageVisualHost(newContainerLV2);
            rightSecond.Content = new PageVisualHost(newContainerRV1);
            rightThird.Content = new PageVisualHost(newContainerRV2);

            sheet0.Visibility = Visibility.Visible;
            sheet1.Visibility = Visibility.Visible;
            leftFirst.Visibility = Visibility.Visible;
            leftSecond.Visibility = Visibility.Visible;
            leftThird.Visibility = Visibility.Visible;

            rightFirst.Visibility = Visibility.Visible;
            rightSecond.Visibility = Visibility.Visible;
            rightThird.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After a turn, both sheets are hidden so the viewer's own pages show through, and
        /// pagecontainer2, hidden by OnPreviousPageCommand, is shown again.
        /// </summary>
        private void OnLeftPageTurned(object sender, RoutedEventArgs args)
        {
            BookPage sheet0 = _TwoPageViewer.Template.FindName("sheet0", _TwoPageViewer) as BookPage;
            BookPage sheet1 = _TwoPageViewer.Template.FindName("sheet1", _TwoPageViewer) as BookPage;

            sheet0.Visibility = Visibility.Hidden;
            sheet1.Visibility = Visibility.Hidden;

            UIElement nextContainer = _TwoPageViewer.Template.FindName("pagecontainer2", _TwoPageViewer) as UIElement;
            nextContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same clean-up as OnLeftPageTurned, but it shows pagecontainer1, which OnNextPageCommand
        /// hid.
        /// </summary>
        private void OnRightPageTurned(object sender, RoutedEventArgs args)
        {
            BookPage sheet0 = _TwoPageViewer.Template.FindName("sheet0", _TwoPageViewer) as BookPage;
            BookPage sheet1 = _TwoPageViewer.Template.FindName("sheet1", _TwoPageViewer) as BookPage;

            sheet0.Visibility = Visibility.Hidden;
            sheet1.Visibility = Visibility.Hidden;

            UIElement nextContainer = _TwoPageViewer.Template.FindName("pagecontainer1", _TwoPageViewer) as UIElement;
            nextContainer.Visibility = Visibility.Visible;
        }


        #endregion

        /// <summary>
        /// Button clicks take the same path as the NextPage command.
        /// </summary>
        private void OnNextPageButtonClick(object sender, RoutedEventArgs args)
        {
            OnNextPageCommand();
        }

        private void OnPreviousPageButtonClick(object sender, RoutedEventArgs args)
        {
            OnPreviousPageCommand();
        }

        /// <summary>
        /// All four bindings share one handler, which branches on args.Command.
        /// </summary>
        private void CreateCommandBindings()
        {
            CommandBindings.Add(new CommandBinding(NavigationCommands.NextPage,
                new ExecutedRoutedEventHandler(OnCommandExecuted)));
            CommandBindings.Add(new CommandBinding(NavigationCommands.PreviousPage,
                new ExecutedRoutedEventHandler(OnCommandExecuted)));
            CommandBindings.Add(new CommandBinding(NavigationCommands.FirstPage,
                new ExecutedRoutedEventHandler(OnCommandExecuted)));
            CommandBindings.Add(new CommandBinding(NavigationCommands.LastPage,
                new ExecutedRoutedEventHandler(OnCommandExecuted)));
        }

        /// <summary>
        /// FlowDocumentReader执行命令时会调用本函数
        /// </summary>
        private void OnCommandExecuted(object target, ExecutedRoutedEventArgs args)
        {
            // Commands are told apart by comparing them with the static command instances.
            if (args.Command == SwitchViewingModeCommand)
            {
            }
            else if (args.Command == ApplicationCommands.Find)
            {
            }
            else if (args.Command == ApplicationCommands.Print)
            {
            }
            else if (args.Command == ApplicationCommands.CancelPrint)
            {
            }
            else if (args.Command == NavigationCommands.IncreaseZoom)
            {
            }
            else if (args.Command == NavigationCommands.DecreaseZoom)
            {
            }
            else if (args.Command == NavigationCommands.PreviousPage)
            {
                // Same path as the previous-page button.
                OnPreviousPageCommand();
            }
            else if (args.Command == NavigationCommands.NextPage)
            {
                // Same path as the next-page button.
                OnNextPageCommand();
            }
            else if (args.Command == NavigationCommands.FirstPage)
            {
            }
            else if (args.Command == NavigationCommands.LastPage)
            {
            }
        }

        private static void OnCommandCanExecute(object target, CanExecuteRoutedEventArgs args)
        {
        }
    }
}
