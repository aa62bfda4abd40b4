using System.Windows;

namespace BookRoom2D.Common.DragDrop
{
    public delegate void DropCallbackDelegate(UIElement sender, DropCallbackArgs e);

    /// <summary>
    /// Makes an element a drop target for the <see cref="DragDataWrapper"/> a <see cref="DragHelper"/>
    /// drags, and hands the unwrapped data to <see cref="DropCallback"/>.
    /// </summary>
    public class DropHelper
    {
        private readonly UIElement _target;

        public event DropCallbackDelegate DropCallback;

        public DropHelper(UIElement target)
        {
            _target = target;
            _target.AllowDrop = true;
            _target.DragEnter += OnDragOver;
            _target.DragOver += OnDragOver;
            _target.Drop += OnDrop;
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(typeof(DragDataWrapper)) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The drop reports a copy: the drag source keeps what was dragged.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var wrapper = e.Data.GetData(typeof(DragDataWrapper)) as DragDataWrapper;
            if (wrapper == null) return;

            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
            if (DropCallback != null)
            {
                DropCallback(_target, new DropCallbackArgs(wrapper.Data, wrapper.Source, e));
            }
        }
    }
}
