/*
 * Collects economy samples in memory and dumps them as two CSV files when a telemetry report is
 * requested. Callers push House and StarSystem snapshots through the AddSample overloads, which
 * drop disabled or Noble houses and uncolonized systems. Each sample copies its figures when it is
 * constructed, so later changes to the entities do not alter it. GetTelemetryReport writes a
 * header and every sample gathered so far into each file, then returns a short text naming the two
 * files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    /// <summary>
    /// Telemetry for the Economy Domain.
    /// Used by the Debug System to write information about the Domain to the Debug Console.
    /// </summary>
    class EconomyTelemetry : ITelemetryReportSource
    {
        /// <summary>
        /// Used only to pass into each sample, which reads the current tick from the galaxy.
        /// </summary>
        private readonly Game Game;
        /// <summary>
        /// Grows with every accepted AddSample call. GetTelemetryReport reads these lists without
        /// clearing them, so each report rewrites the whole history.
        /// </summary>
        private readonly List<HouseSample> HouseSampleList = new List<HouseSample>();
        private readonly List<StarSystemSample> StarSystemSampleList = new List<StarSystemSample>();

        public EconomyTelemetry(Game game)
        {
            this.Game = game;
        }

        public LazyText GetTelemetryReport()
        {
            var textToWrite = new StringBuilder("");

            // The header is written with no leading newline, and each sample prepends its own
            // newline. Rows are therefore newline-separated, with no trailing newline.
            HouseSample.WriteHeader(textToWrite);

            foreach (var sample in HouseSampleList)
            {
                sample.WriteSample(textToWrite);
            }

            // The path is relative, so it resolves against the process working directory.
            // File.WriteAllText overwrites any previous file and throws if the tmp directory does
            // not exist.
            System.IO.File.WriteAllText("tmp/houseeconsamples.csv", textToWrite.ToString());

            // System Telemetry

            textToWrite = new StringBuilder("");

            // The second file is built in a fresh builder so the house rows are not repeated in
            // it.
            StarSystemSample.WriteHeader(textToWrite);

            foreach (var sample in StarSystemSampleList)
            {
                sample.WriteSample(textToWrite);
            }

            System.IO.File.WriteAllText("tmp/systemeconsamples.csv", textToWrite.ToString());

            // The returned text only names the two files; the sample data itself goes to disk, not
            // to the console.
            return LazyText.Get(Environment.NewLine + "Faction Economy Size Samples - output to tmp/houseeconsamples.csv" + Environment.NewLine + "Star System Economy Size Samples - output to tmp/systemeconsamples.csv");
        }

        /// <summary>
        /// Disabled houses and houses of HouseType.Noble are never sampled.
        /// </summary>
        public void AddSample(House house)
        {
            if (!house.IsEnabled || house.GetHouseType() == HouseType.Noble)
            {
                return;
            }

            HouseSampleList.Add(new HouseSample(Game, house));
        }

        public void AddSample(StarSystem starSystem)
        {
            // Uncolonized systems are skipped, so every stored system sample comes from a
            // colonized system.
            if (!starSystem.IsColonized)
            {
                return;
            }

            StarSystemSampleList.Add(new StarSystemSample(Game, starSystem));
        }

        /// <summary>
        /// Gathers and stores metrics about the Faction Economy on construction.
        /// Also writes the sample to the provided string when called.
        /// </summary>
        class HouseSample
        {
            public readonly int Tick;
            public readonly int HouseID;
            public readonly HouseType HouseType;
            /// <summary>
            /// The three counts default to 0 and are filled only for Ruling, Leading and Archon
            /// houses. Any other house type records zeros for all three.
            /// </summary>
            public readonly int NumSystems;
            public readonly int NumDirect;
            public readonly int NumIndirect;
            public readonly float GrossIncome;
            public readonly float ColonyIncome;
            public readonly float TaxPaid;
            public readonly float Expenses;
            public readonly float NetIncome;

            public static void WriteHeader(StringBuilder fileText)
            {
                fileText.
                    Append("Tick, " +
                    "House, " +
                    "HouseType, " +
                    "NumSystems, " +
                    "NumDirect, " +
                    "NumIndirect, " +
                    "GrossIncome, " +
                    "ColonyIncome, " +
                    "TaxPaid, " +
                    "Expenses, " +
                    "NetIncome");
            }

            public HouseSample(Game game, House house)
            {
                this.Tick = game.Galaxy.CurrentTime.Tick;
                this.HouseID = house.ID;
                this.HouseType = house.GetHouseType();
                // For a Ruling house, NumSystems is fixed at 1 while NumDirect and NumIndirect
                // stay 0.
                if (this.HouseType == HouseType.Ruling)
                {
                    this.NumSystems = 1; // Has no domain
                }
                else if (this.HouseType == HouseType.Leading)
                {
                    var faction = house.GetFaction();
                    // For a Leading house, the direct and total counts are both the faction's own
                    // systems, and the indirect count stays 0.
                    this.NumSystems = this.NumDirect = faction.SystemList.Count;
                }
                else if (this.HouseType == HouseType.Archon)
                {
                    var faction = house.GetFaction();
                    this.NumSystems = this.NumDirect = faction.SystemList.Count();
                    // For an Archon house, the indirect count adds up the systems of every faction
                    // in the league on top of the direct ones. E.g. 4 own systems plus league
                    // factions holding 3 and 2 give NumDirect 4, NumIndirect 5 and NumSystems 9.
                    foreach (var vassal in faction.League.FactionList)
                    {
                        this.NumIndirect += vassal.SystemList.Count;
                    }
                    this.NumSystems += this.NumIndirect;
                }
                // The income figures are the house economy's per-tick values at the moment the
                // sample is taken.
                var houseEconomy = house.Get<HouseEconomy>();
                this.GrossIncome = houseEconomy.GrossIncomeThisTick;
                this.ColonyIncome = houseEconomy.ColonyIncomeThisTick;
                this.TaxPaid = houseEconomy.TaxPaidThisTick;
                this.Expenses = houseEconomy.TotalExpensesThisTick;
                this.NetIncome = houseEconomy.NetIncomeThisTick;
            }

            public void WriteSample(StringBuilder fileText)
            {
                // The column order must match WriteHeader, so adding a field means editing both
                // methods.
                fileText.
                    Append(Environment.NewLine +
                    this.Tick.ToString() + ", " +
                    this.HouseID.ToString() + ", " +
                    this.HouseType.ToString() + ", " +
                    this.NumSystems.ToString() + ", " +
                    this.NumDirect.ToString() + ", " +
                    this.NumIndirect.ToString() + ", " +
                    this.GrossIncome.ToString() + ", " +
                    this.ColonyIncome.ToString() + ", " +
                    this.TaxPaid.ToString() + ", " +
                    this.Expenses.ToString() + ", " +
                    this.NetIncome.ToString());
            }
        }

        /// <summary>
        /// A snapshot of one colonized system's output. Rank is the type of its ruling house at
        /// sample time.
        /// </summary>
        private class StarSystemSample
        {
            public readonly int Tick;
            public readonly int StarSystemID;
            public readonly int InfrastructureLevel;
            public readonly HouseType Rank;
            public readonly float BaseOutput;

            public static void WriteHeader(StringBuilder fileText)
            {
                fileText.
                    Append("Tick, " +
                    "StarSystem, " +
                    "Infrastructure, " +
                    "Rank, " +
                    "BaseOutput");
            }

            public StarSystemSample(Game game, StarSystem starSystem)
            {
                this.Tick = game.Galaxy.CurrentTime.Tick;
                this.StarSystemID = starSystem.ID;
                var starEconomy = starSystem.Get<StarEconomy>();
                this.InfrastructureLevel = starEconomy.InfrastructureLevelThisTick;
                this.Rank = starSystem.RulingHouse.GetHouseType();
                this.BaseOutput = starEconomy.BaseWealthGeneratedThisTick;
            }

            public void WriteSample(StringBuilder fileText)
            {
                // The columns follow the same order as StarSystemSample.WriteHeader.
                fileText.
                    Append(Environment.NewLine +
                    this.Tick.ToString() + ", " +
                    this.StarSystemID.ToString() + ", " +
                    this.InfrastructureLevel.ToString() + ", " +
                    this.Rank.ToString() + ", " +
                    this.BaseOutput.ToString());
            }
        }
    }
}
