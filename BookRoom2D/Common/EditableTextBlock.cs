using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BookRoom2D.Common
{
    /// <summary>
    /// Shows Text as a TextBlock, and as a TextBox while IsEditing is true. Editing ends on Enter
    /// or when the box loses the keyboard focus; the edited text is then written back to Text.
    /// Both properties bind two-way by default.
    /// </summary>
    public class EditableTextBlock : Decorator
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
            "IsEditing", typeof(bool), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsEditingChanged));

        private readonly TextBlock _textBlock = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBox _textBox = new TextBox();

        public EditableTextBlock()
        {
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            _textBox.Loaded += TextBox_Loaded;
            _textBox.KeyDown += TextBox_KeyDown;
            _textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            Child = _textBlock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// Entering copies Text into the box; leaving writes the box's text back. SetCurrentValue
        /// keeps a binding on Text in place and passes the new text to its source.
        /// </summary>
        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock block = (EditableTextBlock)d;
            if ((bool)e.NewValue)
            {
                block._textBox.Text = block.Text;
                block.Child = block._textBox;
            }
            else
            {
                if (block._textBox.Text != block.Text)
                    block.SetCurrentValue(TextProperty, block._textBox.Text);
                block.Child = block._textBlock;
            }
        }

        private void EndEdit()
        {
            if (IsEditing)
                SetCurrentValue(IsEditingProperty, false);
        }

        /// <summary>
        /// The box gets the focus once it is in the tree, with its text selected.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsEditing)
            {
                _textBox.Focus();
                _textBox.SelectAll();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                EndEdit();
                e.Handled = true;
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EndEdit();
        }
    }
}
