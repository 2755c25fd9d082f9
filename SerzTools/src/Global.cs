/*
 * Keeps one shared table of text keyed by number and looks up entries, returning the caller's
 * default text for any missing key.
 */
using System;
using System.Collections.Generic;

namespace SerzTools
{
    public static class Global
    {
        private static Dictionary<int, string> langStrings;

        public static Dictionary<int, string> LanguageStrings
        {
            get { return langStrings; }
            set { langStrings = value; }
        }

        public static string RetreiveLangageItem(int key, string defaultStr)
        {
            String val;
            // The table must be assigned first; while it is null this call throws.
            if (!langStrings.TryGetValue(key, out val))
            {
                val = defaultStr;
            }
            return val;
        }
    }
}
