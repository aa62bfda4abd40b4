/*
 * Combo box whose items are the integers from MinSize up to, but not including, MaxSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BookRoom2D.Common
{
    class ComboSizePicker : ComboBox
    {
        public int MinSize { get; set; }
        public int MaxSize { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Runs only at initialization; MinSize 8 and MaxSize 12 list 8 to 11.
            for (int i = MinSize; i < MaxSize; i++)
            {
                this.Items.Add(i);
            }

        }
    }
}
