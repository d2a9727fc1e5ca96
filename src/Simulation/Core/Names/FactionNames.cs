/*
 * Supplies faction name templates by key, each with a grammatical gender, and fills in the
 * founder's last name. The data loads on first use. It comes from entries in the story-events
 * names repository, parsed as "key;format[;gender]", and from legacy parameter entries depending
 * on the repository state. Every entry passes through AddNameData into one key list and two lookup
 * tables. GetKey maps a random number onto the key list, and GetName and GetGender then resolve
 * that key. InferEarlyAccessKey works backwards from a finished name to its key through the format
 * table.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Names
{
    internal class FactionNames : IFactionNames
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FactionNames));

        private readonly StoryEventsDom StoryEventsDom;
        /// <summary>
        /// Keys in load order, used by GetKey for random selection; it may hold a key more than
        /// once.
        /// </summary>
        private readonly List<string> KeyList = new List<string>();
        private readonly Dictionary<string, NameData> NameDataByKey = new Dictionary<string, NameData>();
        /// <summary>
        /// Reverse lookup from template text to entry, used only by InferEarlyAccessKey.
        /// </summary>
        private readonly Dictionary<string, NameData> NameDataByNameFormat = new Dictionary<string, NameData>();

        /// <summary>
        /// Provider of faction names. Passing the Dom is optional (if not available) but when Dom
        /// is provided, names can be picked up from an external source.
        /// </summary>
        public FactionNames(StoryEventsDom storyEventsDom)
        {
            StoryEventsDom = storyEventsDom;
        }

        /// <summary>
        /// Rebuilds the template from a finished name. For "the Varn Alliance", the regex gives
        /// founder "Varn" and ending "Alliance", and the method looks up "the {FounderLastName}
        /// Alliance". With no match, it returns null and founderLastName stays null. With a match
        /// but an unknown format, it returns null while founderLastName is still set.
        /// </summary>
        public string InferEarlyAccessKey(string factionName, out string founderLastName)
        {
            founderLastName = null;
            var match = GetNameEndingRegex.Match(factionName);
            if (match.Success)
            {
                founderLastName = match.Groups[1].Value;
                var nameFormat = "the {FounderLastName} " + match.Groups[2].Value;
                NameData nameData;
                if (nameFormat != string.Empty && NameDataByNameFormat.TryGetValue(nameFormat, out nameData))
                {
                    return nameData.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// The pattern is unanchored, and the greedy first group runs to the last space. So group 2
        /// is the final word and group 1 may contain spaces, e.g. "the Van Dorn League" gives "Van
        /// Dorn".
        /// </summary>
        private static readonly Regex GetNameEndingRegex = new Regex("the (.*) ([^ ]*)", RegexOptions.Compiled);

        public string GetKey(int randomNumber)
        {
            // The check matters because in C# % with a negative left operand gives a negative
            // result, which would be an invalid index.
            if (randomNumber < 0)
            {
                throw new ArgumentOutOfRangeException("randomNumber", "Must be 0 or greater");
            }
            EnsureNamesLoaded();
            // Wraps the number onto the list, e.g. 7 with 3 keys picks index 1. If the list is
            // still empty after loading, int % 0 throws DivideByZeroException.
            return KeyList[randomNumber % KeyList.Count];
        }

        public string GetName(string key, string founderLastName)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (key == string.Empty)
            {
                throw new ArgumentException("Cannot be empty", "key");
            }
            if (founderLastName == null)
            {
                throw new ArgumentNullException("founderLastName");
            }
            if (founderLastName == string.Empty)
            {
                throw new ArgumentException("Cannot be empty", "founderLastName");
            }
            EnsureNamesLoaded();
            NameData data;
            // Unknown keys throw rather than returning a default name.
            if (!NameDataByKey.TryGetValue(key, out data))
            {
                throw new ArgumentException("Cannot find name data with that key", "key");
            }
            // ExtraText.Format receives the stored template, with the founder's last name supplied
            // under FounderLastName.
            return ExtraText.Format(data.NameFormat, "FounderLastName", founderLastName);
        }

        public LanguageGender GetGender(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (key == string.Empty)
            {
                throw new ArgumentException("Cannot be empty", "key");
            }
            EnsureNamesLoaded();
            NameData data;
            if (!NameDataByKey.TryGetValue(key, out data))
            {
                throw new ArgumentException("Cannot find name data with that key", "key");
            }
            return data.Gender;
        }

        /// <summary>
        /// Get from both Root.txt, local parameters and StoryEventsDom
        /// </summary>
        private void EnsureNamesLoaded()
        {
            // Loading runs only while the key list is empty. It normally happens once, but if both
            // sources yield nothing, every later call tries again.
            if (KeyList.Count == 0)
            {
                if (StoryEventsDom != null)
                {
                    var unparsedFactionNames = StoryEventsDom.NamesRepository.GetNameList(StoryEvents.Names.NameCategory.FactionNames).ToList();
                    for (int i = 0; i < unparsedFactionNames.Count; i++) {
                        try
                        {
                            if (!string.IsNullOrEmpty(unparsedFactionNames[i]))
                            {
                                // An entry has the form "key;nameFormat[;gender]". Lines with
                                // fewer than two parts are dropped without logging, and parts
                                // after the third are ignored.
                                var parts = unparsedFactionNames[i].Split(';');
                                if (parts.Length >= 2)
                                {
                                    var gender = LanguageGender.Neutral;
                                    if (parts.Length >= 3)
                                    {
                                        // Only "M" and "F" set a gender; any other text leaves
                                        // Neutral, e.g. "k;the {FounderLastName} Pact;F" gives
                                        // Female.
                                        switch(parts[2])
                                        {
                                            case "M":
                                                gender = LanguageGender.Male;
                                                break;
                                            case "F":
                                                gender = LanguageGender.Female;
                                                break;
                                        }
                                    }
                                    AddNameData(new NameData(parts[0], parts[1], gender));
                                }
                            }
                        } catch
                        {
                            // An exception while parsing one entry is logged and only that entry
                            // is skipped, so the remaining entries still load.
                            Log.Error("Could not load faction name \"" + unparsedFactionNames[i] + "\")");
                        }
                    }
                }
                // Legacy names are added in three cases: the repository gave no entries, there is
                // no StoryEventsDom, or "CoreNames.FactionNames" is not ignored. They are left out
                // only when the repository supplied entries and that item is ignored.
                if (KeyList.Count == 0 || StoryEventsDom == null || (!StoryEventsDom.IsIgnored("CoreNames.FactionNames"))) // Append legacy faction names only if the relevant repository item hasn't been deleted
                {
                    LoadLegacyNames();
                }
            }
        }

        /// <summary>
        /// One immutable template entry. NameFormat serves both as the text GetName formats and as
        /// the reverse-lookup key for InferEarlyAccessKey.
        /// </summary>
        private struct NameData
        {
            public readonly string Key;
            public readonly string NameFormat;
            public readonly LanguageGender Gender;
            
            public NameData(string key, string nameFormat, LanguageGender gender)
            {
                Key = key;
                NameFormat = nameFormat;
                Gender = gender;
            }
        }

        private void AddNameData(NameData data)
        {
            KeyList.Add(data.Key);
            // A repeated key or format overwrites the lookup entries with the later data. The key
            // list keeps every addition, so a repeated key is picked more often by GetKey.
            NameDataByKey[data.Key] = data;
            NameDataByNameFormat[data.NameFormat] = data;
        }

        private void LoadLegacyNames()
        {
            // Each ending key returned here becomes both the NameData key and the part used to
            // read that ending's text.
            var endingKeys = Parameters.GetKeySubstringList("FactionNameEnding[.](.*)[.]Name", ".Name");
            foreach (var endingKey in endingKeys)
            {
                string name;
                LanguageGender gender;
                GetLegacyNameGender(endingKey, Main.Language, out name, out gender);
                var key = endingKey;
                // The template is the "Faction.Naming" parameter with "{RandomPoliticalGrouping}"
                // replaced by the ending's name; any other placeholder stays in place for GetName
                // to fill.
                var nameFormat = Parameters.GetString("Faction.Naming").Replace("{RandomPoliticalGrouping}", name);
                AddNameData(new NameData(key, nameFormat, gender));
            }
        }

        private static void GetLegacyNameGender(string key, Language language, out string name, out LanguageGender gender)
        {
            // The parameter value has the form "name;gender", e.g. "League;F" gives name "League"
            // and gender Female; with no second part the gender stays Neutral.
            var parts = Parameters.GetString("FactionNameEnding." + key + ".Name", language).Split(';');
            name = null;
            if (parts.Length >= 1)
            {
                name = parts[0];
            }
            gender = LanguageGender.Neutral;
            if (parts.Length >= 2)
            {
                switch (parts[1])
                {
                    case "M":
                        gender = LanguageGender.Male;
                        break;
                    case "F":
                        gender = LanguageGender.Female;
                        break;
                }
            }
        }
    }
}
