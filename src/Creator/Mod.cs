/*
 * Manages one mod folder on disk. The folder holds a header file, mod.xml, with the root
 * properties, and any number of pack files: each pack is an .xml file plus a companion file whose
 * name comes from CreatorPack.GetCSVFilename. The constructor creates the folder if needed, loads
 * or creates the header and fills in missing defaults, and loads the packs unless only the header
 * was asked for. InternalPackList and _PackList are kept index-aligned, so every add, remove or
 * lookup by index must touch both in the same way. Pack operations throw until the packs are
 * loaded, and every header property set is written to disk at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmetra.StarDynasties.Engine.Persistence;

using System.Xml;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{

    internal class Mod : IMod
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Mod));

        private readonly DirectoryInfo DirectoryInfo;

        public string Path { get; private set; }

        /// <summary>
        /// Each header property maps to a child element of the CreatorPackCollection root, and
        /// setting any of them saves mod.xml through SetRootProperty.
        /// </summary>
        public string Name
        {
            get { return GetRootProperty("Name"); }
            set { SetRootProperty("Name", value); }
        }

        public string StagingID
        {
            get { return GetRootProperty("StagingID"); }
            set { SetRootProperty("StagingID", value); }
        }

        public string SteamUserID
        {
            get { return GetRootProperty("SteamUserID"); }
            set { SetRootProperty("SteamUserID", value); }
        }

        public string SteamPublishedFileID
        {
            get { return GetRootProperty("SteamPublishedFileID"); }
            set { SetRootProperty("SteamPublishedFileID", value); }
        }

        public Version SavedOnGameVersion
        {
            // The stored text is parsed with Version.Get, and the setter stores value.ToString(),
            // so the value round-trips through that text form.
            get { return Version.Get(GetRootProperty("SavedOnGameVersion")); }
            set { SetRootProperty("SavedOnGameVersion", value.ToString()); }
        }

        /// <summary>
        /// Stays null until LoadPackFiles runs, which is the case for a header-only mod. After that
        /// it is a read-only wrapper over _PackList, so later adds and removes show through it.
        /// </summary>
        public IList<ICreatorPack> PackList { get; private set; }

        private string RootFileFullName;
        private XmlDocument XmlDocument;
        private XmlNode RootNode;
        /// <summary>
        /// True means both pack lists are empty and pack operations throw. EnsureLoaded and Reload
        /// clear it.
        /// </summary>
        private bool IsOnlyHeaderLoaded;

        /// <summary>
        /// Entry i of this list and entry i of _PackList hold the same pack; this list also keeps
        /// the FileInfo of the pack's current xml file, which is used to delete the old files.
        /// </summary>
        private readonly List<PackMetadata> InternalPackList = new List<PackMetadata>();
        private readonly List<ICreatorPack> _PackList = new List<ICreatorPack>();

        public Mod(string path, bool loadOnlyHeader = false ) 
        {
            Path = path;
            IsOnlyHeaderLoaded = loadOnlyHeader;
            
            // CreateDirectory leaves an existing folder alone and creates a missing one, so
            // constructing a Mod on a new path also creates the mod.
            DirectoryInfo = Directory.CreateDirectory(path);

            LoadHeader();

            if (!IsOnlyHeaderLoaded)
                LoadPackFiles();
        }

        public bool CheckNotExternallyDeleted()
        {
            return DirectoryInfo.Exists && File.Exists(RootFileFullName);
        }

        private void LoadHeader()
        {
            XmlDocument = new XmlDocument();
            RootFileFullName = Path + "/mod.xml";

            if (File.Exists(RootFileFullName))
            {
                XmlDocument.Load(RootFileFullName);
                // The indexer returns the first child element with this name, or null if the
                // file's root element has another name.
                RootNode = XmlDocument["CreatorPackCollection"];
            }
            else
            {
                // This header exists only in memory at this point. The defaults below are all
                // missing for it, so their setters write it out.
                RootNode = XmlDocument.CreateElement("CreatorPackCollection");
                XmlDocument.AppendChild(RootNode);
            }

            bool needToSave = false;

            // Each default is filled only when its element is missing or empty, so existing values
            // are never replaced.
            if (string.IsNullOrEmpty(Name))
            {
                // Defaults to the folder name, e.g. "Mods/Alpha" gives "Alpha".
                Name = DirectoryInfo.Name;
                needToSave = true;
            }
    
            if (string.IsNullOrEmpty(StagingID))
            {
                // A new GUID string gives each mod an ID that ModLibrary.GetMod can match.
                StagingID = Guid.NewGuid().ToString();
                needToSave = true;
            }

            // Checks the raw text rather than the SavedOnGameVersion getter, so Version.Get is
            // never handed a missing value.
            if (string.IsNullOrEmpty(GetRootProperty("SavedOnGameVersion")))
            {
                SavedOnGameVersion = Main.Version;
                needToSave = true;
            }

            if (needToSave)
                XmlDocument.Save(RootFileFullName);
        }

        /// <summary>
        /// Loads the packs at most once. A mod built with a full load returns here at once.
        /// </summary>
        public void EnsureLoaded()
        {
            if (!IsOnlyHeaderLoaded)
                return;

            LoadPackFiles();
            IsOnlyHeaderLoaded = false;
        }

        /// <summary>
        /// Both lists are cleared first because LoadPackFiles only appends; without this every pack
        /// would appear twice. The header is read again as well, and missing defaults are written
        /// back.
        /// </summary>
        public void Reload()
        {
            LoadHeader();
            
            InternalPackList.Clear();
            _PackList.Clear();

            LoadPackFiles();
            IsOnlyHeaderLoaded = false;
        }

        /// <summary>
        /// Writes each pack to "&lt;Path&gt;/&lt;pack name&gt;.xml". Setting the version afterwards
        /// also rewrites the header through SetRootProperty.
        /// </summary>
        public void SaveAllPackContents()
        {
            EnsurePackFilesLoaded();

            // Each pack is written to a path built from its current name. CurrentFileInfo is left
            // as it is.
            for (int i = 0; i < InternalPackList.Count; i++)
                InternalPackList[i].Pack.Save(Path + "/" + InternalPackList[i].Pack.Name + ".xml");

            SavedOnGameVersion = Main.Version;
        }

        /// <summary>
        /// Reads "&lt;Path&gt;/&lt;pack name&gt;.csv" and returns only the word count the helper
        /// accumulates in key. The row count and the seen-key set are discarded.
        /// </summary>
        public int GetFilteredWordCount(ICreatorPack pack)
        {
            // These locals only exist to satisfy the helper's ref parameters.
            int count = 0;
            int key = 0;
            
            HashSet<string> keysSeen = new HashSet<string>();
            List<string> keyFailureHelpStrings = new List<string>();

            Parameters.CountAllRowsInKVPCSV(Path + "/" + pack.Name + ".csv", ref count, ref key, ref keysSeen, ref keyFailureHelpStrings);

            return key;
        }

        public ICreatorPack CreateNewPack()
        {
            EnsurePackFilesLoaded();

            string packName = "NewPack";

            // A numeric suffix is searched for only when the plain name is taken. With NewPack and
            // NewPack2 present, n climbs 2 then 3 and the name is NewPack3. With only NewPack2
            // present, the name stays NewPack.
            if (InternalPackList.Any(p => p.Pack.Name == "NewPack"))
            {
                int n = 2;

                while (InternalPackList.Any(p => p.Pack.Name == packName + n))
                    n++;

                packName += n;
            }

            var pack = new CreatorPack(this);
            var filename = Path + "/" + packName + ".xml";
            // The pack is written before it is registered, so its file exists by the time it
            // appears in PackList.
            pack.Save(filename);

            InternalPackList.Add(new PackMetadata(pack, new FileInfo(filename)));
            _PackList.Add(pack);

            return pack;
        }

        public void DeletePack(ICreatorPack pack)
        {
            EnsurePackFilesLoaded();

            // Looks up the pack by position in _PackList and reuses that index in
            // InternalPackList, which relies on the two lists being aligned. An unknown pack is
            // ignored without error.
            var index = _PackList.IndexOf(pack); 
            
            if (index != -1)
            {
                // The files go first because DeletePackFiles reads CurrentFileInfo through the
                // index that RemoveAt is about to drop.
                DeletePackFiles(index);
                InternalPackList.RemoveAt(index);
                _PackList.RemoveAt(index);
            }
        }

        public bool IsValidPackName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // The backslash is tested on its own because it is not in GetInvalidFileNameChars on
            // every platform.
            if (name.Contains("\\"))
                return false;

            var fileNameChars = System.IO.Path.GetInvalidFileNameChars();

            for (int i = 0; i < fileNameChars.Length; i++)
            {
                if (name.Contains(fileNameChars[i]))
                    return false;
            }

            return true;

        }

        public void SetPackName(ICreatorPack pack, string name)
        {
            EnsurePackFilesLoaded();

            var index = _PackList.IndexOf( pack );
            
            // An unknown pack or an invalid name makes this a silent no-op.
            if ( index != -1 && IsValidPackName( name ) )
            {
                // The order matters. The name is set, the old files are removed through the old
                // CurrentFileInfo, the pack is saved under the new name, and CurrentFileInfo is
                // updated so a later rename or delete targets the new file.
                InternalPackList[index].Pack.Name = name;
                DeletePackFiles(index);
                var filename = Path + "/" + name + ".xml";
                InternalPackList[index].Pack.Save(filename);
                InternalPackList[index].CurrentFileInfo = new FileInfo(filename);
            }
        }

        public void ImportPackContents( string fromPackFilename, ICreatorPack toPack )
        {
            EnsurePackFilesLoaded();

            // Only a concrete CreatorPack can take an import; any other ICreatorPack, or a null
            // result from CreatorPack.Load, leaves toPack unchanged.
            if ( toPack != null && toPack is CreatorPack )
            {
                var importPack = CreatorPack.Load( fromPackFilename, this );
                if (importPack != null)
                    ( toPack as CreatorPack ).Import( importPack );
            }
        }

        /// <summary>
        /// There is no load check here: on a header-only mod the list is empty and nothing is
        /// injected.
        /// </summary>
        public void InjectPacksIntoParameters()
        {
            for ( int i = 0; i < InternalPackList.Count; i++ )
                InternalPackList [i].Pack.InjectIntoParameters();
        }
        
        /// <summary>
        /// Appends every creatable that casts to T, first by pack order and then by order within
        /// each pack. Items of other types are skipped.
        /// </summary>
        public void AppendAll<T>( IList<T> list )
            where T : class, ICreateable
        {
            for (int i = 0; i < InternalPackList.Count; i++)
            {
                var creatorPack = InternalPackList[i].Pack;

                var packList = creatorPack.GetCreatables();

                for (int j = 0; j < packList.Count; j++)
                {
                    var creatable = packList[j];
                    var item = creatable as T;
                    if (item != null)
                        list.Add(item);
                }
            }
        }

        /// <summary>
        /// Pairs a loaded pack with the file it was last saved to or loaded from.
        /// </summary>
        private class PackMetadata
        {
            public CreatorPack Pack;
            public FileInfo CurrentFileInfo;

            public PackMetadata( CreatorPack pack, FileInfo currentFileInfo )
            {
                Pack = pack;
                CurrentFileInfo = currentFileInfo;
            }
        }

        private void LoadPackFiles()
        {
            // Every .xml file directly in the folder except the header is treated as a pack.
            // Subfolders are not searched.
            foreach (var file in DirectoryInfo.GetFiles("*.xml"))
            {
                if (file.Name == "mod.xml")
                    continue;

                Log.Info("Loading " + file.FullName);
                var packMetadata = new PackMetadata(CreatorPack.Load(file.FullName, this), file);

                InternalPackList.Add( packMetadata );
                _PackList.Add( packMetadata.Pack );
            }

            PackList = _PackList.AsReadOnly();
        }

        private void EnsurePackFilesLoaded()
        {
            if (IsOnlyHeaderLoaded)
                throw new InvalidOperationException("You need to finish loading this object before calling this method");
        }

        /// <summary>
        /// Returns null for a missing element, which is why callers test with IsNullOrEmpty.
        /// </summary>
        private string GetRootProperty(string name)
        {
            var node = RootNode[name];
            return node != null ? node.InnerText : null;
        }

        private void SetRootProperty(string name, string value)
        {
            var node = RootNode[name];
            // The element is created on the first set. Every call then rewrites the whole header
            // file.
            if (node == null)
            {
                node = XmlDocument.CreateElement(name);
                RootNode.AppendChild(node);
            }

            node.InnerText = value;
            XmlDocument.Save(RootFileFullName);
        }

        private void DeletePackFiles(int packIndex)
        {
            // Removes the companion file, then the xml file itself.
            File.Delete(CreatorPack.GetCSVFilename(InternalPackList[packIndex].CurrentFileInfo.FullName));
            InternalPackList[packIndex].CurrentFileInfo.Delete();
        }

        /// <summary>
        /// Removes the folder and everything in it from disk. It does not touch any Mod object
        /// already built on that path.
        /// </summary>
        public static void Delete(string path)
        {
            var directoryInfo = new DirectoryInfo( path );
            DeleteDirectoryContents( directoryInfo );
            directoryInfo.Delete();
        }

        /// <summary>
        /// Works depth-first. Each subfolder is emptied before it is deleted, because
        /// DirectoryInfo.Delete without the recursive flag fails on a folder that still has
        /// contents.
        /// </summary>
        private static void DeleteDirectoryContents(DirectoryInfo directory)
        {
            foreach (var file in directory.GetFiles())
                file.Delete();

            foreach (var subdirectory in directory.GetDirectories())
            {
                DeleteDirectoryContents(subdirectory);
                subdirectory.Delete();
            }
        }
        
    }
}
