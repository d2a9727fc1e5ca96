using System;
using log4net;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Text.RegularExpressions;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    /// <summary>
    /// This class provides static helper methods to generate lines of
    /// prediction text that are later shown in tooltips.
    /// </summary>
    internal static class PredictionTextHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PredictionTextHelper));
        private static readonly string[] SplitByNewLineArr = new string[] { Environment.NewLine, "\n" };
        /// <summary>
        /// Groups are: 1 text before the tag, 2 the em count, 3 the indented text, 4 the text
        /// after. The match is greedy, so the last indent tag on a line is the one that is found.
        /// </summary>
        private static readonly Regex ExistingIndentRegex = 
            new Regex(@"(.*)<indent=([0-9]*)em>(.*)</indent>(.*)", RegexOptions.Compiled );

        /// <summary>
        /// Consistent indent amount from 'if' bullet text start position
        /// </summary>
        private const int IndentSize = 4;

        /// <summary>
        /// Indents a bullet point item. Can be used with multiple lines
        /// because a regex checks if we are already indented, and if so
        /// modifies the indent amount rather than just mindlessly wrapping
        /// </summary>
        public static string Indent(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            string indentText = null;
            // Only Environment.NewLine is checked here, but the split also breaks on a bare "\n".
            // Text holding only "\n" is therefore wrapped as one line.
            if (!text.Contains(Environment.NewLine))
            {
                indentText = IndentLine(text);
            }
            else
            {
                var splitText = text.Split(SplitByNewLineArr, StringSplitOptions.None);
                for (var i = 0; i < splitText.Length; i++)
                {
                    indentText += IndentLine(splitText[i]);
                    // Lines are rejoined with Environment.NewLine, so any bare "\n" separators
                    // become the platform newline.
                    if (i < splitText.Length - 1) indentText += Environment.NewLine;
                }
            }
            return indentText;
        }

        /// <summary>
        /// Changes the state of the current line to a bullet point.
        /// i.e., starts it with '- ' so it is displayed with a dash
        /// in the tooltip.
        /// </summary>
        public static string Bullet(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            string bulletedText = null;
            var lines = text.Split(SplitByNewLineArr, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                // Empty lines are kept as they are and get no dash, so blank spacing survives.
                if (i != 0) bulletedText += Environment.NewLine;
                //Don't prefix line if we are already prefixed or indented.
                if ((!string.IsNullOrEmpty(lines[i]) && !lines[i].StartsWith("- ")) &&
                    !ExistingIndentRegex.IsMatch(lines[i]))
                    bulletedText += "- ";
                bulletedText += lines[i];
            }
            return bulletedText;
        }

        /// <summary>
        /// Returns a display name of an in-game entity
        /// </summary>
        public static string GetName(Type entityType)
        {
            var typeKey = $"Type.{entityType.Name}";
            // A missing type key falls back to "Type.Unknown" rather than returning the key or
            // null.
            if (Parameters.IsKeyPresentWithValue(typeKey))
                return Parameters.GetString(typeKey);
            else
                return Parameters.GetString("Type.Unknown");
        }

        /// <summary>
        /// Returns a display name of an in-game entity given a generic type
        /// </summary>
        public static string GetName<T>()
        {
            return GetName(typeof(T));
        }

        /// <summary>
        /// Returns a plural version of GetName
        /// </summary>
        public static string GetNamePlural(Type entityType)
        {
            // The plural lookup falls back to the singular unknown key, not a plural one.
            var typeKey = $"Type.{entityType.Name}.Plural";
            if (Parameters.IsKeyPresentWithValue(typeKey))
                return Parameters.GetString(typeKey);
            else
                return Parameters.GetString("Type.Unknown");
        }

        /// <summary>
        /// Returns a plural version of GetName given a generic type
        /// </summary>
        public static string GetNamePlural<T>()
        {
            return GetNamePlural(typeof(T));
        }

        /// <summary>
        /// Takes a single line of IF text and indents it by an extra
        /// amount
        /// </summary>
        private static string IndentLine(string line)
        {
            //If we are already indented update the size instead of rewrap.
            var match = ExistingIndentRegex.Match(line);
            if (match.Success)
            {
                int newIndent;
                // An empty em count, as in "<indent=em>", parses as 0. That line then becomes 4em.
                if (!int.TryParse(match.Groups[2].Value, out newIndent)) newIndent = 0;
                newIndent += IndentSize;
                return $"{match.Groups[1].Value}<indent={newIndent}em>{match.Groups[3].Value}</indent>{match.Groups[4].Value}";
            }
            // Example: "Gain 5" becomes "<indent=4em>Gain 5</indent>". Indenting that result again
            // gives 8em instead of a second wrapper.
            return $"<indent=" + IndentSize + $"em>{line}</indent>";
        }
    }
}
