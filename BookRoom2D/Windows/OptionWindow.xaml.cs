/*
 * Options dialog that copies the user settings into its controls when it is initialized and writes
 * them back only when OK is pressed. Named choices such as shelf transition, page texture and
 * background are stored as name strings and matched back to list items through ListContains, which
 * relies on each view model's Equals. Numeric combos go through ComboTextToValue, which clamps
 * typed text to the picker's range and falls back to the previous setting when parsing fails.
 */
namespace BookRoom2D.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using BookRoom2D.Common;
    using BookRoom2D.Properties;
    using Transitionals;
    using Transitionals.Transitions;

    public partial class OptionWindow
    {
        public OptionWindow()
        {
            InitializeComponent();
        }

        public OptionWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        /// <summary>
        /// Sets the owner before showing the window modally, so the dialog belongs to that window,
        /// and returns the dialog result as a plain bool.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            this.Owner = owner;
            return base.ShowDialog().Value;
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape closes the window without running OnOK, so no setting changes.
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging anywhere on the window moves it; DragMove must be called while the left
            // button is down.
            this.DragMove();
        }

        /// <summary>
        /// Searches the list one item at a time using Equals rather than reference identity, so a
        /// probe object carrying only a name can find the matching item. Returns -1 when nothing
        /// matches.
        /// </summary>
        private static int ListContains(ItemCollection list, object newObject)
        {
            var i = 0;
            foreach (var obj in list)
            {
                if (obj.Equals(newObject))
                    return i;

                i++;
            }

            return -1;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (Settings.Default.ShelfTransition == null)
            {
                this.cbShelfAnimation.SelectedItem = new TransitionViewModel
                {
                    Transition = new TranslateTransition(),
                    TransName = "Translate"
                };
            }
            else
            {
                // The probe sets only TransName, which is all TransitionViewModel.Equals compares.
                // An unknown saved name yields -1, which leaves no item selected.
                int idx = ListContains(this.cbShelfAnimation.Items,
                                       new TransitionViewModel {TransName = Settings.Default.ShelfTransition});
                this.cbShelfAnimation.SelectedIndex = idx;
            }

            this.ckEnablePageAnimation.IsChecked = Settings.Default.EnablePageAnimation;

            this.cbTextColor.SelectedColor = Settings.Default.BookTextFontColor;

            if (Settings.Default.BookTextFont == null)
                this.cbTextFont.SelectedItem = new FontFamilyListItem(SystemFonts.MessageFontFamily);
            else
                this.cbTextFont.SelectedItem = new FontFamilyListItem(Settings.Default.BookTextFont);

            this.cbTextSize.SelectedItem = (int) Settings.Default.BookTextSize;
            this.cbHighlightColor.SelectedColor = Settings.Default.BookTextHighlightColor;

            // A stored -1 stands for automatic line height, which the picker shows as NaN.
            if (Settings.Default.PageLineHeight == -1)
                this.cbPageLineHeight.SelectedItem = Double.NaN;
            else
                this.cbPageLineHeight.SelectedItem = (int) Settings.Default.PageLineHeight;

            this.cbPageMargin.SelectedItem = (int) Settings.Default.PageMargin;
            this.ckTextBold.IsChecked = Settings.Default.BookTextBold;

            if (Settings.Default.PageTexture == null)
            {
                this.cbPageTexture.SelectedItem = new BrushViewModel
                {
                    Brush = new SolidColorBrush(Colors.Gray),
                    BrushName = "Gray"
                };
            }
            else
            {
                // Page texture is matched by BrushName in the same way as the transition, and so
                // is the background below. An unmatched name leaves the selection at -1.
                int idx = ListContains(this.cbPageTexture.Items,
                                       new BrushViewModel {BrushName = Settings.Default.PageTexture});
                this.cbPageTexture.SelectedIndex = idx;
            }

            if (Settings.Default.BookRoomBackground == null)
            {
                this.cbBookRoomBackground.SelectedItem = new BrushViewModel
                {
                    Brush = new SolidColorBrush(Colors.Gray),
                    BrushName = "Gray"
                };
            }
            else
            {
                int idx = ListContains(this.cbBookRoomBackground.Items,
                                       new BrushViewModel {BrushName = Settings.Default.BookRoomBackground});
                this.cbBookRoomBackground.SelectedIndex = idx;
            }
        }

        /// <summary>
        /// Turns the combo's typed text into an int within the picker's range. When the text does
        /// not parse, it returns the old setting truncated to int. For example, with MinSize 8 and
        /// MaxSize 72, "100" gives 72, "4" gives 8 and "12.7" gives 12.
        /// </summary>
        private static int ComboTextToValue(ComboSizePicker combo, double value)
        {
            try
            {
                // Double.Parse follows the current culture and throws on empty or non-numeric
                // text, which the catch turns into the old value.
                double val = Double.Parse(combo.Text);
                // "NaN" (an automatic line height) passes no clamp: the previous value stays.
                if (Double.IsNaN(val))
                    return (int) value;
                if (val > combo.MaxSize && val >= combo.MinSize)
                    val = combo.MaxSize;
                else if (val < combo.MinSize)
                    val = combo.MinSize;

                return (int) val;
            }
            catch (Exception)
            {
                return (int) value;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Settings.Default.EnablePageAnimation = ckEnablePageAnimation.IsChecked.Value;
            var fontItem = this.cbTextFont.SelectedItem as FontFamilyListItem;
            // The font is written only when the selected family is a different object from the
            // stored one.
            if (fontItem != null && !ReferenceEquals(Settings.Default.BookTextFont, fontItem.FontFamily))
                Settings.Default.BookTextFont = fontItem.FontFamily;

            if (Settings.Default.BookTextFontColor != this.cbTextColor.SelectedColor)
                Settings.Default.BookTextFontColor = this.cbTextColor.SelectedColor;

            // Each size setting is rebuilt from the combo's text rather than its selected item, so
            // a value the user typed is kept.
            Settings.Default.BookTextSize = ComboTextToValue(this.cbTextSize, Settings.Default.BookTextSize);
            Settings.Default.PageLineHeight = ComboTextToValue(this.cbPageLineHeight, Settings.Default.PageLineHeight);
            Settings.Default.PageMargin = ComboTextToValue(this.cbPageMargin, Settings.Default.PageMargin);
            Settings.Default.BookTextHighlightColor = this.cbHighlightColor.SelectedColor;
            if (Settings.Default.BookTextBold != ckTextBold.IsChecked.Value)
                Settings.Default.BookTextBold = ckTextBold.IsChecked.Value;

            // Page texture, background and transition settings keep their old names when a combo
            // does not hold the matching view model, since only non-null casts are stored.
            var brush = this.cbPageTexture.SelectedItem as BrushViewModel;

            if (brush != null)
                Settings.Default.PageTexture = brush.BrushName;

            brush = this.cbBookRoomBackground.SelectedItem as BrushViewModel;

            if (brush != null)
                Settings.Default.BookRoomBackground = brush.BrushName;

            var transition = this.cbShelfAnimation.SelectedItem as TransitionViewModel;
            if (transition != null)
                Settings.Default.ShelfTransition = transition.TransName;

            this.Close();
        }
    }

    /// <summary>
    /// List item pairing a transition with its display name. Two items are equal when they share a
    /// TransName, whatever their Transition holds.
    /// </summary>
    public class TransitionViewModel
    {
        public Transition Transition { get; set; }
        public string TransName { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (GetType() != obj.GetType()) return false;
            if (((TransitionViewModel)obj).TransName == this.TransName)
                return true;
            return false;
        }
    }
}
