/*
 * Holds the list of mods chosen for one game, starting with the core mod when constructed. Mods
 * can be added until LoadMods runs. After that the setup is locked, and GetAll gathers creatable
 * objects of one type from every mod in list order. LoadMods works in two passes: it brings each
 * mod to a full load, then injects the packs of all mods into Parameters.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public class ModSetup : IPersistable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ModSetup));

        /// <summary>
        /// Kept in the order mods were added; Contains in Add keeps duplicates out.
        /// </summary>
        private List<ModMetadata> _ModList = new List<ModMetadata>();

        /// <summary>
        /// Persisted, so a setup restored after loading still refuses Add.
        /// </summary>
        [PersistableField]
        private bool AreModsLoaded;

        [PersistableProperty]
        private IEnumerable<ModMetadata> ModList_Persistence
        {
            get { return _ModList; }
            // Copies the incoming sequence into a new list, so the setup never holds the caller's
            // collection.
            set { _ModList = new List<ModMetadata>(value); }
        }

        public bool IsValid
        {
            get
            {
                for (int i = 0; i < _ModList.Count; i++)
                {
                    if (!_ModList[i].IsValid)
                        return false;
                }

                return true;
            }
        }
        /// <summary>
        /// The core mod counts as one entry, so any added mod makes this true.
        /// </summary>
        public bool IsUsingMoreThanCore { get { return _ModList.Count > 1; } }

        public ModSetup()
        {
            // Reading CoreModMetadata runs ModLibrary's static constructor on first use. A null
            // value is skipped by Add.
            Add( ModLibrary.CoreModMetadata );
        }

        public void Add(ModMetadata mod)
        {
            if (AreModsLoaded)
                throw new InvalidOperationException("Cannot add more mods at this point");

            if (mod != null && !_ModList.Contains(mod))
                _ModList.Add(mod);
        }

        public void AppendModNames(IList<string> list)
        {
            for (int i = 0; i < _ModList.Count; i++)
            {
                list.Add
                (
                      _ModList[i].Name
                    + (   _ModList[i].IsValid
                        ? ""
                        : Parameters.GetString("Mods.UnavailableSuffix")
                      )
                );
            }
        }

        public void AppendMods(IList<ModMetadata> modList)
        {
            modList.AddFromList( _ModList );
        }

        /// <summary>
        /// Every entry must be attached to a Mod (IsValid), because each one's Mod is used
        /// directly.
        /// </summary>
        internal void LoadMods(bool fullReload = false)
        {
            for (int i = 0; i < _ModList.Count; i++)
            {
                Log.Info("Loading " + _ModList[i].Mod.Name);
                if (fullReload)
                    _ModList[i].Mod.Reload();
                else
                    _ModList[i].Mod.EnsureLoaded();
            }
                
            Log.Info("Injecting mod data");

            // Injection starts only after every mod in the list has finished loading.
            for (int i = 0; i < _ModList.Count; i++)
                _ModList[i].Mod.InjectPacksIntoParameters();

            AreModsLoaded = true;
        }

        internal List<T> GetAll<T>()
            where T : class, ICreateable
        {
            if (!AreModsLoaded)
                throw new InvalidOperationException("Mods not yet loaded");

            List<T> list = new List<T>();

            for (int i = 0; i < _ModList.Count; i++)
                _ModList[i].Mod.AppendAll( list );

            return list;
        }
    }
}
