/*
 * Carries one drag: the source element, the dragged object, the AllowChildrenRemove flag and an
 * IDataDropObjectProvider.
 */
using System;
using System.Windows;

namespace BookRoom2D.Common.DragDrop
{
    public class DragDataWrapper
    {
        public DependencyObject Source;
        public Object Data;
        public bool AllowChildrenRemove;
        public IDataDropObjectProvider Shim;
    }
}
