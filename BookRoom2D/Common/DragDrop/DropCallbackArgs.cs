/*
 * Bundles a drop's payload, its source object and the WPF drag event that carried them into one
 * argument object.
 */
namespace BookRoom2D.Common.DragDrop
{
    using System.Windows;

    public class DropCallbackArgs
    {
        public object Data;
        public object Source;
        public DragEventArgs OriginalArgs;

        public DropCallbackArgs(object data, object source, DragEventArgs eventArgs)
        {
            Data = data;
            Source = source;
            OriginalArgs = eventArgs;
        }
    }
}
