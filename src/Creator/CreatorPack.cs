/*
 * Holds one creator pack: a list of createable objects saved to XML, plus a key-to-text table
 * saved to a CSV file beside it. Load reads the texts first, then the version, then builds each
 * createable from its serialized type name and lets it read its element with the pack as context.
 * Save reverses this through temporary files. Config keys are handed out per owner by
 * GetUniqueKey. The text, volatile text and config dictionaries are passed to Parameters on
 * injection. CreateableList and PublicList are always added to and removed from together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LumenWorks.Framework.IO.Csv;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{
    class CreatorPack : ICreatorPack, IUniqueNameScope
    {
        public string Name
        {
            get;
            internal set;
        }

        /// <summary>
        /// The mod the pack belongs to; null for the packs of the library.
        /// </summary>
        public Mod Mod { get; private set; }

        public Version FileVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Shared by all packs and built with ignoreTypesWithNoDefaultConstructor false, so its
        /// first use throws if any concrete ICreateableInternal lacks a parameterless constructor.
        /// </summary>
        static readonly NodeTypeList<ICreateableInternal> CreatableTypeList
            = new NodeTypeList<ICreateableInternal>(false);

        XList<ICreateableInternal> CreateableList = new XList<ICreateableInternal>();
        /// <summary>
        /// Mirrors CreateableList, typed as ICreateable; GetCreatables exposes it read-only.
        /// </summary>
        XList<ICreateable> PublicList = new XList<ICreateable>();

        Dictionary<string, string> TextDictionary;
        Dictionary<string, object> ConfigDictionary;
        /// <summary>
        /// Maps each config key handed out by GetUniqueKey to the object that asked for it; emptied
        /// by Save and by ClearCaches.
        /// </summary>
        Dictionary<string, object> ConfigKeyOwnerMap = new Dictionary<string, object>();

        /// <summary>
        /// Texts that neither ClearCaches nor Save empties, and that are never written to the CSV.
        /// </summary>
        Dictionary<string, string> VolatileTextDictionary;

        public CreatorPack(Mod mod = null)
        {
            Mod = mod;
            Name = "NewPack";
            FileVersion = Main.Version;

            TextDictionary = new Dictionary<string, string>();
            VolatileTextDictionary = new Dictionary<string, string>();
            ConfigDictionary = new Dictionary<string, object>();
        }

        public static CreatorPack Load(string filename, Mod mod = null)
        {
            string name = GetNameFromFilename(filename);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(filename);

            CreatorPack pack = new CreatorPack(mod);
            pack.Name = name;

            // Expects a header row; uses comma as separator, double quote as both quote and
            // escape, skips lines starting with #, and keeps values untrimmed.
            using (var reader = new CsvReader(new StreamReader(GetCSVFilename(filename)), true,
                ',', '"', '"', '#', ValueTrimmingOptions.None))
            {
                reader.GetFieldHeaders();
                // Texts are filled in before any createable is loaded, so they are in place when
                // each createable later receives this pack. Rows with an empty key are dropped,
                // and a repeated key keeps its last text.
                while (reader.ReadNextRecord())
                {
                    string key = reader[0];
                    if (!string.IsNullOrEmpty(key))
                    {
                        pack.TextDictionary[key] = reader[1];
                    }
                }
            }

            var rootElement = xmlDoc["CreatorPack"];
            var fileVersionElement = rootElement["FileVersion"];
           
            // BuildSuffix is optional and defaults to an empty string; the other four attributes
            // must be present and parse as integers, or the load fails.
            pack.FileVersion = new Version(
                int.Parse(fileVersionElement.Attributes["Product"].InnerText),
                int.Parse(fileVersionElement.Attributes["Major"].InnerText),
                int.Parse(fileVersionElement.Attributes["Minor"].InnerText),
                int.Parse(fileVersionElement.Attributes["Patch"].InnerText),
                fileVersionElement.Attributes["BuildSuffix"] == null
                    ? ""
                    : fileVersionElement.Attributes["BuildSuffix"].InnerText);

            foreach (XmlNode node in rootElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    var element = node as XmlElement;
                    if (element.Name == "Createable")
                    {
                        // Elements whose Type matches no known serialization name are skipped
                        // without error.
                        var creatorType = CreatorPack.CreatableTypeList.GetInstanceFromSerializedName(
                            element.Attributes["Type"].InnerText);
                        if (creatorType != null)
                        {
                            pack.CreateableList.Add(creatorType);
                            pack.PublicList.Add(creatorType);
                            creatorType.Load(element, pack);

                            creatorType.SetRefs(pack);
                        }
                    }
                }
            }

            return pack;
        }

        /// <summary>
        /// The CSV that holds a pack's texts sits beside its XML with the same base name.
        /// </summary>
        internal static string GetCSVFilename(string xmlFilename)
        {
            // For config/packs/Core.xml the result is config/packs/Core.csv. A name without an
            // .xml ending keeps its whole name, so Core.txt gives Core.txt.csv.
            return GetPathFromFilename(xmlFilename) + GetNameFromFilename(xmlFilename) + ".csv";
        }

        static string GetPathFromFilename(string filename)
        {
            // Backslash and slash both count as separators; with none, the path is empty and files
            // resolve against the working directory.
            return filename.Substring(0, filename.LastIndexOfAny(Separators) + 1);
        }

        static readonly char[] Separators = { '\\', '/' };

        static string GetNameFromFilename(string filename)
        {
            string name = filename.Substring(filename.LastIndexOfAny(Separators) + 1);

            // Only a lowercase .xml ending is removed; Core.XML stays Core.XML.
            if (name.EndsWith(".xml"))
            {
                name = name.Substring(0, name.LastIndexOf(".xml"));
            }

            return name;
        }

        public void Save(string filename)
        {
            var path = GetPathFromFilename(filename);
            Name = GetNameFromFilename(filename);

            // Both files are first written under ~$-prefixed names and are moved over the real
            // ones only once both are complete. File.Delete ignores a missing target, so a first
            // save works.
            string tmpfilename = path + "~$" + Name + ".xml";
            string outfilename = path + Name + ".xml";
            string csvFilename = path + "~$" + Name + ".csv";
            string outcsvFilename = path + Name + ".csv";

            // Saving stamps the pack with the running version, whatever version it was loaded
            // with.
            FileVersion = Main.Version;

            ConfigKeyOwnerMap.Clear();

            // The text table is emptied before the createables are saved, so the CSV holds only
            // texts added after this point, during the createable saves.
            TextDictionary.Clear();
            // With an empty name, as for a filename ending in a separator, nothing is written,
            // though the version stamp and the cleared tables above still apply.
            if (!string.IsNullOrEmpty(Name))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                XmlDocument xmlDoc = new XmlDocument();
                var rootEl = xmlDoc.CreateElement("CreatorPack");
                xmlDoc.AppendChild(rootEl);

                var packName = xmlDoc.CreateAttribute("Name");
                packName.Value = Name;
                rootEl.Attributes.Append(packName);

                var fileVersionEl = xmlDoc.CreateElement("FileVersion");
                
                var productAttr = xmlDoc.CreateAttribute("Product");
                productAttr.Value = FileVersion.ProductVersion.ToString();
                fileVersionEl.Attributes.Append(productAttr);

                var majorAttr = xmlDoc.CreateAttribute("Major");
                majorAttr.Value = FileVersion.MajorVersion.ToString();
                fileVersionEl.Attributes.Append(majorAttr);

                var minorAttr = xmlDoc.CreateAttribute("Minor");
                minorAttr.Value = FileVersion.MinorVersion.ToString();
                fileVersionEl.Attributes.Append(minorAttr);

                var patchAttr = xmlDoc.CreateAttribute("Patch");
                patchAttr.Value = FileVersion.PatchVersion.ToString();
                fileVersionEl.Attributes.Append(patchAttr);

                var buildSuffixAttr = xmlDoc.CreateAttribute("BuildSuffix");
                buildSuffixAttr.Value = FileVersion.BuildSuffix;
                fileVersionEl.Attributes.Append(buildSuffixAttr);

                rootEl.AppendChild(fileVersionEl);

                foreach (var createable in CreateableList)
                {
                    XmlElement el = xmlDoc.CreateElement("Createable");
                    rootEl.AppendChild(el);

                    var typeAttr = xmlDoc.CreateAttribute("Type");
                    typeAttr.Value = CreatableTypeList.GetSerializationTypeName(createable);
                    el.Attributes.Append(typeAttr);
                    createable.Save(el, this);
                }

                xmlDoc.Save(tmpfilename);

                using(var csvWriter = new StreamWriter(csvFilename))
                {
                    csvWriter.WriteLine("Key,Text");
                    foreach (var kvp in TextDictionary)
                    {
                        // Keys are written bare. Texts are always quoted, with inner quotes
                        // doubled and null written as empty, which matches the quote and escape
                        // settings Load uses.
                        csvWriter.WriteLine(kvp.Key + ",\"" + (kvp.Value == null ? "" : kvp.Value.Replace("\"", "\"\"")) + "\"");
                    }
                }

                File.Delete(outfilename);
                File.Delete(outcsvFilename);

                File.Move(tmpfilename, outfilename);
                File.Move(csvFilename, outcsvFilename);
            }
        }

        public void Import(ICreatorPack otherPack)
        {
            foreach(var createable in (otherPack as CreatorPack).CreateableList)
            {
                // Skips any createable whose name is already present, including ones copied
                // earlier in this loop, so a name repeated in the other pack is taken only once.
                if(!CreateableList.Any(c=> c.CreateableName == createable.CreateableName))
                {
                    CreateCopy(createable);
                }
            }
        }

        public IList<string> GetCreateableTypes()
        {
            return CreatableTypeList.NameList;
        }

        /// <summary>
        /// Takes an editor display name, not a serialization name; unknown or editor-hidden types
        /// give null and leave the pack unchanged.
        /// </summary>
        public ICreateable CreateNew(string creatableType)
        {
            ICreateableInternal creatableInstance = CreatableTypeList.GetInstance(creatableType);

            if (creatableInstance != null)
            {
                CreateableList.Add(creatableInstance);
                PublicList.Add(creatableInstance);

                creatableInstance.SetRefs(this);
            }

            return creatableInstance;
        }

        public ICreateable CreateCopy(ICreateable createable)
        {
            var creatorableInternal = createable as ICreateableInternal;

            // Copies by saving the source to a detached XML element, with this pack as context,
            // then loading a fresh instance resolved from the saved type name, so the copy holds
            // only what Save writes.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement savedElement = xmlDoc.CreateElement("Createable");
            xmlDoc.AppendChild(savedElement);

            var typeAttr = xmlDoc.CreateAttribute("Type");
            typeAttr.Value = CreatableTypeList.GetSerializationTypeName(creatorableInternal);
            savedElement.Attributes.Append(typeAttr);

            creatorableInternal.Save(savedElement, this);

            var copy = CreatableTypeList.GetInstanceFromSerializedName(savedElement.Attributes["Type"].InnerText);

            if (copy != null)
            {
                CreateableList.Add(copy);
                PublicList.Add(copy);
                copy.Load(savedElement, this);
                copy.SetRefs(this);
            }

            ClearCaches();

            return copy;
        }

        public void ClearCaches()
        {
            TextDictionary.Clear();
            ConfigDictionary.Clear();
            ConfigKeyOwnerMap.Clear();
        }

        public IList<ICreateable> GetCreatables()
        {
            return PublicList.AsReadOnlyReuse();
        }

        public void Remove(ICreateable createable)
        {
            CreateableList.Remove(createable as ICreateableInternal);
            PublicList.Remove(createable);
        }

        public bool IsUnique(string name, object nameOwner)
        {
            // True when no createable other than nameOwner carries the name; nameOwner is compared
            // by reference, so an object may keep its own name.
            return !CreateableList.Any(c => (c as ICreateableInternal).CreateableName == name && !(c as ICreateableInternal == nameOwner));
        }

        public void InjectIntoParameters()
        {
            Parameters.Add(TextDictionary);
            Parameters.Add(VolatileTextDictionary);
            Parameters.Add(ConfigDictionary);
        }

        /// <summary>
        /// Returns the suggested key if it starts with the pack name and a dot, has more after it,
        /// and is free or already held by keyOwner. Otherwise it builds Name.subKey and appends 1,
        /// 2 and so on until the key is free. For pack Core and subKey Title held by another owner,
        /// the result is Core.Title1. Either way the key is then recorded for keyOwner.
        /// </summary>
        public string GetUniqueKey(string subKey, string suggestedUniqueKey, object keyOwner)
        {
            string pathComponent = Name + ".";

            if (!string.IsNullOrEmpty(suggestedUniqueKey)
                && suggestedUniqueKey.StartsWith(pathComponent) && suggestedUniqueKey.Length > pathComponent.Length
                && !IsConfigKeyClash(suggestedUniqueKey, keyOwner))
            {
                ConfigKeyOwnerMap[suggestedUniqueKey] = keyOwner;
                return suggestedUniqueKey;
            }

            string baseName = pathComponent + subKey;

            string key = baseName;
            int count = 0;

            while (IsConfigKeyClash(key, keyOwner))
            {
                count++;

                key = baseName + count.ToString();
            }

            ConfigKeyOwnerMap[key] = keyOwner;

            return key;
        }

        /// <summary>
        /// A key clashes only when it is recorded for a different owner; the same owner asking
        /// again gets no clash.
        /// </summary>
        private bool IsConfigKeyClash(string key, object keyOwner)
        {
            object owner = null;
            if (!ConfigKeyOwnerMap.TryGetValue(key, out owner))
            {
                return false;
            }

            return owner != keyOwner;
        }

        public void SetText(string key, string text)
        {
            TextDictionary[key] = text;
        }

        /// <summary>
        /// Returns null for a missing key.
        /// </summary>
        public string GetText(string key)
        {
            string text;
            TextDictionary.TryGetValue(key, out text);
            return text;
        }

        public void SetVolatileText(string key, string text)
        {
            VolatileTextDictionary[key] = text;
        }

        public void SetConfig(string key, object config)
        {
            ConfigDictionary[key] = config;
        }

        /// <summary>
        /// Unlike GetText, a missing key throws KeyNotFoundException.
        /// </summary>
        public object GetConfig(string key)
        {
            return ConfigDictionary[key];
        }

        class CreateablesByNameComparer : Comparer<ICreateable>
        {
            /// <summary>
            /// Orders by CreateableName using the culture-sensitive string.CompareTo; a null on
            /// either side compares equal.
            /// </summary>
            public override int Compare(ICreateable x, ICreateable y)
            {
                if (x == null || y == null)
                {
                    return 0;
                }

                return x.CreateableName.CompareTo(y.CreateableName);
            }
        }
    }
}
