/*
 * Wraps a mod in a persistable handle. While attached to a Mod, its properties read live from that
 * mod's header. When detached, because it was restored from saved data and no matching mod was
 * found, only the persisted name and staging ID remain and the other properties return null or
 * defaults. After retrieval, OnRetrieved tries to reattach through ModLibrary.GetMod. The setters
 * write through to the Mod, which saves mod.xml at once.
 */
using System;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public class ModMetadata : IPersistable, IRetrievedHandler
    {
        internal Mod Mod { get; private set; }

        public bool IsValid { get { return Mod != null; } }
        public string Name { get { return Mod != null ? Mod.Name : _Name; } }
        public string StagingID { get { return Mod != null ? Mod.StagingID : _StagingID; } }
        public string Path { get { return Mod != null ? Mod.Path : null; } }
        public bool IsPublished { get { return Mod != null && !string.IsNullOrEmpty(Mod.SteamPublishedFileID); } }
        public string SteamUserID { get { return Mod != null ? Mod.SteamUserID : null; } }
        public string SteamPublishedFileID { get { return Mod != null ? Mod.SteamPublishedFileID : null; } }
        /// <summary>
        /// A detached handle reports the running game's version, so IsMatchingVersion is true for
        /// it.
        /// </summary>
        public Version SavedOnGameVersion { get { return Mod != null ? Mod.SavedOnGameVersion : Main.Version; } }

        /// <summary>
        /// Only the product, major and minor parts are compared, so two versions that differ only
        /// in later parts still match.
        /// </summary>
        public bool IsMatchingVersion
        {
            get
            {
                var savedVersion = SavedOnGameVersion;
                return savedVersion.ProductVersion == Main.Version.ProductVersion
                    && savedVersion.MajorVersion == Main.Version.MajorVersion
                    && savedVersion.MinorVersion == Main.Version.MinorVersion;
            }
        }

        /// <summary>
        /// Only these two fields are saved; the Mod reference is rebuilt on retrieval.
        /// </summary>
        [PersistableField]
        private string _Name;
        [PersistableField]
        private string _StagingID;

        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ModMetadata));

        internal ModMetadata(Mod mod)
        {
            SetMod(mod);
        }

        void IRetrievedHandler.OnRetrieved()
        {
            // GetMod matches on the staging ID or the core ID. When nothing is found the handle
            // stays detached and IsValid is false.
            var mod = ModLibrary.GetMod(_StagingID);
            if (mod != null)
                SetMod(mod.Mod);
        }

        public bool CheckNotExternallyDeleted()
        {
            return Mod != null && Mod.CheckNotExternallyDeleted();
        }
        
        public static bool IsValidName(string name)
        {
            // Length is measured after trimming, so a name like two letters padded with spaces
            // fails the three-character minimum.
            name = name.Trim();
            return name.Length >= 3 && name.Length <= 128;
        }

        public void SetName(string name)
        {
            if (!IsValid)
                throw new InvalidOperationException("You cannot set the name of an invalid mod");

            name = name.Trim();
            if (!IsValidName(name))
                throw new ArgumentException("name is invalid");

            Mod.Name = name;
        }

        public void SetSteamDataOnPublish(string userID, string publishedFileID)
        {
            if (!IsValid)
                throw new InvalidOperationException("You cannot set Steam data for an invalid mod");

            // Steam data can be set once. After a published file ID is stored, later calls throw.
            if (IsPublished)
                throw new InvalidOperationException("You cannot modify the Steam data that has already been set for this mod");

            if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(publishedFileID))
                throw new ArgumentException("Both userID and publishedFileID must be valid identifiers");

            Mod.SteamUserID = userID;
            Mod.SteamPublishedFileID = publishedFileID;
        }

        private void SetMod(Mod mod)
        {
            Mod = mod;

            // Copied so that saving this handle keeps the values even if the mod is later missing.
            _Name = mod.Name;
            _StagingID = mod.StagingID;

        }

    }
}
