// Stand-in for the outside Transitionals assembly: the base of its transitions.
// Only what the program calls; the transitions below do the real animation.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Transitionals
{
    /// <summary>
    /// Moves from the old content to the new one inside a TransitionElement
    /// </summary>
    public abstract class Transition : DependencyObject
    {
        /// <summary>
        /// How long a transition takes
        /// </summary>
        protected static readonly Duration Duration = new Duration(TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// Animate oldContent out and newContent in, both children of the element's host; call done when finished
        /// </summary>
        protected internal abstract void BeginTransition(Size size, ContentPresenter oldContent, ContentPresenter newContent, Action done);
    }
}
