/*
 * Keeps a static registry of mods loaded at header level only: the core mod from the Core folder,
 * and one mod for each subfolder of Mods. The static constructor starts Main and loads the library
 * on first use of the class. Lookups and the rebuild take LockObj. ReloadLibraryLazy and DeleteMod
 * only set a flag, and the next AppendMods rebuilds both lists. ModList and MetadataList hold one
 * entry per subfolder in the same order; the core mod is kept apart from both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public static class ModLibrary
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ModLibrary));

        public const string RelativeModsPath = "Mods";
        internal const string RelativeCoreModPath = "Core";
        internal const string CoreModStagingID = "Core";

        /// <summary>
        /// Replaced by a new instance on every rebuild, so references held from before a reload
        /// point at the older object.
        /// </summary>
        internal static ModMetadata CoreModMetadata { get; private set; }

        private static readonly List<Mod> ModList = new List<Mod>();
        private static readonly List<ModMetadata> MetadataList = new List<ModMetadata>();

        private static readonly object LockObj = new object();
        private static Mod CoreMod;
        /// <summary>
        /// Checked only by AppendMods; GetMod searches whatever lists are current, even after a
        /// delete.
        /// </summary>
        private static bool ReloadOnNextRetrieve;

        static ModLibrary()
        {
            Main.Start();
            LoadLibrary();
        }

        public static void ReloadLibraryLazy()
        {
            ReloadOnNextRetrieve = true;
        }

        public static IList<ModMetadata> AppendMods(IList<ModMetadata> modList)
        {
            lock (LockObj)
            {
                if (ReloadOnNextRetrieve)
                    LoadLibrary();

                modList.AddFromList( MetadataList );
            }

            return modList;
        }

        public static PooledList<ModMetadata> GetMods()
        {
            // The cast works because AppendMods returns the same list it was given. ModList.Count
            // is read without the lock and only sizes the pooled list.
            return AppendMods(PooledList<ModMetadata>.Get(ModList.Count)) as PooledList<ModMetadata>;
        }
        
        public static ModMetadata GetMod( string stagingIDorSteamPublishedFileID )
        {
            lock (LockObj)
            {
                // The fixed core ID is tested first. Otherwise the first mod whose staging ID or
                // Steam published file ID equals the argument wins, and null is returned when
                // nothing matches.
                if (stagingIDorSteamPublishedFileID == CoreModStagingID)
                    return CoreModMetadata;

                for (int i = 0; i < MetadataList.Count; i++)
                {
                    if (MetadataList[i].StagingID == stagingIDorSteamPublishedFileID || MetadataList[i].SteamPublishedFileID == stagingIDorSteamPublishedFileID)
                        return MetadataList[i];
                }

                return null;    
            }
        }

        public static void DeleteMod(ModMetadata mod)
        {
            // The folder is gone at once, but the lists keep the deleted mod until the next
            // AppendMods rebuilds them.
            Mod.Delete(mod.Path);
            ReloadOnNextRetrieve = true;
        }

        private static void LoadLibrary()
        {
            lock (LockObj)
            {
                Log.Info("Loading mod header files...");

                var coreDirectoryInfo = new DirectoryInfo( RelativeCoreModPath );
                // Relative folder names are resolved against the working directory, and only
                // headers are read. Building a Mod also creates a missing folder and header.
                CoreMod = new Mod(coreDirectoryInfo.FullName, true);
                Log.Info("Loaded header for " + CoreMod.Name);

                CoreModMetadata = new ModMetadata(CoreMod);

                // Clearing and refilling inside the lock means GetMod and AppendMods never see a
                // half-built list.
                ModList.Clear();
                MetadataList.Clear();

                var directoryInfo = new DirectoryInfo(RelativeModsPath);

                foreach (var subdirectoryInfo in directoryInfo.GetDirectories())
                {
                    var mod = new Mod(subdirectoryInfo.FullName, true);
                    Log.Info("Loaded header for " + mod.Name); 
                    ModList.Add(mod);
                    MetadataList.Add(new ModMetadata(mod));
                }

                ReloadOnNextRetrieve = false;
            }
        }
    }
}
