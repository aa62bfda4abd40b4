/*
 * A WPF canvas acting as a desk: list box items dropped onto it are copied through XAML into
 * positioned DesktopItem children, and the Delete command removes the item that holds the command
 * source. Load and Save keep the items in an XML file under the application base directory,
 * storing each item's position, size, z-index, and its content and render transform as XAML
 * strings. The element names written by SerializeDesktopItems must match the ones
 * DeserializeDesktopItem reads. After a delete, z-indexes are renumbered 0 to n-1, so a later drop
 * given Children.Count lands above them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using BookRoom2D.Common.DragDrop;
using BookRoom2D.Windows;

namespace BookRoom2D.Controls.Desktop
{
    public class DesktopCanvas : Canvas
    {
        #region Fields...
        /// <summary>
        /// Bound to this canvas; its DropCallback event hands each completed drop to the
        /// DropCallback method below.
        /// </summary>
        private readonly DropHelper _dropHelper;
        #endregion

        #region Constructors...
        public DesktopCanvas()
        {
            // A transparent background makes the whole desk a drop target, not only its items.
            Background = Brushes.Transparent;
            _dropHelper = new DropHelper(this);
            _dropHelper.DropCallback += DropCallback;
            // Routes ApplicationCommands.Delete raised inside the canvas to the handlers at the
            // end of the class.
            CreateCommandBindings();
        }
        #endregion

        #region Dependency properties...
        /// <summary>
        /// Attached per-element value whose NaN default stands for "not set".
        /// </summary>
        public static readonly DependencyProperty DesiredWidthProperty =
            DependencyProperty.RegisterAttached("DesiredWidth", typeof(double), typeof(DesktopCanvas),
                                                new UIPropertyMetadata(double.NaN));

        public static double GetDesiredWidth(UIElement uiElement)
        {
            // A null element gives NaN, the same as an unset value; the setter likewise ignores
            // null.
            return uiElement == null ? double.NaN : (double)uiElement.GetValue(DesiredWidthProperty);
        }

        public static void SetDesiredWidth(UIElement uiElement, double value)
        {
            if (uiElement != null) uiElement.SetValue(DesiredWidthProperty, value);
        }

        public static readonly DependencyProperty DesiredHeightProperty =
            DependencyProperty.RegisterAttached("DesiredHeight", typeof(double), typeof(DesktopCanvas),
                                                new UIPropertyMetadata(double.NaN));

        public static double GetDesiredHeight(UIElement uiElement)
        {
            return uiElement == null ? double.NaN : (double)uiElement.GetValue(DesiredHeightProperty);
        }

        public static void SetDesiredHeight(UIElement uiElement, double value)
        {
            if (uiElement != null) uiElement.SetValue(DesiredHeightProperty, value);
        }
        #endregion

        #region Methods...
        private void CreateCommandBindings()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                                                   DeleteItemExecuted,
                                                   DeleteItemCanExecute));
        }

        /// <summary>
        /// Sorts children by current z-index and gives each its rank, so gaps and duplicates
        /// disappear. OrderBy is stable, so ties keep child order. Example: z-indexes 5, 2, 9
        /// become 1, 0, 2.
        /// </summary>
        private void UpdateZIndex()
        {
            // Give all item a new index between 0 and n.

            List<UIElement> orderedList = Children.Cast<UIElement>()
                                                  .OrderBy(item => GetZIndex(item))
                                                  .ToList();
            for (int i = 0; i < orderedList.Count; i++)
            {
                SetZIndex(orderedList[i], i);
            }
        }

        public void Load(string file)
        {
            XElement rootXML = null;
            try
            {
                // The file name is resolved against the application base directory, not the
                // current directory.
                rootXML = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            }
            catch (Exception e)
            {
                // Any failure to read or parse leaves rootXML null, so the next check returns with
                // the current children untouched.
                if (e is FileNotFoundException) return;
            }
            if (rootXML == null) return;

            // Clearing happens only after the file parsed, so a bad file never empties the desk.
            Children.Clear();
            IEnumerable<XElement> itemsXML =
                rootXML.Elements("DesktopItems").Elements("DesktopItem");

            foreach (XElement itemXML in itemsXML)
            {
                // Zero offsets restore positions exactly as saved. A missing child element such as
                // Width makes Element return null and throws here, leaving the desk partly loaded.
                DesktopItem item = DeserializeDesktopItem(itemXML, offsetX: 0, offsetY: 0);
                Children.Add(item);
            }
            InvalidateVisual();
        }

        public void Save(string file)
        {
            // Only DesktopItem children are written; any other child is not saved.
            IEnumerable<DesktopItem> desktopItems = Children.OfType<DesktopItem>();
            XElement desktopItemsXML = SerializeDesktopItems(desktopItems);

            XElement rootXML = new XElement("Root");
            rootXML.Add(desktopItemsXML);

            // Overwrites any existing file at the same path under the base directory.
            rootXML.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        }

        private static XElement SerializeDesktopItems(IEnumerable<DesktopItem> desktopItems)
        {
            // Each item becomes one DesktopItem element; Transform and Content hold XAML text from
            // XamlWriter, and the numbers are written by XElement in culture-invariant form to
            // match the invariant parsing on load.
            XElement desktopItemsXML = new XElement("DesktopItems",
                                                    from item in desktopItems
                                                    let contentXaml = XamlWriter.Save(item.Content)
                                                    let transform = XamlWriter.Save(item.RenderTransform)
                                                    select new XElement("DesktopItem",
                                                                        new XElement("Left", GetLeft(item)),
                                                                        new XElement("Top", GetTop(item)),
                                                                        new XElement("Width", item.Width),
                                                                        new XElement("Height", item.Height),
                                                                        new XElement("zIndex", GetZIndex(item)),
                                                                        new XElement("Transform", transform),
                                                                        new XElement("Content", contentXaml)));
            return desktopItemsXML;
        }

        /// <summary>
        /// The offsets are added only to Left and Top; a null container returns a default, empty
        /// DesktopItem.
        /// </summary>
        private static DesktopItem DeserializeDesktopItem(XContainer itemXML, double offsetX, double offsetY)
        {
            DesktopItem item = new DesktopItem();

            if (itemXML != null)
            {
                item.Width = double.Parse(itemXML.Element("Width").Value, CultureInfo.InvariantCulture);
                item.Height = double.Parse(itemXML.Element("Height").Value, CultureInfo.InvariantCulture);

                SetLeft(item, double.Parse(itemXML.Element("Left").Value, CultureInfo.InvariantCulture) + offsetX);
                SetTop(item, double.Parse(itemXML.Element("Top").Value, CultureInfo.InvariantCulture) + offsetY);
                SetZIndex(item, int.Parse(itemXML.Element("zIndex").Value));

                // Parsing the stored XAML creates new objects, so the loaded content is a fresh
                // copy, not a shared instance.
                object itemContent = XamlReader.Load(XmlReader.Create(new StringReader(itemXML.Element("Content").Value)));
                // If the XAML is not a Transform, the cast yields null and the item ends up with
                // no render transform.
                Transform itemTransform = XamlReader.Load(XmlReader.Create(new StringReader(itemXML.Element("Transform").Value))) as Transform;
                item.RenderTransform = itemTransform;
                item.Content = itemContent;
            }
            return item;
        }

        private void DropCallback(UIElement sender, DropCallbackArgs e)
        {
            // Only ListBoxItem drops are handled; anything else is ignored.
            ListBoxItem dropped = e.Data as ListBoxItem;
            if (dropped == null) return;

            // Writing the content to XAML and reading it back builds a separate copy, because a
            // WPF element can only have one logical parent and the list keeps the original.
            string content = XamlWriter.Save(dropped.Content);
            if (string.IsNullOrEmpty(content)) return;

            object newContent = XamlReader.Load(XmlReader.Create(new StringReader(content)));
            if (newContent == null) return;

            DesktopItem item = new DesktopItem
                               {
                                   Content = newContent,
                                   Width = 200
                               };
            // When the list item has no explicit height, the desk item also drops any height so it
            // sizes to its content.
            if (double.IsNaN(dropped.Height))
            {
                item.ClearValue(FrameworkElement.HeightProperty);
            }

            Point dropPosition = e.OriginalArgs.GetPosition(this);
            // Clamped to 0 so a drop position left of or above the canvas origin still places the
            // item on the canvas.
            SetLeft(item, Math.Max(0, dropPosition.X));
            SetTop(item, Math.Max(0, dropPosition.Y));
            // Read before Add, so with n children the new item gets z-index n.
            SetZIndex(item, Children.Count);

            Children.Add(item);
            item.Focus();
        }
        #endregion

        #region Command handlers...

        private void DeleteItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UIElement element = e.Source as UIElement;
            // Walks up the visual tree from the command source until it reaches the enclosing
            // DesktopItem or runs out of parents.
            while (!(element is DesktopItem))
            {
                if (element == null) break;
                // Walk up the tree to find the item we're in
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }

            if (element != null)
            {
                // An item showing a SoftCoverBook is protected: the user gets a message and
                // nothing is removed.
                if (((DesktopItem)element).Content is SoftCoverBook)
                {
                    MessageWindow.Show("This desktop item can't be deleted. \nIt's the default desktop item" , "Desktop Item");
                    return;
                }
            }

            Children.Remove(element);
            // Renumbers the remaining z-indexes to fill the gap left by the removed item.
            UpdateZIndex();
        }

        private void DeleteItemCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; whether an item may be deleted is decided in DeleteItemExecuted.
            e.CanExecute = true;
        }
        #endregion
    }
}
