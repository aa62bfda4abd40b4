/*
 * Builds a view model for a contents tree from the root chapter, which starts expanded and is
 * offered to a TreeView as a one-item collection. Expand and collapse walk the whole node tree.
 * The search command steps through matching chapters one per execution, selecting each match and
 * expanding its parent. The match enumerator is shared state: changing SearchText drops it, and
 * running out of matches rebuilds it, so the next search starts again from the first match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EType.FileMgr;
using BookRoom2D.Windows;

namespace BookRoom2D.Controls.ContentsTree
{
	/// <summary>
	/// This class provides a view model for a TreeView showing the book contents.
	/// </summary>
	public class ContentsTreeViewModel
	{
		#region Constructor

		public ContentsTreeViewModel(EBookNavElement rootChapter)
		{
			_rootChapter = new ContentsNodeViewModel(rootChapter) { IsExpanded = true };
			_firstGeneration = new ReadOnlyCollection<ContentsNodeViewModel>(new[] { _rootChapter });
			_searchCommand = new SearchTreeCommand(this);
		}

		#endregion // Constructor

		#region Commands

		class SearchTreeCommand : ICommand
		{
			private readonly ContentsTreeViewModel _contentsTree;

			public SearchTreeCommand(ContentsTreeViewModel contentsTree)
			{
				_contentsTree = contentsTree;
			}

			#region ICommand Members

			public bool CanExecute(object parameter)
			{
				return true;
			}

			/// <summary>
			/// The handlers are discarded, so listeners are never told to re-query CanExecute,
			/// which always returns true.
			/// </summary>
			public event EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public void Execute(object parameter)
			{
				_contentsTree.PerformSearch();
			}

			#endregion
		}

		#endregion // Commands

        private readonly ReadOnlyCollection<ContentsNodeViewModel> _firstGeneration;
		private readonly ContentsNodeViewModel _rootChapter;
		private readonly ICommand _searchCommand;
		private IEnumerator<ContentsNodeViewModel> _matchingChaptersEnumerator;
		private string _searchText = string.Empty;

		#region Private Helpers

		/// <summary>
		/// Children are set before their parent, depth first, so each node in the subtree ends in
		/// the same state.
		/// </summary>
		static void ExpandRecursively(ContentsNodeViewModel nodeViewModel, bool isExpand)
		{
		    foreach (ContentsNodeViewModel node in nodeViewModel.Children)
			{
				node.IsExpanded = isExpand;
				ExpandRecursively(node, isExpand);
			}
			nodeViewModel.IsExpanded = isExpand;
		}

		#endregion // Private Helpers

		#region Operations

		public void ExpandAll()
		{
			ExpandRecursively(_rootChapter, true);
		}

		public void CollapseAll()
		{
			// After everything collapses, the root is opened again so its direct children stay
			// visible.
			ExpandRecursively(_rootChapter, false);

			// Expand the root chapter only.
			_rootChapter.IsExpanded = true;
		}

		#endregion // Operations

		#region Properties

        /// <summary>
        /// Returns a read-only collection containing the root chapter
        /// of the contents, to which the TreeView can bind.
        /// </summary>
        public ReadOnlyCollection<ContentsNodeViewModel> FirstGeneration
        {
            get { return _firstGeneration; }
        }

		/// <summary>
		/// Returns the command used to execute a search in the contents.
		/// </summary>
		public ICommand SearchCommand
		{
			get { return _searchCommand; }
		}

		/// <summary>
		/// Gets/sets a fragment of the name to search for.
		/// </summary>
		public string SearchText
		{
			get { return _searchText; }
			set
			{
				// Assigning the same text keeps the enumerator, so the next search moves on to the
				// following match rather than restarting.
				if (value == _searchText) return;
				_searchText = value;
				_matchingChaptersEnumerator = null;
			}
		}

		#endregion // Properties

		#region Search Logic

		void PerformSearch()
		{
			// Example: with matches A and B, searches select A, then B; the third MoveNext fails,
			// the enumerator is rebuilt, and A is selected again.
			if (_matchingChaptersEnumerator == null || !_matchingChaptersEnumerator.MoveNext())
				VerifyMatchingChaptersEnumerator();

			if (_matchingChaptersEnumerator != null)
			{
			    ContentsNodeViewModel chapter = _matchingChaptersEnumerator.Current;
				// When the rebuilt search finds nothing, Current holds no chapter, so selection
				// stops after the message.
				if (chapter == null) return;
                // Only the immediate parent is expanded; higher ancestors keep their state.
                if (chapter.Parent != null)
                    chapter.Parent.IsExpanded = true;
				chapter.IsSelected = true;
			}
		}

		void VerifyMatchingChaptersEnumerator()
		{
		    IEnumerable<ContentsNodeViewModel> matches = FindMatches(_searchText, _rootChapter);
			_matchingChaptersEnumerator = matches.GetEnumerator();
			// This advances the fresh enumerator to its first match, so PerformSearch can read
			// Current without another MoveNext.
			if (!_matchingChaptersEnumerator.MoveNext())
			{
                MessageWindow.Show(
					"No matching names were found.", "Try Again", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Matches are produced lazily in pre-order: a chapter comes before its descendants, and
		/// siblings in Children order.
		/// </summary>
		static IEnumerable<ContentsNodeViewModel> FindMatches(string searchText, ContentsNodeViewModel chapter)
		{
			if (chapter.NameContainsText(searchText))
				yield return chapter;

		    foreach (ContentsNodeViewModel child in chapter.Children)
		    {
			    foreach (ContentsNodeViewModel match in FindMatches(searchText, child))
				    yield return match;
		    }
		}

		#endregion // Search Logic
	}
}
