/*
 * Picks a localized display name for the current UI culture from a dictionary keyed by language.
 * Both GetDisplayName overloads first try an exact key lookup. If that fails, they score every
 * entry with GetRelatedness and keep the best one. GetRelatedness turns both tags into CultureInfo
 * objects and compares tag prefixes and parent cultures, giving 2, 1 or 0. TrimSuffix and
 * IsPrefixOf do the string work on the IETF tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Markup;

namespace BookRoom2D.Common
{
    internal static class NameDictionaryHelper
    {
        public static string GetDisplayName(LanguageSpecificStringDictionary nameDictionary)
        {
            // The current UI culture is turned into an XmlLanguage so it can be used as a key in
            // the dictionary and passed to GetRelatedness.
            XmlLanguage currentUICultureXmlLang = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);

            string value;
            // An exact key match wins at once, so no scoring is done.
            if (nameDictionary.TryGetValue(currentUICultureXmlLang, out value))
                return value;

            // Pick the item with the highest 'Relatedness'.
            int bestRelatedness = -1;
            // An empty dictionary skips the loop and returns this empty string. Because scores are
            // never below 0, a non-empty dictionary always returns some entry's value.
            string bestValue = string.Empty;

            foreach (KeyValuePair<XmlLanguage, string> entry in nameDictionary)
            {
                int relatedness = GetRelatedness(entry.Key, currentUICultureXmlLang);
                // The comparison is strict, so among entries with equal scores the first one in
                // enumeration order is kept.
                if (relatedness > bestRelatedness)
                {
                    bestRelatedness = relatedness;
                    bestValue = entry.Value;
                }
            }
            return bestValue;
        }

        public static string GetDisplayName(IDictionary<CultureInfo, string> nameDictionary)
        {
            string value;
            // Here the lookup uses the CultureInfo itself, so an entry must compare equal to
            // CurrentUICulture to match.
            if (nameDictionary.TryGetValue(CultureInfo.CurrentUICulture, out value))
                return value;

            // Pick the item with the highest 'Relatedness'.
            int bestRelatedness = -1;
            string bestValue = string.Empty;

            XmlLanguage currentUICultureXmlLang = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
            foreach (KeyValuePair<CultureInfo, string> entry in nameDictionary)
            {
                // Each CultureInfo key goes through its IETF tag, so it is scored exactly like the
                // XmlLanguage overload scores its keys.
                int relatedness = GetRelatedness(XmlLanguage.GetLanguage(entry.Key.IetfLanguageTag), currentUICultureXmlLang);
                if (relatedness > bestRelatedness)
                {
                    bestRelatedness = relatedness;
                    bestValue = entry.Value;
                }
            }
            return bestValue;
        }

        /// <summary>
        /// Worked example with user "en-US". Key "en" gets 2, because IsPrefixOf("en","en-US") is
        /// true. Key "en-GB" fails both tests for 2: the user's parent culture "en" is not "en-GB".
        /// It then gets 1, because TrimSuffix("en-US") is "en", which is a prefix of "en-GB".
        /// </summary>
        private static int GetRelatedness(XmlLanguage keyLang, XmlLanguage userLang)
        {
            try
            {
                CultureInfo keyCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
                CultureInfo userCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);
                // A specific user culture is replaced by its parent (en-US becomes en). A neutral
                // key such as "en" then equals it, and a specific key can match through
                // keyCulture.Parent.
                if (!userCulture.IsNeutralCulture)
                    userCulture = userCulture.Parent;

                // "2": good, specific match
                if (IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag) || userCulture.Equals(keyCulture))
                    return 2;

                // "1": partial, but inexact match (e.g. en-US vs. en-GB)
                if (IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag) || userCulture.Equals(keyCulture.Parent))
                    return 1;
            }
            catch (ArgumentException)
            {
                // XmlLanguage can create an object for any RFC3066-compliant string,
                // but GetCultureInfoByIetfLanguageTag throws for an unknown culture
            }

            // This is also the result whenever either tag has no known culture and the catch is
            // taken.
            return 0; // "0": not related at all
        }

        /// <summary>
        /// Drops the last dash segment, so "zh-Hant-TW" becomes "zh-Hant". A tag with no dash, or
        /// whose only dash is at index 0, comes back unchanged.
        /// </summary>
        private static string TrimSuffix(string tag)
        {
            int dash = tag.LastIndexOf('-');
            if (dash > 0)
                return tag.Substring(0, dash);
            return tag;
        }

        /// <summary>
        /// True only when prefix is strictly shorter, the next character of tag is '-', and the
        /// leading characters match ordinally and case-sensitively. So "en" is a prefix of "en-US"
        /// but not of "eng" or of "en" itself.
        /// </summary>
        private static bool IsPrefixOf(string prefix, string tag)
        {
            return prefix.Length < tag.Length
                && tag[prefix.Length] == '-'
                && string.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0;
        }
    }
}
