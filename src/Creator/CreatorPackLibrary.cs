/*
 * Loads every pack file in config/packs/ when constructed, optionally passes their tables to
 * Parameters, and serves lookups of createables by type across all packs. Loading is serialized by
 * one static lock. The injection flag is static too, so data reaches Parameters once per process
 * unless ForceReload asks again. Construction also writes a CSV report of storylet update texts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Update;
using log4net;
using System;
using System.Text;
using System.Collections;

namespace Telmetra.StarDynasties.Engine.Creator
{
    class CreatorPackLibrary
    {
        /// <summary>
        /// A relative path, resolved against the working directory; only files ending in .xml are
        /// loaded, each with its CSV beside it.
        /// </summary>
        const string PacksPath = "config/packs/";

        List<CreatorPack> CreatorPackList = new List<CreatorPack>();
        private static readonly ILog Log =
            LogManager.GetLogger(typeof(CreatorPackLibrary));
        static readonly object LockObj = new object();
        static bool HasLoadedFirstTime = false;

        internal CreatorPackLibrary()
        {
            Load();
            DumpUpdateAnalysis();
        }

        public void ForceReload()
        {
            Load(true);
        }

        /// <summary>
        /// Collects every createable castable to T, pack by pack, in the order the packs were
        /// loaded.
        /// </summary>
        public List<T> GetAll<T>() where T:class
        {
            List<T> list = new List<T>();

            for (int p = 0; p < CreatorPackList.Count; p++)
            {
                IList<ICreateable> itemList = CreatorPackList[p].GetCreatables();
                for (int i = 0; i < itemList.Count; i++)
                {
                    T castItem = itemList[i] as T;
                    if (castItem != null)
                    {
                        list.Add(castItem);
                    }
                }
            }

            return list;
        }

        void Load(bool forceReloadParameters=false)
        {
            lock (LockObj)
            {
                Log.Info("Loading creator packs...");
                // Packs loaded earlier are dropped, so a reload replaces them rather than adding
                // to them.
                CreatorPackList.Clear();
                foreach (var file in Directory.GetFiles(PacksPath, "*.xml"))
                {
                    Log.Info("Loading " + file);
                    CreatorPackList.Add(CreatorPack.Load(file));
                }
                Log.Info("Creator packs loaded");

                // A plain reload after the first skips this step, so the newly loaded packs'
                // tables are not passed to Parameters.
                if (forceReloadParameters || !HasLoadedFirstTime)
                {
                    Log.Info("Injecting creator pack data into Parameters");

                    foreach (CreatorPack pack in CreatorPackList)
                    {
                        pack.InjectIntoParameters();
                    }

                    HasLoadedFirstTime = true;
                }
            }
        }

        void DumpUpdateAnalysis()
        {
            // Builds a flat list holding each root storylet followed by whatever
            // AppendContainedStorylets adds for it.
            List<Storylet> list = new List<Storylet>();
            var rootList = this.GetAll<Storylet>();
            for (int r = 0; r < rootList.Count; r++)
            {
                list.Add(rootList[r]);
                rootList[r].AppendContainedStorylets(list);
            }

            StringBuilder csvOut = new StringBuilder();
            csvOut.Append("Name, Summary, Title, Image, Description");

            for (int i = 0; i < list.Count; i++)
            {
                // Only storylets with an update generator get a row. Quotes inside text fields
                // become apostrophes so the quoted fields stay intact, while the name and the
                // image are written unquoted.
                if (list[i].UpdateGenerator != null)
                {
                    StoryNodeUpdateGenerator gen = list[i].UpdateGenerator;

                    string summaryOut = gen.UpdateSummary == null ? null : gen.UpdateSummary.GetValue();
                    string titleOut = gen.UpdateTitle == null ? null : gen.UpdateTitle.GetValue();
                    string descriptionOut = gen.UpdateDescription == null ? null : gen.UpdateDescription.GetValue();
                    string helpOut = gen.UpdateHelpTopics == null ? null : gen.UpdateHelpTopics.GetValue();
                    
                    csvOut.Append(Environment.NewLine
                        + list[i].StoryName + ",\"" + (summaryOut == null ? "" : summaryOut.Replace("\"", "'")) + "\",\"" + (titleOut == null ? "" : titleOut.Replace("\"", "'")) + "\"," + (gen.UpdateImage == null ? "" : gen.UpdateImage.GetValue()) + ",\"" 
                        + (descriptionOut == null ? "" : descriptionOut.Replace("\"", "'")) + "\",\""
                        + (helpOut == null ? "" : helpOut.Replace("\"", "'")) + "\"");
                }
            }

            // The tmp directory must already exist under the working directory, or WriteAllText
            // throws; an existing file is overwritten.
            File.WriteAllText("tmp/storylet_updates.csv", csvOut.ToString());
        }
    }
}
