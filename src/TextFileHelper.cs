/*
 * Reads key/text pairs from CSV files and builds text reports from them. GetText and
 * GenerateWordCountReport read each .csv directly in the core mod folder, then each name in
 * ConfigCSVFileList under the config folder. Every file goes through CountWords, which keeps
 * running naive and filtered word totals and a shared set of texts already seen. The word-count
 * report writes per-file and total counts to wordcount.txt. The close-matches report gathers
 * unique texts from core mod files only, compares every ordered pair by edit distance, and writes
 * up to 1000 of the closest pairs to similarkeys.txt; both reports then open their file through
 * the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Utility;
using LumenWorks.Framework.IO.Csv;

namespace Telmetra.StarDynasties.Engine
{
    public static class TextFileHelper
    {
        /// <summary>
        /// Gets the key-text pairs for all text included in .csv files inside the /assets/text/ directory.
        /// It assumes the first column is the key, and then all subsequent columns with headers are text.
        /// If there are only two columns, it assumes that the second column is text and no more columns
        /// are to be parsed.
        /// </summary>
        public static List<KeyTextPair> GetText(string pathToCoreMod, string pathToConfigDir, out int filteredCount, bool filterDuplicates = true)
        {
            // The set and list are shared across every file, so a text already kept from one file
            // is dropped when it appears in a later one; only filteredCount reaches the caller.
            var uniqueStringSet = new HashSet<string>();
            var uniqueStringList = new List<KeyTextPair>();

            var naiveCount = 0;
            filteredCount = 0;

            var textContentFiles = Directory.GetFiles(pathToCoreMod, "*.csv");
            for (int i = 0; i < textContentFiles.Length; i++)
            {
                var textContentFile = textContentFiles[i];
                CountWords(textContentFile, ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList, filterDuplicates);
            }

            // Config paths are built by plain concatenation, so pathToConfigDir must end with a
            // directory separator.
            for (int i = 0; i < ConfigCSVFileList.Count; i++)
                CountWords(pathToConfigDir + ConfigCSVFileList[i], ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList, filterDuplicates);

            return uniqueStringList;
        }

        #region WORD COUNT #####################################################################
        public static void GenerateWordCountReport(string pathToCoreMod, string pathToConfigDir)
        {
            // Starting at null works because C# string concatenation treats null as empty.
            string report = null;

            int naiveCount = 0;
            int filteredCount = 0;

            var textContentFiles = Directory.GetFiles(pathToCoreMod, "*.csv");

            var uniqueStringSet = new HashSet<string>();
            var uniqueStringList = new List<KeyTextPair>();

            for(int i = 0; i < textContentFiles.Length; i++)
            {
                var textContentFile = textContentFiles[i];
                report += GetWordCountReportForFile(textContentFile, ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList);
            }
                
            for (int i = 0; i < ConfigCSVFileList.Count; i++)
                report += GetWordCountReportForFile(pathToConfigDir + ConfigCSVFileList[i], ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList);

            report += Environment.NewLine + "Total Naive Count: " + naiveCount;
            report += Environment.NewLine + "Total Filtered Count: " + filteredCount;

            // The name is relative, so the report lands in the current working directory.
            File.WriteAllText("wordcount.txt", report);
            // netstandard runs the file itself unless the shell is asked to open it.
            Process.Start(new ProcessStartInfo("wordcount.txt") { UseShellExecute = true });
        }

        /// <summary>
        /// Counts into fresh per-file totals and then adds them to the running totals; since the
        /// unique set is shared, a file's filtered count leaves out texts already kept from earlier
        /// files.
        /// </summary>
        private static string GetWordCountReportForFile(string filename, ref int naiveCount, ref int filteredCount, 
            HashSet<string> uniqueStringSet, List<KeyTextPair> uniqueStringList)
        {
            int naiveFileCount = 0;
            int filteredFileCount = 0;
            CountWords(filename, ref naiveFileCount, ref filteredFileCount, uniqueStringSet, uniqueStringList);

            naiveCount += naiveFileCount;
            filteredCount += filteredFileCount;

            return filename + Environment.NewLine +
                "Naive Count: " + naiveFileCount + Environment.NewLine +
                "Filtered Count: " + filteredFileCount + Environment.NewLine + Environment.NewLine;
        }

        private static void CountWords(string filename, ref int naiveCount, ref int filteredCount,
            HashSet<string> uniqueStringSet, List<KeyTextPair> uniqueStringList, bool filterDuplicates = true)
        {
            // The reader takes the first row as headers, splits on commas, uses double quotes for
            // quoting and escaping, skips lines starting with '#', and keeps surrounding
            // whitespace.
            using (var csv = new CsvReader(new StreamReader(filename), true, ',', '"', '"', '#', ValueTrimmingOptions.None))
            {
                if(csv.FieldCount < 2)
                    throw new InvalidOperationException(filename + " is not a CSV file with two or more columns");

                bool containsDuplicateKeys = csv.FieldCount > 2;
                var headers = csv.GetFieldHeaders();

                // A two-column file keeps a row only if its text is non-empty and its key neither
                // ends in ".ModifierImpact" or ".Update.Help" nor contains "DEBUG.".
                while (csv.ReadNextRecord())
                {
                    // With more than two columns, each non-empty column whose header is in
                    // ColumnsContainingText becomes its own entry, keyed by the first column plus
                    // the header; for example, key "Foo" under header "Title" gives "Foo.Title".
                    if(containsDuplicateKeys)
                    {
                        for(int i = 1; i < headers.Length; i++)
                        {
                            if(!string.IsNullOrEmpty(csv[i]) && ColumnsContainingText.Contains(headers[i]))
                                AppendToList(csv[0] + "." + headers[i], csv[i], ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList, filterDuplicates);
                        }
                    }
                    else if(!string.IsNullOrEmpty(csv[1]) &&
                        !csv[0].EndsWith(".ModifierImpact") &&
                        !csv[0].EndsWith(".Update.Help") &&
                        !csv[0].Contains("DEBUG."))
                        AppendToList(csv[0], csv[1], ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList, filterDuplicates);
                    
                }
            }
        }

        private static void AppendToList(string key, string text, ref int naiveCount, ref int filteredCount,
            HashSet<string> uniqueStringSet, List<KeyTextPair> uniqueStringList, bool filterDuplicates)
        {
            // Every row that reaches this point adds to naiveCount, whether it is a duplicate or
            // not.
            int textWordCount = (CountWords(text));
            naiveCount += textWordCount;

            // Short-circuiting matters here: the set is only touched when filtering is on and the
            // key is filterable, so an exempt key's text never enters the set. For example, "Yes"
            // under two filterable keys adds its words to naiveCount twice and to filteredCount
            // once, and only the first key is listed.
            if (!filterDuplicates || !IsFilterable(key) || uniqueStringSet.Add(text))
            {
                uniqueStringList.Add(new KeyTextPair(key, text));
                filteredCount += textWordCount;
            }
        }

        /// <summary>
        /// Any keys that contain parameterized substitution effectively cause duplication because they
        /// may be substituted in hundreds of different ways.
        /// </summary>
        private static bool IsFilterable(string key)
        {
            // Only these two keys are exempt from duplicate filtering.
            if (key == "Character.Title.Archon.Spouse.Female" || key == "Character.Title.Archon.Spouse.Male")
                return false;
            return true;
        }

        /// <summary>
        /// Counts each place where a non-whitespace character follows whitespace or the start of
        /// the string; "  two  words " gives 2, and an empty or all-space string gives 0.
        /// </summary>
        internal static int CountWords(string s)
        {
            int c = 0;
            bool blank = true;

            for (int i = 0; i < s.Length; i++)
            {
                var isWhiteSpace = char.IsWhiteSpace(s[i]);

                if (blank && !isWhiteSpace)
                {
                    c++;
                }

                blank = isWhiteSpace;
            }

            return c;
        }
#endregion


        #region Close Matches Report #####################################################################
        /// <summary>
        /// Deletes what ParametersRegex matches between delimiters, so "Hello {Name}" becomes
        /// "Hello {}" and "{A, B}" becomes "{,}". A string with no '{' is returned unchanged even
        /// if it has parentheses.
        /// </summary>
        static string GetCollapsedString(string source)
        {
            if (!source.Contains('{'))
                return source;
            return ParametersRegex.Replace(source, "");
        }

        public static void GenerateCloseMatchesReport(string pathToCoreMod)
        {
            string report = null;

            int naiveCount = 0;
            int filteredCount = 0;

            var uniqueStringSet = new HashSet<string>();
            var uniqueStringList = new List<KeyTextPair>();

            // Only core mod files are read here, and only texts that entered the set (those kept
            // under filterable keys) are compared.
            var textContentFiles = Directory.GetFiles(pathToCoreMod, "*.csv");
            foreach (var textContentFile in textContentFiles)
                CountWords(textContentFile, ref naiveCount, ref filteredCount, uniqueStringSet, uniqueStringList);

            var matchList = IdentifyCloseMatches(uniqueStringSet.ToList());

            // Both orders of a pair can appear with different scores, and only the first 1000
            // sorted entries are written; the printed similarity is 1 minus the normalized
            // distance, so 0.25 prints as 0.75.
            for (int i = 0; i < Math.Min(1000, matchList.Count); i++)
                { 
                    // Find returns the first list entry with equal text, so when several keys
                    // share a text, only that first key is shown.
                    report += "Similarity Metric: " + (1 - matchList[i].DistanceNormalized).ToString("n2") + Environment.NewLine +
                    uniqueStringList.Find(t => t.Text == matchList[i].StringA).Key + ": " + matchList[i].StringA + Environment.NewLine +
                    uniqueStringList.Find(t => t.Text == matchList[i].StringB).Key + ": " + matchList[i].StringB + Environment.NewLine + Environment.NewLine;
                }

            File.WriteAllText("similarkeys.txt", report);
            Process.Start(new ProcessStartInfo("similarkeys.txt") { UseShellExecute = true });
        }

        class CloseMatch
        {
            public readonly string StringA;
            public readonly string StringB;
            public readonly int Distance;
            public readonly float DistanceNormalized;

            public CloseMatch(string stringA, string stringB, int distance, float distanceNormalized)
            {
                StringA = stringA;
                StringB = stringB;
                Distance = distance;
                DistanceNormalized = distanceNormalized;
            }
        }

        private static List<CloseMatch> IdentifyCloseMatches(List<string> stringList)
        {
            List<CloseMatch> matchList = new List<CloseMatch>();

            for (int i = 0; i < stringList.Count; i++)
            {
                for (int j = 0; j < stringList.Count; j++)
                {
                    if (i != j)
                    {
                        int distance = EditDistance(stringList[i], stringList[j]);
                        // Dividing by the second string's length makes the score depend on order:
                        // "cat" against "cart" gives 1/4 = 0.25, while "cart" against "cat" gives
                        // 1/3 ≈ 0.33; pairs under 0.5 are kept.
                        float distanceNormalized = (float)distance / stringList[j].Length;
                        if (distanceNormalized < 0.5f)
                            matchList.Add(new CloseMatch(stringList[i], stringList[j], distance, distanceNormalized));
                    }
                }
            }

            matchList.Sort((m1, m2) => m1.DistanceNormalized.CompareTo(m2.DistanceNormalized));

            return matchList;
        }

        /// <summary>
        /// Computes a dynamic-programming edit distance over insertions, deletions and
        /// substitutions, plus a check for swapped adjacent characters; identical strings give 0,
        /// and an empty side gives the other side's length.
        /// </summary>
        private static int EditDistance(string original, string modified)
        {
            if (original == modified)
                return 0;

            int lenOriginal = original.Length;
            int lenModified = modified.Length;
            if (lenOriginal == 0 || lenModified == 0)
            {
                if (lenOriginal != 0) return lenOriginal;
                return lenModified;
            }

            var matrix = new int[lenOriginal + 1, lenModified + 1];

            for (int i = 1; i <= lenOriginal; i++)
            {
                matrix[i, 0] = i;
                for (int j = 1; j <= lenModified; j++)
                {
                    int cost = (modified[j - 1] == original[i - 1]) ? 0 : 1;
                    // Row 0 is filled during the first outer pass, each cell just before it is
                    // read; column 0 is set at the top of each row, and matrix[0,0] keeps its
                    // default of 0.
                    if (i == 1)
                        matrix[0, j] = j;

                    var values = new[] {
                        matrix[i - 1, j] + 1,
                        matrix[i, j - 1] + 1,
                        matrix[i - 1, j - 1] + cost
                    };
                    matrix[i, j] = values.Min();

                    // When the last two characters are swapped, the cell may take matrix[i-2, j-2]
                    // + cost instead; tracing "ab" against "ba", this turns the final 2 into 1.
                    if (i > 1 && j > 1 && original[i - 1] == modified[j - 2] && original[i - 2] == modified[j - 1])
                        matrix[i, j] = Math.Min(matrix[i, j], matrix[i - 2, j - 2] + cost);
                }
            }

            return matrix[lenOriginal, lenModified];
        }
        #endregion

        public struct KeyTextPair
        {
            public readonly string Key;
            public readonly string Text;

            public KeyTextPair(string key, string text)
            {
                this.Key = key;
                this.Text = text;
            }
        }

        /// <summary>
        /// Matches the text after '{', '(' or ',' up to the next '}', ')' or ','; lookaround keeps
        /// the delimiters themselves out of the match.
        /// </summary>
        static readonly Regex ParametersRegex = new Regex("(?<=[{(,])[ ]*([^{},()]+)[ ]*(?=[}),])",
    RegexOptions.Compiled);

        /// <summary>
        /// Each name is appended directly to pathToConfigDir and read in this order, after the core
        /// mod files.
        /// </summary>
        static readonly List<string> ConfigCSVFileList = new List<string>()
        {
            "text.csv",
            "updatesExtra.csv",
            "tutorial.csv",
            "pedia.csv",
            "status.csv",
            "updates.csv",
            "emotions.csv",
            "moralrules.csv",
            "moralacts.csv",
            "roles.csv",
            "tactics.csv"
        };

        // Column headers that signify that the column contains text and not something else. The point
        // here is to filter irrelevant columns can be parsed while parsing duplicate keys where the text is
        // in multiple columns.
        static readonly HashSet<string> ColumnsContainingText = new HashSet<string>()
        {
            "Title",
            "Body",
            "Text",
            "Description",
            "Summary",
            "Short",
            "OpinionDescription",
            "ReciprocalDescription",
            "AreaName",
            "RulingCouncilMemberTitle",
            "LeadingCouncilMemberTitle",
            "RoleDescription",
            "CouncilMemberDescription"
        };
    }
}
