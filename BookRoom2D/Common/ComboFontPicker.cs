/*
 * Fills a combo box with the system font families, sorted by display name. Each family is wrapped
 * in a list item that fixes its display name once, from the family's localized names, when the
 * item is built. The combo box shows that name and sorts by it, ignoring case under the current
 * culture. Item equality uses the same comparison.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Globalization;

namespace BookRoom2D.Common
{
    class ComboFontPicker : ComboBox
    {
        public ComboFontPicker()
        {
            ICollection<FontFamily> families = Fonts.SystemFontFamilies;

            if (families != null)
            {
                // The array is sized to the collection's count, so each family fills exactly one
                // slot in the order the collection enumerates them.
                FontFamilyListItem[] listItems = new FontFamilyListItem[families.Count];
                int i = 0;
                foreach (FontFamily f in families)
                    listItems[i++] = new FontFamilyListItem(f);

                // Array.Sort calls the items' IComparable.CompareTo, so "arial" and "Arial"
                // compare equal and their relative order is not fixed.
                Array.Sort(listItems);
                foreach (FontFamilyListItem item in listItems)
                    Items.Add(item);
            }
        }
    }

    class FontFamilyListItem : IComparable
    {
        private readonly String _displayName;

        public FontFamily FontFamily { get; set; }

        public FontFamilyListItem(FontFamily fontFamily)
        {
            // The name is resolved here only, so a later FontFamily assignment changes neither the
            // shown text nor the sorting or equality.
            _displayName = GetDisplayName(fontFamily);
            FontFamily = fontFamily;
        }

        public override String ToString()
        {
            return _displayName;
        }

        /// <summary>
        /// The other object is compared through its ToString, so any object whose text matches this
        /// display name, ignoring case, compares as 0.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            return String.Compare(_displayName, obj.ToString(), true, CultureInfo.CurrentCulture);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (GetType() != obj.GetType())
                return false;

            if (String.Compare(_displayName, obj.ToString(), true, CultureInfo.CurrentCulture) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Only the first typeface that yields a glyph typeface decides the result; a family with
        /// none gives false.
        /// </summary>
        internal static bool IsSymbolFont(FontFamily fontFamily)
        {
            foreach (Typeface typeface in fontFamily.GetTypefaces())
            {
                GlyphTypeface glyphTypeface;
                if (typeface.TryGetGlyphTypeface(out glyphTypeface))
                    return glyphTypeface.Symbol;
            }
            return false;
        }

        internal static string GetDisplayName(FontFamily family)
        {
            return NameDictionaryHelper.GetDisplayName(family.FamilyNames);
        }
    }
}
