/*
 * Round-trips small graphs of persistable objects through a temporary file with Serializer.Persist
 * and Deserializer.Retrieve. It also checks the bytes-per-type telemetry log, self-loops in
 * DirectedGraph, a reloaded decision logic and automatic static initialization. The persistence
 * tests delete the file right after reading it, before any assert runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Engine.Tests
{
    public class CoreTests
    {
        private enum Rank { Low, High }

        /// <summary>
        /// Has one persisted member of each kind used here: text, number, enum, single reference,
        /// sequence of references, dictionary and nullable property. VassalsSeenOnRetrieved has no
        /// persistence attribute, so it only records what OnRetrieved saw.
        /// </summary>
        private class SavedHouse : IPersistable, IRetrievedHandler
        {
            [PersistableField] public string Name;
            [PersistableField] public int Wealth;
            [PersistableField] public Rank Rank;
            [PersistableField] public SavedHouse Liege;
            [PersistableField] public IEnumerable<SavedHouse> Vassals;
            [PersistableField] public PersistableDictionary<string, SavedHouse> ByName;
            [PersistableProperty] public float? Prestige { get; set; }
            public int VassalsSeenOnRetrieved = -1;

            void IRetrievedHandler.OnRetrieved()
            {
                // Counts the liege's vassals at the moment the deserializer calls back, and a
                // house with no liege keeps -1. A count of 2 shows that the liege's list was
                // filled in before the vassal was told.
                VassalsSeenOnRetrieved = Liege == null ? -1 : Liege.Vassals.Count();
            }
        }

        [Fact]
        public void SaveAndLoadKeepFieldsListsAndSharedReferences()
        {
            var liege = new SavedHouse { Name = "Atreo", Wealth = 120, Rank = Rank.High, Prestige = 2.5f };
            var first = new SavedHouse { Name = "Brell", Wealth = 30, Liege = liege };
            // A null name, a negative wealth and no prestige must each come back as written.
            var second = new SavedHouse { Name = null, Wealth = -4, Liege = liege };
            // The liege and its vassals point at each other, and the dictionary points at the
            // first vassal again, so the file holds both shared and cyclic references.
            liege.Vassals = new List<SavedHouse> { first, second };
            liege.ByName = new PersistableDictionary<string, SavedHouse> { { "Brell", first } };
            var file = Path.GetTempFileName();

            Serializer.Persist(file, Version.Get("1.2.3.4"), liege);
            var loaded = (SavedHouse)Deserializer.Retrieve(file)[0];
            File.Delete(file);

            Assert.Equal(("Atreo", 120, Rank.High, (float?)2.5f), (loaded.Name, loaded.Wealth, loaded.Rank, loaded.Prestige));
            var vassals = loaded.Vassals.ToList();
            Assert.Equal(new[] { "Brell", null }, vassals.Select(v => v.Name));
            Assert.Equal(new[] { 30, -4 }, vassals.Select(v => v.Wealth));
            // Both vassals must hold the one loaded liege, not copies of it.
            Assert.All(vassals, v => Assert.Same(loaded, v.Liege));
            Assert.Null(vassals[1].Prestige);
            Assert.Same(vassals[0], Assert.Single(loaded.ByName).Value);
            // Referenced objects are told they were read only once the whole graph is in.
            Assert.All(vassals, v => Assert.Equal(2, v.VassalsSeenOnRetrieved));
        }

        [Fact]
        public void LoadReadsRootsInOrderAndStopsAtTheCountAsked()
        {
            var summary = new SavedHouse { Name = "summary" };
            var game = new SavedHouse { Name = "game", Liege = summary };
            var file = Path.GetTempFileName();

            Serializer.Persist(file, Version.Get("1.2.3.4"), summary, game);
            // A count of 1 returns just the first root, in the order the roots were given to
            // Persist.
            var header = Deserializer.Retrieve(file, 1);
            var all = Deserializer.Retrieve(file);
            File.Delete(file);

            Assert.Equal("summary", Assert.IsType<SavedHouse>(Assert.Single(header)).Name);
            Assert.Equal(new[] { "summary", "game" }, all.Cast<SavedHouse>().Select(h => h.Name));
            // The later root's reference to the earlier root resolves to the same object.
            Assert.Same(all[0], ((SavedHouse)all[1]).Liege);
        }

        [Fact]
        public void ALaterRootLeavesTheObjectsOfEarlierRootsRetrievedOnce()
        {
            var summary = new SavedHouse { Name = "summary" };
            // The summary reaches itself again through its own dictionary.
            summary.ByName = new PersistableDictionary<string, SavedHouse> { { "summary", summary } };
            var game = new SavedHouse { Name = "game" };
            var file = Path.GetTempFileName();

            Serializer.Persist(file, Version.Get("1.2.3.4"), summary, game);
            var all = Deserializer.Retrieve(file);
            File.Delete(file);

            Assert.Same(all[0], Assert.Single(((SavedHouse)all[0]).ByName).Value);
        }

        [Fact]
        public void TelemetryCreditsEachGapToTheBlockThatFillsIt()
        {
            // The memory appender and the Debug level go on the telemetry's own logger. The
            // hierarchy is marked configured because log4net drops events from an unconfigured
            // hierarchy. All three settings are undone before the asserts.
            var logger = (Logger)LogManager.GetLogger(typeof(DeserializerTypeTelemetry)).Logger;
            var wasConfigured = logger.Hierarchy.Configured;
            var memory = new MemoryAppender();
            logger.AddAppender(memory);
            logger.Level = Level.Debug;
            logger.Hierarchy.Configured = true;
            var telemetry = new DeserializerTypeTelemetry();

            // Each call gives a block's type and its position, and the gap up to the next call is
            // credited to the earlier block. Here String gets 160 - 100 = 60 and Int32 gets 170 -
            // 160 = 10. The block at 170 has no call after it, so it adds nothing.
            telemetry.OnReadObjectBlock(typeof(string), 100);
            telemetry.OnReadObjectBlock(typeof(int), 160);
            telemetry.OnReadObjectBlock(typeof(int), 170);
            telemetry.LogTelemetry();
            logger.Hierarchy.Configured = wasConfigured;
            logger.RemoveAppender(memory);
            logger.Level = null;

            Assert.Equal(new[] { "String, NumInstances = 1, TotalBytes = 60, AvgBytes = 60", "Int32, NumInstances = 1, TotalBytes = 10, AvgBytes = 10" },
                memory.GetEvents().Select(e => e.RenderedMessage));
        }

        [Fact]
        public void ASelfLoopMakesTheGraphCyclic()
        {
            var looped = new DirectedGraph<string>();
            looped.AddNode("a");
            Assert.True(looped.IsAcyclic());
            var activated = new DirectedGraph<string>();
            // Here the self-loop comes first and the node is added after it, so adding a node that
            // already exists must keep its edges.
            activated.AddEdge("b", "b");

            looped.AddEdge("a", "a");
            activated.AddNode("b");

            Assert.False(looped.IsAcyclic());
            Assert.False(activated.IsAcyclic());
        }

        [Fact]
        public void ALoadedDecisionKeepsItsPredictionBand()
        {
            var logic = DecisionLogic.Get(null, 4);
            logic.Add(DecisionLogicFactor.Get(null, 3, "Key"));
            var file = Path.GetTempFileName();

            Serializer.Persist(file, Version.Get("1.2.3.4"), logic);
            var loaded = (DecisionLogic)Deserializer.Retrieve(file)[0];
            File.Delete(file);
            // The loaded logic is initialized with the same null it was built with before its
            // prediction is read.
            loaded.Initialize(null);

            // A sum of 3 is inside the band of 4 either side of zero.
            Assert.Equal(ExpectedResponseOutcome.Uncertain, loaded.Prediction);
        }

        private static int AutoInitializedRuns;
        private static bool NotAutoInitializedRan;

        private class AutoInitialized : IAutomaticallyInitializedType
        {
            static AutoInitialized() { AutoInitializedRuns++; }
        }

        /// <summary>
        /// It has no marker, and nothing else in this class touches it, so its static constructor
        /// runs only if EnsureInitialized picks up unmarked types.
        /// </summary>
        private class NotAutoInitialized
        {
            static NotAutoInitialized() { NotAutoInitializedRan = true; }
        }

        [Fact]
        public void EnsureInitializedRunsTheStaticConstructorOfEachMarkedTypeOnce()
        {
            AutomaticTypeInitialization.EnsureInitialized();
            AutomaticTypeInitialization.EnsureInitialized();

            Assert.Equal(1, AutoInitializedRuns);
            Assert.False(NotAutoInitializedRan);
        }
    }
}
