/*
 * Serves game configuration as string key/value pairs, loaded from every CSV file in config/ when
 * the class is first used. A separate object store is filled through Add. Typed getters build a
 * full key, optionally prefixed with a type name, and look it up. They log missing keys and fall
 * back to 0, false, null or the enum default when a value is absent or fails to parse. Every
 * getter records the key it was asked for, so GetUnrequestedParameters can list loaded keys that
 * no code has read.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LumenWorks.Framework.IO.Csv;
namespace Telmetra.StarDynasties.Engine
{
    public static class Parameters
    {
        private static readonly ILog Log;
        private static readonly Dictionary<string, string> ParameterValueDictionary;
        private static readonly Dictionary<string, object> ConfigDictionary;
        private static readonly HashSet<string> ParametersRequested;
        static Parameters()
        {
            Log = LogManager.GetLogger(typeof(Parameters));
            ParameterValueDictionary = new Dictionary<string, string>();
            ConfigDictionary = new Dictionary<string, object>();
            ParametersRequested = new HashSet<string>();
            // The path is relative to the working directory. A file that breaks a rule in
            // LoadCSVFile throws out of the static constructor, and the type then fails to
            // initialise.
            string[] csvFilenames = Directory.GetFiles("config/", "*.csv");
            foreach (string filename in csvFilenames)
            {
                LoadCSVFile(filename);
            }
        }
        private static void LoadCSVFile(string filename)
        {
            // The reader takes the first row as headers, treats '#' lines as comments and keeps
            // whitespace in values.
            using (var csvReader = new CsvReader(new StreamReader(filename), true, ',', '"', '"', '#', ValueTrimmingOptions.None))
            {
                var fieldHeaders = csvReader.GetFieldHeaders();
                while (csvReader.ReadNextRecord())
                {
                    string keyPrefix = csvReader[0];
                    if (string.IsNullOrEmpty(keyPrefix))
                    {
                        continue;
                    }
                    // There are two layouts, and rows with an empty first column are skipped. If
                    // the second header is "Value", each row is one key and its value, and a
                    // repeated key throws. Otherwise each later column becomes a key formed from
                    // row name, dot and header: headers "Name,Cost,Speed" with row "Ship,10,3"
                    // give "Ship.Cost"="10" and "Ship.Speed"="3".
                    if (fieldHeaders[1] == "Value")
                    {
                        if (ParameterValueDictionary.ContainsKey(keyPrefix))
                        {
                            throw new InvalidOperationException("Parameter '" + keyPrefix + "' is already defined.");
                        }
                        ParameterValueDictionary[keyPrefix] = csvReader[1];
                    }
                    else
                    {
                        for (int i = 1; i < fieldHeaders.Length; ++i)
                        {
                            string key = keyPrefix + '.' + fieldHeaders[i];
                            string previousValue;
                            // A repeated row name does not throw here; the values are joined with
                            // ';'. A second "Ship" row with Cost 12 makes "Ship.Cost" equal
                            // "10;12".
                            if (ParameterValueDictionary.TryGetValue(key, out previousValue))
                            {
                                ParameterValueDictionary[key] = previousValue + ';' + csvReader[i];
                            }
                            else
                            {
                                ParameterValueDictionary[key] = csvReader[i];
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites existing keys without a check, unlike CSV Value files. The added keys are
        /// tracked like the loaded ones.
        /// </summary>
        public static void Add(Dictionary<string, string> map)
        {
            foreach (var keyValuePair in map)
            {
                ParameterValueDictionary[keyValuePair.Key] = keyValuePair.Value;
            }
        }
        /// <summary>
        /// Fills the separate object store, which only GetConfig reads; the typed getters never see
        /// these entries.
        /// </summary>
        public static void Add(Dictionary<string, object> map)
        {
            foreach (var keyValuePair in map)
            {
                ConfigDictionary[keyValuePair.Key] = keyValuePair.Value;
            }
        }
        public static void Add(string key, object value)
        {
            ConfigDictionary[key] = value;
        }
        /// <summary>
        /// Each line is trimmed and kept, so blank lines become empty entries. The path is relative
        /// to the working directory.
        /// </summary>
        public static List<string> LoadStringList(string filename)
        {
            string line;
            var list = new List<string>();
            var reader = new StreamReader(filename);
            while((line = reader.ReadLine()) != null)
            {
                list.Add(line.Trim());
            }
            reader.Close();
            return list;
        }
        /// <summary>
        /// Counts the rows of a Key,Text CSV in rowCount and the words of their texts in wordCount.
        /// A key already in keysSeen adds its row but not its words, and a help string naming it.
        /// </summary>
        public static void CountAllRowsInKVPCSV(string filename, ref int rowCount, ref int wordCount, ref HashSet<string> keysSeen, ref List<string> keyFailureHelpStrings)
        {
            using (var csvReader = new CsvReader(new StreamReader(filename), true, ',', '"', '"', '#', ValueTrimmingOptions.None))
            {
                while (csvReader.ReadNextRecord())
                {
                    string key = csvReader[0];
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    rowCount++;
                    // HashSet.Add returns false for a key already present, so this one call both
                    // records the key and detects the repeat.
                    if (keysSeen.Add(key))
                    {
                        wordCount += TextFileHelper.CountWords(csvReader[1]);
                    }
                    else
                    {
                        keyFailureHelpStrings.Add("Key '" + key + "' is defined more than once in " + filename);
                    }
                }
            }
        }
        /// <summary>
        /// Returns capture group 1 of each key the regex matches anywhere within it, in the
        /// dictionary's key order. The pattern needs a capturing group to yield a name.
        /// </summary>
        public static List<string> GetKeySubstringList(string regexPattern)
        {
            var substringList = new List<string>();
            var regex = new Regex(regexPattern);
            foreach (string key in ParameterValueDictionary.Keys)
            {
                var match = regex.Match(key);
                if (match.Success)
                {
                    substringList.Add(match.Groups[1].Value);
                }
            }
            return substringList;
        }
        public static List<string> GetKeySubstringList(string regexPattern, string endsWithHint)
        {
            var substringList = new List<string>();
            var regex = new Regex(regexPattern);
            foreach (string key in ParameterValueDictionary.Keys)
            {
                // The cheap suffix test runs first, so the regex only runs on keys ending with the
                // hint.
                if (!key.EndsWith(endsWithHint))
                {
                    continue;
                }
                var match = regex.Match(key);
                if (match.Success)
                {
                    substringList.Add(match.Groups[1].Value);
                }
            }
            return substringList;
        }
        /// <summary>
        /// A Type prefix uses its short Name, any other object uses the Name of its runtime type,
        /// and null leaves the key unchanged. So "Speed" with typeof(Ship) or with a Ship instance
        /// both give "Ship.Speed". The Type test comes first because calling GetType on a Type
        /// object would give the runtime's own type name.
        /// </summary>
        private static string GetFullKey(string key, object keyPrefixObj)
        {
            var keyPrefixType = keyPrefixObj as Type;
            if (keyPrefixType != null)
            {
                return keyPrefixType.Name + '.' + key;
            }
            if (keyPrefixObj != null)
            {
                return keyPrefixObj.GetType().Name + '.' + key;
            }
            return key;
        }
        /// <summary>
        /// Only checks that the key exists; it neither logs nor marks the key as requested.
        /// </summary>
        public static bool IsKeyPresent(string key, object keyPrefixObj = null)
        {
            return key != null && ParameterValueDictionary.ContainsKey(GetFullKey(key, keyPrefixObj));
        }
        public static bool IsKeyPresentWithValue(string key, object keyPrefixObj = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            string value;
            // A key present with an empty value counts as absent.
            return ParameterValueDictionary.TryGetValue(GetFullKey(key, keyPrefixObj), out value) && !string.IsNullOrEmpty(value);
        }
        /// <summary>
        /// Enum.Parse accepts a member name, case-sensitively, or a numeric string. A missing key
        /// returns default(T) after GetParam logs it, and an unparseable value is logged and also
        /// yields default(T).
        /// </summary>
        public static T GetEnum<T>(string key, object keyPrefixObj = null)
        {
            string fullKey = GetFullKey(key, keyPrefixObj);
            // The key is recorded before the lookup, here and in the other getters, so a missing
            // key also counts as requested.
            ParametersRequested.Add(fullKey);
            string returnValue = GetParam(fullKey);
            if (returnValue == null)
            {
                return default(T);
            }
            T enumValue;
            try
            {
                enumValue = (T)Enum.Parse(typeof(T), returnValue);
            }
            catch
            {
                Log.Error("Parameter '" + fullKey + "' has value '" + returnValue +
                    "', which could not be converted to " + typeof(T).Name + ", using default value instead");
                enumValue = default(T);
            }
            return enumValue;
        }
        /// <summary>
        /// A missing value and an unparseable one both return 0, so the log is the only way to tell
        /// them apart from a real 0.
        /// </summary>
        public static int GetInt(string key, object keyPrefixObj = null)
        {
            string fullKey = GetFullKey(key, keyPrefixObj);
            ParametersRequested.Add(fullKey);
            string returnValue = GetParam(fullKey);
            if (returnValue == null)
            {
                return 0;
            }
            int convertedReturnValue;
            try
            {
                // int.Parse uses the current culture; GetDouble and GetFloat parse with the
                // invariant culture, so decimal points in the files do not depend on the locale.
                convertedReturnValue = int.Parse(returnValue);
            }
            catch
            {
                Log.Error("Parameter '" + fullKey + "' has value '" + returnValue +
                    "', which could not be converted to int, returning 0 instead");
                convertedReturnValue = 0;
            }
            return convertedReturnValue;
        }
        public static string GetString(string key, object keyPrefixObj = null)
        {
            string fullKey = GetFullKey(key, keyPrefixObj);
            ParametersRequested.Add(fullKey);
            return GetParam(fullKey);
        }
        /// <summary>
        /// Throws KeyNotFoundException for a missing key when asked to, instead of returning null.
        /// </summary>
        public static string GetString(string key, bool throwIfMISsing, object keyPrefixObj = null)
        {
            // GetString has already logged a missing key before this throws.
            string value = GetString(key, keyPrefixObj);
            if (value == null && throwIfMISsing)
            {
                throw new KeyNotFoundException("Parameter with key '" + GetFullKey(key, keyPrefixObj) + "' not found");
            }
            return value;
        }
        /// <summary>
        /// The store holds the values of one language, Main.Language, so the plain value is the
        /// one in that language.
        /// </summary>
        public static string GetString(string key, Language language)
        {
            return GetString(key);
        }
        /// <summary>
        /// For values that do not change with the language, such as file names.
        /// </summary>
        public static string GetInvariant(string key)
        {
            return GetString(key);
        }
        /// <summary>
        /// Fills named placeholders from name/value pairs, e.g. Format("K", "Other", x) replaces
        /// "{Other}" in the value of K with x.
        /// </summary>
        public static string Format(string key, params object[] namesAndValues)
        {
            string text = GetString(key);
            // Pairs are read two at a time. A trailing unpaired name is ignored, a null value
            // removes its placeholder, and a missing key returns null without entering the loop.
            for (int i = 0; text != null && i + 1 < namesAndValues.Length; i += 2)
            {
                text = text.Replace("{" + namesAndValues[i] + "}", namesAndValues[i + 1]?.ToString());
            }
            return text;
        }
        public static double GetDouble(string key, object keyPrefixObj = null)
        {
            string fullKey = GetFullKey(key, keyPrefixObj);
            ParametersRequested.Add(fullKey);
            string returnValue = GetParam(fullKey);
            if (returnValue == null)
            {
                return 0;
            }
            double convertedReturnValue;
            try
            {
                // Because of the invariant culture, "1.5" reads as one and a half whatever the
                // machine's locale.
                convertedReturnValue = double.Parse(returnValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                Log.Error("Parameter '" + fullKey + "' has value '" + returnValue +
                    "', which could not be converted to double, returning 0 instead");
                convertedReturnValue = 0;
            }
            return convertedReturnValue;
        }
        public static float GetFloat(string key, object keyPrefixObj = null)
        {
            string fullKey = GetFullKey(key, keyPrefixObj);
            ParametersRequested.Add(fullKey);
            string returnValue = GetParam(fullKey);
            if (returnValue == null)
            {
                return 0;
            }
            float convertedReturnValue;
            try
            {
                convertedReturnValue = float.Parse(returnValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                Log.Error("Parameter '" + fullKey + "' has value '" + returnValue +
                    "', which could not be converted to float, returning 0 instead");
                convertedReturnValue = 0;
            }
            return convertedReturnValue;
        }
        public static bool GetBool(string key, object keyPrefixObj = null)
        {
            string fullKey = GetFullKey(key, keyPrefixObj);
            ParametersRequested.Add(fullKey);
            string returnValue = GetParam(fullKey);
            if (returnValue == null)
            {
                return false;
            }
            bool convertedReturnValue;
            try
            {
                // bool.Parse accepts "true" or "false" in any case, ignoring surrounding
                // whitespace. "1" or "yes" logs an error and yields false.
                convertedReturnValue = bool.Parse(returnValue);
            }
            catch
            {
                Log.Error("Parameter '" + fullKey + "' has value '" + returnValue +
                    "', which could not be converted to bool, returning false instead");
                convertedReturnValue = false;
            }
            return convertedReturnValue;
        }
        /// <summary>
        /// Returns keys from the CSV files and from the string Add that no getter has asked for.
        /// IsKeyPresent checks do not count, and Except is evaluated when the result is enumerated.
        /// </summary>
        public static IEnumerable<string> GetUnrequestedParameters()
        {
            return ParameterValueDictionary.Keys.Except(ParametersRequested);
        }
        /// <summary>
        /// Expects the full key, including any type-name prefix.
        /// </summary>
        public static bool WasRequested(string key)
        {
            return ParametersRequested.Contains(key);
        }
        /// <summary>
        /// All the typed getters go through this: it logs a missing key and returns null, so each
        /// getter can choose its own default.
        /// </summary>
        private static string GetParam(string key)
        {
            string returnValue;
            if (!ParameterValueDictionary.TryGetValue(key, out returnValue))
            {
                Log.Error("Parameter with key '" + key + "' not found");
            }
            return returnValue;
        }
        /// <summary>
        /// Logs a missing key as GetParam does, but reads the object store and tracks no requests.
        /// </summary>
        public static object GetConfig(string key)
        {
            object returnValue;
            if (!ConfigDictionary.TryGetValue(key, out returnValue))
            {
                Log.Error("Config with key '" + key + "' not found");
            }
            return returnValue;
        }
    }
}
