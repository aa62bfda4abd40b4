/*
 * Supplies drag-and-drop payloads for a ListBox of decorations. It hit-tests the mouse position
 * against the list, then walks up the visual tree from the hit element to reach either the
 * enclosing ListBoxItem, used as the data, or the enclosing DecorationBase, used as the drag
 * visual. AppendData writes the found object into the IDataObject twice: once as text and once
 * under its runtime type name. GiveFeedback, ContinueDrag and UnParent throw
 * NotImplementedException when called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using BookRoom2D.Common.DragDrop;


namespace BookRoom2D.Controls.Decorations
{
    /// <summary>
    /// 家具のデータドラッグの準備
    /// </summary>
    public class DecorationDragDataProvider : IDataDropObjectProvider
    {
        private readonly ListBox _listBox;

        public DecorationDragDataProvider(ListBox list)
        {
            _listBox = list;
        }

        /// <summary>
        /// Recursively climbs VisualTreeHelper.GetParent starting from the parent of from, so from
        /// itself is never returned. It returns the first ancestor that is a T, or null once the
        /// root is passed without a match.
        /// </summary>
        public static T FindParent<T>(DependencyObject from) where T : class
        {
            var result = default(T);
            var parent = VisualTreeHelper.GetParent(from);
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

        public DragDropProviderActions SupportedActions
        {
            get
            {
                return DragDropProviderActions.Data |
                       DragDropProviderActions.Visual |
                       DragDropProviderActions.MultiFormatData |
                       DragDropProviderActions.Unparent;
            }
        }

        /// <summary>
        /// Does nothing when GetData finds no item. Otherwise the Text format gets the XML markup
        /// or the ToString text. The object is also stored under its full type name, for example
        /// "System.Windows.Controls.ListBoxItem", so a drop target can fetch it by that string.
        /// </summary>
        public void AppendData(ref IDataObject data, MouseEventArgs e)
        {
            var info = GetData(e);

            if (info != null)
            {
                // This is an exact type comparison, so a subclass of XmlElement falls to the
                // ToString branch.
                if (info.GetType() == typeof(XmlElement))
                {
                    data.SetData(DataFormats.Text, ((XmlElement)info).OuterXml);
                }
                else
                {
                    data.SetData(DataFormats.Text, info.ToString());
                }

                data.SetData(info.GetType().ToString(), info);
            }
        }

        /// <summary>
        /// The position is taken relative to _listBox, matching the element HitTest searches. The
        /// result is the ListBoxItem container, not the bound item. It is null when nothing is hit
        /// or the hit lies outside any item.
        /// </summary>
        public object GetData(MouseEventArgs e)
        {
            var pt = e.GetPosition(_listBox);
            var hitTestResults = VisualTreeHelper.HitTest(_listBox, pt);
            if (hitTestResults != null)
            {
                return FindParent<ListBoxItem>(hitTestResults.VisualHit);
            }

            return null;
        }

        /// <summary>
        /// Uses the same hit test as GetData but searches for a DecorationBase ancestor. It returns
        /// null when the point is not inside one.
        /// </summary>
        public UIElement GetVisual(MouseEventArgs e)
        {
            var pt = e.GetPosition(_listBox);
            var hitTestResults = VisualTreeHelper.HitTest(_listBox, pt);
            if (hitTestResults != null)
            {
                return FindParent<DecorationBase>(hitTestResults.VisualHit);
            }
            return null;
        }

        public void GiveFeedback(GiveFeedbackEventArgs args)
        {
            throw new System.NotImplementedException("Forgot to check the Supported actions??");
        }

        public void ContinueDrag(QueryContinueDragEventArgs args)
        {
            throw new System.NotImplementedException("Forgot to check the Supported actions??");
        }

        public bool UnParent()
        {
            throw new System.NotImplementedException("We are passing data, nothing to unparent... what up ");
        }

    }
}
