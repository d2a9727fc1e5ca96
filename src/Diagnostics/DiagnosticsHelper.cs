using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// A static helper class for misc diagnostics related functions.
    /// </summary>
    public static class DiagnosticsHelper
    {
        /// <summary>
        /// Converts the specified dictionary into a debug string.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>A debug string representation of the given dictionary (useful for logging and debugging).</returns>
        public static string ToDebugString<TKey, TVal>(this Dictionary<TKey, TVal> dictionary)
        {
            // Large dictionaries are shortened so log lines stay short: zero pairs give "Empty",
            // up to two are listed in full, and more show only the first pair plus a count.
            if (dictionary.Count == 0)
            {
                return "Empty";
            }

            // Two pairs {a, 1} and {b, 2} give "{a, 1}, {b, 2}", with no separator before the
            // first pair.
            if (dictionary.Count <= 2)
            {
                string toReturn = "";
                bool first = true;
                foreach (KeyValuePair<TKey, TVal> pair in dictionary)
                {
                    toReturn += (first ? "" : ", ") + "{" + pair.Key + ", " + pair.Value + "}";
                    first = false;
                }
                return toReturn;
            }

            string firstPair = "";
            KeyValuePair<TKey, TVal> dictFirst = dictionary.First();
            // For five pairs this yields "{k, v}, 4 other items". The "first" pair is whatever the
            // dictionary enumerates first, so it is not guaranteed to be the smallest or the
            // oldest key.
            firstPair += "{" + dictFirst.Key + ", " + dictFirst.Value + "}, " + (dictionary.Count - 1) + " other items";

            return firstPair;
        }

    }
}
