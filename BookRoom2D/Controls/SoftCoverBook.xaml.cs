using System;
using System.Windows;
using System.Windows.Controls;
using BookRoom2D.Controls.BookViewer;
using BookRoom2D.Windows;
using BookRoomLib.Windows.Splash;

namespace BookRoom2D.Controls
{
	/// <summary>
	/// Provides a UserControl that implements a "book" used by the
	/// application.
	/// </summary>
	public partial class SoftCoverBook
	{
		#region Private Member Vars

		private BookViewer.MultiPageViewer _bookViewer;
		private bool _isFirstLoad = true;

		#endregion // Member Vars

		#region Construction

		/// <summary>
		/// Constructs an instance of SoftCoverBook.
		/// </summary>
		public SoftCoverBook()
		{
		    try
		    {
				// InitializeComponent() is generated from the XAML, and
				// sets up the look of the Control.
				InitializeComponent();
		    }
		    catch (Exception ex)
		    {
		        // A failure to load the XAML is reported, and the control is not built.
		        MessageWindow.Show(ex.Message);
		        throw;
		    }
		}

		#endregion // Construction

		#region Properties

		/// <summary>
		/// Gets the BookViewer from the Template.
		/// </summary>
		public BookViewer.MultiPageViewer BookViewer
		{
			get { return _bookViewer; }
		}

		/// <summary>
		/// Gets/sets the BookSource for this Cover. This is a
		/// dependency property, to allow the Viewer to be
		/// data bound 
		/// </summary>
		public string BookSource
		{
			get { return (string) GetValue(BookSourceProperty); }
			// This setter, XAML and bindings all open a new value through OnBookSourceChanged
			// once the control has loaded. OnLoad opens the initial value. The same value raises
			// no change, so this setter opens it again itself.
			set
			{
				if (value == BookSource)
					OpenBook(value);
				SetValue(BookSourceProperty, value);
			}
		}

		#endregion // Properties

		#region Public Methods

		/// <summary>
		/// This requires OnApplyTemplate to have set _bookViewer. Null or empty paths, including
		/// the empty default, are ignored.
		/// </summary>
		private void OpenBook(string bookpath)
		{
			if (string.IsNullOrEmpty(bookpath))
				return;
			var splash = new LoadingWindow{Owner = System.Windows.Application.Current.MainWindow};
			Splasher.Splash = splash;
			Splasher.ShowSplash();
			try
			{
				// Set the new book source
				Splasher.Message = "Closing book contents...";
				_bookViewer.CloseBook();
				splash.SetProgress(50);
				// Pumping the dispatcher lets the splash repaint between the blocking close and load
				// calls.
				DispatcherHelper.DoEvents();

				Splasher.Message = "Loading book contents...";
				// The old book is closed before the new source is assigned.
				_bookViewer.BookSource = bookpath;
				splash.SetProgress(90);
				DispatcherHelper.DoEvents();

				Splasher.Message = "Loading book Complete";
				splash.SetProgress(100);
			}
			finally
			{
				// A close or load that throws still closes the loading window.
				Splasher.CloseSplash();
			}
		}

		#endregion // Public Methods

		#region Overrides/events on Construction

		/// <summary>
		/// Called when the Template is constructed. Ties in
		/// with the methods above.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// Make sure our Template is applied.
			base.OnApplyTemplate();

			// Check for the viewer's presence.
		    // Get the user control from the template.
            _bookViewer = Template.FindName("BookViewer", this) as MultiPageViewer;
			// A template without an element named "BookViewer" is rejected here rather than
			// failing later in OpenBook.
			if (_bookViewer == null)
				throw new Exception("SoftCoverBook Template missing BookViewer!");
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again whenever the control rejoins the visual tree. The flag makes
			// the book open only on the first load.
			if (_isFirstLoad)
			{
				_isFirstLoad = false;
				OpenBook(BookSource);
			}
		}

		#endregion // Overrides/Events on Construction

		#region Dependency Properties

		/// <summary>
		/// Provides the BookSource property shared with the MultiPageViewer.
		/// </summary>
		public static readonly DependencyProperty BookSourceProperty =
			 DependencyProperty.Register(
			 "BookSource",
			 typeof(string),
			 typeof(SoftCoverBook),
			 new PropertyMetadata("", OnBookSourceChanged));

		/// <summary>
		/// Before the first load the template may not be applied yet: OnLoad opens that value.
		/// </summary>
		private static void OnBookSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var book = (SoftCoverBook) d;
			if (!book._isFirstLoad)
				book.OpenBook((string) e.NewValue);
		}

		#endregion // Dependency Properties
	}
}
