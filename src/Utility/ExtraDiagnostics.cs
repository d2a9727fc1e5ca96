/*
 * Builds debug text by concatenating one "Key: ... -> Value: ..." entry per dictionary pair with
 * no separator, expanding enumerable values through the sequence overload, which writes null
 * elements as "NULL" and joins them with ExtraText.CreateSeriesSentencePart.
 */
using System.Collections;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// Extra stuff for diagnostics and debugging.
    /// </summary>
    internal static class ExtraDiagnostics
    {
        public static string Dump<U, V>(IDictionary<U, V> dictionary)
        {
            var ret = "";
            foreach (var kvPair in dictionary)
            {
                // A string value also implements IEnumerable, so it takes the second branch and is
                // dumped one character at a time.
                var enumerable = kvPair.Value as IEnumerable;
                if (enumerable == null) { ret += "Key: " + kvPair.Key.ToString() + " -> Value: " + kvPair.Value.ToString(); }
                else { ret += "Key: " + kvPair.Key.ToString() + " -> Value: " + Dump(enumerable); }
            }
            return ret;
        }

        public static string Dump(IEnumerable enumerable)
        {
            var elements = new List<string>();
            foreach (var element in enumerable)
            {
                if (element == null) { elements.Add("NULL"); }
                else { elements.Add(element.ToString()); }
            }
            return ExtraText.CreateSeriesSentencePart(elements);
        }
    }
}
