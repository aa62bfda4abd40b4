/*
 * Empty Control subclass used as the base of PhotoCard.
 */
using System.Windows;
using System.Windows.Controls;

namespace BookRoom2D.Controls.Decorations
{
    public class DecorationBase : Control
    {
        public DecorationBase()
        {
        }
    }
}
