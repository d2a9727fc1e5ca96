/*
 * Collects per-tick statistics on how many updates the player is shown and how the characters the
 * player knows are spread across importance levels, and dumps them as a CSV report. Initialize
 * attaches handlers to the game's PlayerTurnStarted and PlayerUpdateSet events. Both handlers call
 * EnsureEnoughEntries so that EntryList can be indexed directly by the current tick. The
 * turn-start handler fills a tick's snapshot once, the update handler counts updates for that
 * tick, and GetTelemetryReport writes every entry as one CSV row. NumUpdatesShown is a running
 * total kept apart from the per-tick table.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal class UpdateVisibilityTelemetry : ITelemetryReportSource, IInitializable, IPersistable
    {
        private Game Game;

        /// <summary>
        /// This running total covers the whole game. It is incremented on every PlayerUpdateSet
        /// whatever the build, unlike the per-tick counters.
        /// </summary>
        [PersistableProperty("0.9.16.0d2")]
        public int NumUpdatesShown
        {
            get;
            private set;
        }

        /// <summary>
        /// Our data table
        /// </summary>
        class TurnEntry : IPersistable
        {
            /// <summary>
            /// Tick equals this entry's index in EntryList, as set by EnsureEnoughEntries.
            /// </summary>
            [PersistableField]
            public int Tick;
            [PersistableField("0.9.15.0d13")]
            public HouseType PlayerHouseType;
            [PersistableField("0.9.15.0d13")]
            public int PlayerDomainSize;
            [PersistableField("0.9.15.0d13")]
            public int OverallImportanceModifier;
            [PersistableField("0.9.15.0d13")]
            public int HouseMembersImportanceModifier;
            [PersistableField("0.9.15.0d13")]
            public int KinImportanceModifier;
            /// <summary>
            /// Incremented once for each PlayerUpdateSet raised during this tick.
            /// </summary>
            [PersistableField]
            public int UpdatesShown;
            /// <summary>
            /// Each ...Characters field counts the known characters at that level. The matching
            /// ...Heads field counts the subset of those characters that are heads.
            /// </summary>
            [PersistableField]
            public int HighestCharacters;
            [PersistableField]
            public int HighestHeads;
            [PersistableField]
            public int HighCharacters;
            [PersistableField]
            public int HighHeads;
            [PersistableField]
            public int MediumCharacters;
            [PersistableField]
            public int MediumHeads;
            [PersistableField]
            public int LowCharacters;
            [PersistableField]
            public int LowHeads;
            [PersistableField]
            public int LowestCharacters;
            [PersistableField]
            public int LowestHeads;
        }
        /// <summary>
        /// Persistence goes through this property. The getter hands out the live list, and the
        /// setter copies the loaded sequence into a fresh List so that later Add calls work.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<TurnEntry> EntryList_Persistence
        {
            get
            {
                return EntryList;
            }
            set
            {
                EntryList = new List<TurnEntry>(value);
            }
        }
        private List<TurnEntry> EntryList = new List<TurnEntry>();

        /// <summary>
        /// Initialization runs in the constructor, so event handlers are attached as soon as the
        /// object exists.
        /// </summary>
        public UpdateVisibilityTelemetry(Game game)
        {
            (this as IInitializable).Initialize(game);
        }

        LazyText ITelemetryReportSource.GetTelemetryReport()
        {
            StringBuilder builder = new StringBuilder();

            // The column order here must match the field order of the row built below.
            builder.AppendLine("Turn, Player House, Domain Size, Overall Importance Modifier, House Members Importance Modifier, Kin Importance Modifier, Non-Decision Updates Shown, Highest Characters, Highest Heads, High Characters, High Heads, Medium Characters, Medium Heads, Low Characters, Low Heads, Lowest Characters, Lowest Heads");
            for (int i = 0; i < EntryList.Count; i++)
            {
                var entry = EntryList[i];
                builder.AppendLine(entry.Tick + ", "
                    + entry.PlayerHouseType + ", "
                    + entry.PlayerDomainSize + ", "
                    + entry.OverallImportanceModifier + ", "
                    + entry.HouseMembersImportanceModifier + ", "
                    + entry.KinImportanceModifier + ", "
                    + entry.UpdatesShown + ", "
                    + entry.HighestCharacters + ", "
                    + entry.HighestHeads + ", "
                    + entry.HighCharacters + ", "
                    + entry.HighHeads + ", "
                    + entry.MediumCharacters + ", "
                    + entry.MediumHeads + ", "
                    + entry.LowCharacters + ", "
                    + entry.LowHeads + ", "
                    + entry.LowestCharacters + ", "
                    + entry.LowestHeads);
            }

            // The path is relative, so it resolves against the process's current working
            // directory, and any earlier file there is replaced.
            string FileTarget = "tmp/popuptelemetry.csv";
            System.IO.File.WriteAllText(FileTarget, builder.ToString());
            // The report text only points to the file; the table itself is not included in it.
            return LazyText.Get(Environment.NewLine + "Update Visibility Report - output to " + FileTarget);
        }

        void IInitializable.Initialize(Game game)
        {
            Game = game;

            // Do not track telemetry on releases - consumes a lot of resources (and is a slight privacy issue)
            if (!string.IsNullOrEmpty(Main.Version.BuildSuffix))
            {
                Game.PlayerTurnStarted += Game_PlayerTurnStarted;
                Game.PlayerUpdateSet += Game_PlayerUpdateSet;
            }

            // This handler is attached on every build, so NumUpdatesShown keeps counting even when
            // the per-tick handlers above are not subscribed.
            Game.PlayerUpdateSet += (s, e) => { NumUpdatesShown++; };
        }

        private void Game_PlayerTurnStarted(object sender, PlayerTurnStartedEventArgs e)
        {
            var player = Game.PlayerCharacter;
            // Without a player character there is nothing to snapshot, and no entry is created for
            // this tick.
            if (player != null)
            {
                EnsureEnoughEntries();
                // This index is valid because EnsureEnoughEntries has grown the list to at least
                // Tick + 1 entries.
                TurnEntry entry = EntryList[Game.Galaxy.CurrentTime.Tick];
                // If all five character counts are still zero, this tick's snapshot has not been
                // taken yet, so a second turn start in the same tick does not double the counts.
                // If the player knows no characters, the counts stay zero and the header fields
                // are simply written again next time.
                if (   entry.HighestCharacters == 0
                    && entry.HighCharacters == 0
                    && entry.MediumCharacters == 0
                    && entry.LowCharacters == 0
                    && entry.LowestCharacters == 0)
                {
                    entry.PlayerHouseType = Game.PlayerHouse.GetHouseType();
                    // The traversal result is disposable, and using releases it right after its
                    // Count is read.
                    using (var playerSystems = Game.Domains.Get<Simulation.Core.CoreDom>().Traversal.GetSystems(Game.PlayerHouse.GetDomain()))
                        entry.PlayerDomainSize = playerSystems.Count;

                    entry.OverallImportanceModifier = Game.Galaxy.Get<Simulation.Core.Components.GalaxyCore>().OverallImportanceModifier;
                    entry.HouseMembersImportanceModifier = Game.Galaxy.Get<Simulation.Core.Components.GalaxyCore>().HouseMembersImportanceModifier;
                    entry.KinImportanceModifier = Game.Galaxy.Get<Simulation.Core.Components.GalaxyCore>().KinImportanceModifier;

                    // Each known character is counted in the bucket for its level; a level outside
                    // these five cases is not counted.
                    for (int i = 0; i < player.KnownCharacterList.Count; i++)
                        switch (player.KnownCharacterList[i].Get<Evaluator.Importance.CharacterImportanceCache>().ImportanceLevel)
                        {
                            case Importance.ImportanceLevel.Highest:
                                if (player.KnownCharacterList[i].IsHead())
                                    entry.HighestHeads++;
                                entry.HighestCharacters++;
                                break;
                            case Importance.ImportanceLevel.High:
                                if (player.KnownCharacterList[i].IsHead())
                                    entry.HighHeads++;
                                entry.HighCharacters++;
                                break;
                            case Importance.ImportanceLevel.Medium:
                                if (player.KnownCharacterList[i].IsHead())
                                    entry.MediumHeads++;
                                entry.MediumCharacters++;
                                break;
                            case Importance.ImportanceLevel.Low:
                                if (player.KnownCharacterList[i].IsHead())
                                    entry.LowHeads++;
                                entry.LowCharacters++;
                                break;
                            case Importance.ImportanceLevel.Lowest:
                                if (player.KnownCharacterList[i].IsHead())
                                    entry.LowestHeads++;
                                entry.LowestCharacters++;
                                break;
                        }
                }
            }
        }

        private void Game_PlayerUpdateSet(object sender, PlayerUpdateSetEventArgs e)
        {
            EnsureEnoughEntries();
            // The current tick's entry is incremented even if the turn-start snapshot for that
            // tick was never taken.
            EntryList[Game.Galaxy.CurrentTime.Tick].UpdatesShown++;
        }

        private void EnsureEnoughEntries()
        {
            // Appends entries until index Tick exists. With an empty list and tick 3, entries for
            // ticks 0, 1, 2 and 3 are added, and each new entry's Tick is set to its own index.
            while (EntryList.Count <= Game.Galaxy.CurrentTime.Tick)
            {
                EntryList.Add(new TurnEntry());
                EntryList[EntryList.Count - 1].Tick = EntryList.Count - 1;
            }
        }
    }
}
