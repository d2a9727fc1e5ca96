/*
 * Works out one house's income for each tick and adds the result to the current head's wealth,
 * never taking it below zero. TickHouseEconomy runs a fixed chain of steps. Colony income and any
 * tax income from vassals form the base gross, and flag multipliers give the gross. Tax is then
 * taken at a rate chosen by house type, leading houses lose a vassal-count penalty, and hoarded
 * wealth brings an inflation cost. Player houses also turn unused action points into income. Each
 * step stores its figures in persisted ThisTick properties that later steps read, and
 * GetEconomyReport reads those same figures, plus vassals' and the faction's, to build the
 * accounts text.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Components;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.EconomySys {
    [AttachOnEnable(typeof(House)), After(typeof(OpinionFlagEffectsComponent))]
    internal class HouseEconomy : EntityEvent<HouseEconomyTickedEventArgs>, IPersistable, IIntegrityChecker {
        /// <summary>
        /// Each unused action point becomes half a unit of income, so 6 leftover points give 3.
        /// </summary>
        public const float UnusedAPIncomeMultiplier = 0.5f;

        private static readonly ILog Log = LogManager.GetLogger(typeof(HouseEconomy));

        /// <summary>
        /// These thresholds are read once from Parameters when the type initialises. TickExpenses
        /// charges no inflation at or below the start amount and reaches the full
        /// MaxInflationCostAsPercentage at the max amount.
        /// </summary>
        internal static readonly float StartInflationAtWealthAmount =
            Parameters.GetFloat("EconomySys.StartInflationAtWealthAmount");
        internal static readonly float MaxInflationAtWealthAmount =
            Parameters.GetFloat("EconomySys.MaxInflationAtWealthAmount");
        private static readonly float MaxInflationCostAsPercentage =
            Parameters.GetFloat("EconomySys.MaxInflationCostAsPercentage");

        /// <summary>
        /// Cached in OnAttach and null before it runs; the tick and report methods rely on them.
        /// </summary>
        private CoreDom CoreDom;
        private EconomyDom EconomyDom;
        private PoliticsDom PoliticsDom;

        #region Persistable

        /// <summary>
        /// Every ThisTick figure is overwritten on each TickHouseEconomy call and persisted, so the
        /// report can show the last tick's accounts after a load.
        /// </summary>
        [PersistableProperty] public float ColonyIncomeBonusFractionThisTick { get; private set; }
        [PersistableProperty] public float ColonyIncomeBonusThisTick { get; private set; }
        [PersistableProperty] public float ColonyIncomeThisTick { get; private set; }

        [PersistableProperty] public float TaxedAtRateThisTick { get; private set; }
        [PersistableProperty] public float BaseTaxPaidThisTick { get; private set; }
        [PersistableProperty] public float TaxPaidBonusFractionThisTick { get; private set; }
        [PersistableProperty] public float TaxPaidBonusThisTick { get; private set; }
        [PersistableProperty] public float TaxPaidThisTick { get; private set; }
        /// <summary>
        /// Read-only view built in OnAttach over the list instance that the backing field holds at
        /// that moment. GetTaxPaidBonusFractionFromFlags clears and refills that instance in place
        /// instead of replacing it, so the view keeps tracking it.
        /// </summary>
        public IList<IPersistableTextAppendable> TaxPaidEffectList { get; private set; }
        private List<IPersistableTextAppendable> _TaxPaidEffectList = new List<IPersistableTextAppendable>();
        [PersistableProperty]
        private IEnumerable<IPersistableTextAppendable> TaxPaidEffectList_Persistence {
            get { return _TaxPaidEffectList; }
            set { _TaxPaidEffectList = new List<IPersistableTextAppendable>(value); }
        }
        [PersistableProperty] public float TaxSentBonusFractionThisTick { get; private set; }
        [PersistableProperty] public float TaxSentBonusThisTick { get; private set; }
        [PersistableProperty] public float TaxSentThisTick { get; private set; }
        public IList<IPersistableTextAppendable> TaxSentEffectList { get; private set; }
        private List<IPersistableTextAppendable> _TaxSentEffectList = new List<IPersistableTextAppendable>();
        [PersistableProperty]
        private IEnumerable<IPersistableTextAppendable> TaxSentEffectList_Persistence {
            get { return _TaxSentEffectList; }
            set { _TaxSentEffectList = new List<IPersistableTextAppendable>(value); }
        }

        [PersistableProperty] public float BaseGrossIncomeThisTick { get; private set; }
        [PersistableProperty] public float GrossIncomeBonusFractionThisTick { get; private set; }
        [PersistableProperty] public float GrossIncomeBonusThisTick { get; private set; }
        [PersistableProperty] public float GrossIncomeThisTick { get; private set; }
        public IList<IPersistableTextAppendable> GrossIncomeEffectList { get; private set; }
        private List<IPersistableTextAppendable> _GrossIncomeEffectList = new List<IPersistableTextAppendable>();
        [PersistableProperty]
        private IEnumerable<IPersistableTextAppendable> GrossIncomeEffectList_Persistence {
            get { return _GrossIncomeEffectList; }
            set { _GrossIncomeEffectList = new List<IPersistableTextAppendable>(value); }
        }

        [PersistableProperty] public float BureaucracyLostIncomeThisTick { get; private set; }
        [PersistableProperty] public float IncomeLessTaxAndBureaucracyThisTick { get; private set; }

        [PersistableProperty] public float InflationCostThisTick { get; private set; }

        [PersistableProperty] public float TotalExpensesThisTick { get; private set; }

        [PersistableProperty("0.9.12.0d4")] public float UnusedAPIncomeThisTick { get; private set; }

        [PersistableProperty] public float NetIncomeThisTick { get; private set; }
        /// <summary>
        /// True when the head's wealth plus income after tax and bureaucracy is negative. It is
        /// judged before inflation and unused action point income are counted.
        /// </summary>
        [PersistableProperty] public bool IsInPovertyThisTick { get; private set; }
        #endregion

        /// <summary>
        /// The cast yields null when the entity is not a House, and nearly every method here would
        /// then throw on its first use of House.
        /// </summary>
        private House House {
            get { return Entity as House; }
        }

        /// <summary>
        /// Domains are looked up and the read-only views built before anything else. The flag
        /// effect is added here only when already enabled. OnEnable adds it on later enabling, and
        /// AddFlagEffect's duplicate check keeps the two paths from adding it twice.
        /// </summary>
        public override void OnAttach() {
            CoreDom = Game.Domains.Get<CoreDom>();
            EconomyDom = Game.Domains.Get<EconomyDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();

            TaxPaidEffectList = _TaxPaidEffectList.AsReadOnly();
            TaxSentEffectList = _TaxSentEffectList.AsReadOnly();
            GrossIncomeEffectList = _GrossIncomeEffectList.AsReadOnly();

            if (IsEnabled) {
                AddFlagEffect();
            }
        }

        public override void OnEnable() {
            base.OnEnable();
            AddFlagEffect();
        }

        /// <summary>
        /// Scans the house's opinion flag effects for any HouseInPovertyOpinionFlagEffect and adds
        /// one only when none is found, so repeated calls leave at most one from this method.
        /// </summary>
        private void AddFlagEffect() {
            bool already = false;
            foreach (var flag in House.Get<OpinionFlagEffectsComponent>().OpinionFlagEffectList) {
                if (flag is HouseInPovertyOpinionFlagEffect) {
                    already = true;
                    break;
                }
            }

            if (already == false) {
                House.Get<OpinionFlagEffectsComponent>()
                     .AddOpinionFlagEffect(HouseInPovertyOpinionFlagEffect.Get(House));
            }
        }

        /// <summary>
        /// Builds the accounts text from figures stored by the last TickHouseEconomy call, so it
        /// reflects the previous tick until the next one runs. Houses that are not leading get an
        /// empty text. Sections follow in this order: home system, tax income from vassals, gross,
        /// tax paid, bureaucracy, inflation, total expenses, personal projects, net. The indent
        /// tags line values up in one column.
        /// </summary>
        public LazyText GetEconomyReport() {
            const string in_tag        = "<indent=80em>";
            const string end_in_tag    = "</indent>";
            var          report_effect = LazyText.Get();

            if (House.IsLeading() == false) {
                return report_effect;
            }

            //System level
            {
                var home_system_eco = House.HomeSystem?.Get<StarEconomy>();

                if (home_system_eco != null) { //Who knows, the ai could have killed everyone in that system... rip
                    report_effect.Append(
                        "Home System Income (Infrastructure was <v>", home_system_eco.InfrastructureLevelThisTick, "</v>)"
                    );
                    report_effect
                           .Append($"{Environment.NewLine}    Base Income", in_tag, "<av>")
                           .Append(home_system_eco.WealthGeneratedThisTick)
                           .Append("</av>", end_in_tag);
                    // The per-effect breakdown appears only when effects actually changed the
                    // system's wealth from its base.
                    if (home_system_eco.WealthGeneratedThisTick !=
                        home_system_eco.BaseWealthGeneratedThisTick) {
                        report_effect
                               .Append($"{Environment.NewLine}        Wealth Generated (<av>")
                               .Append(home_system_eco.BaseWealthGeneratedThisTick)
                               .Append("</av>)");
                        for (int i = 0; i < home_system_eco.WealthGeneratedEffectList.Count; i++) {
                            var row = home_system_eco.WealthGeneratedEffectList[i];
                            report_effect.Append(
                                Environment.NewLine + "        ", row
                            );
                        }
                    }
                    report_effect
                           .Append($"{Environment.NewLine}    Administration (<av>")
                           .Append(ColonyIncomeBonusFractionThisTick * 100f)
                           .Append("%</av>)", in_tag, "<av>")
                           .Append(ColonyIncomeBonusThisTick)
                           .Append("</av>", end_in_tag);
                    report_effect.Append(Environment.NewLine);
                }
            }

            //Taxes
            {
                // The vassal list is disposed by the using block, so it must not be kept past it.
                // Sorting puts the vassal sending the most tax first.
                using (var vassals = CoreDom.Traversal.GetVassalRulingHouses(House)) {
                    if (vassals.Count > 0) {
                        report_effect.Append($"{Environment.NewLine}Tax Income");
                        vassals.QuickSort(VassalOrderInAccountsReportComparer);
                        for (int i = 0; i < vassals.Count; i++){
                            var vassal_house_econ = vassals[i].Get<HouseEconomy>();
                            report_effect.Append(
                                $"{Environment.NewLine}    ", vassals[i].GetDomain(), in_tag, "<av>"
                            ).Append(vassal_house_econ.TaxSentThisTick).Append("</av>", end_in_tag);
                            // The base figure and bonus rows appear only when tax-sent bonuses
                            // made the sent amount differ from what the vassal paid.
                            if (vassal_house_econ.TaxSentThisTick != vassal_house_econ.TaxPaidThisTick) {
                                report_effect
                                       .Append($"{Environment.NewLine}        Base Tax (<av>")
                                       .Append(vassal_house_econ.TaxPaidThisTick)
                                       .Append("</av>)");
                                for (int j = 0; j < vassal_house_econ.TaxSentEffectList.Count; j++) {
                                    var row = vassal_house_econ.TaxSentEffectList[j];
                                    report_effect.Append(
                                        $"{Environment.NewLine}        ", row
                                    );
                                }
                            }
                        }
                        // The faction's administration bonus on collected tax is listed once,
                        // after all vassal rows, and only for houses that have a faction with a
                        // FactionEconomy.
                        var faction_of_house = House.GetFaction();
                        if (faction_of_house != null) {
                            var faction_eco = faction_of_house.Get<FactionEconomy>();
                            if (faction_eco != null) {
                                report_effect
                                       .Append($"{Environment.NewLine}    Administration (<av>")
                                       .Append(faction_eco.TaxCollectedFromAdminBonusFractionThisTick * 100f)
                                       .Append("%</av>)", in_tag, "<av>")
                                       .Append(faction_eco.TaxCollectedFromAdminBonusThisTick)
                                       .Append("</av>", end_in_tag);
                               for (int i2 = 0; i2 < faction_eco.TaxCollectedEffectList.Count; i2++){
                                    var row = faction_eco.TaxCollectedEffectList[i2];
                                    report_effect.Append(
                                        $"{Environment.NewLine}    ", row
                                    );
                                }
                            }
                        }
                        report_effect.Append(Environment.NewLine);
                    }
                }


                // The gross section is skipped when nothing was added to or taken from gross
                // income, since it would then repeat the net line.
                if (GrossIncomeThisTick != NetIncomeThisTick) {
                    report_effect.Append($"{Environment.NewLine}Gross Income", in_tag, "<cv>")
                                 .Append(GrossIncomeThisTick)
                                 .Append("</cv>", end_in_tag);
                    if (GrossIncomeBonusThisTick != 0) {
                        report_effect
                               .Append($"{Environment.NewLine}    Base Gross Income (<cv>")
                               .Append(BaseGrossIncomeThisTick)
                               .Append("</cv>)");
                        for (int i = 0; i < GrossIncomeEffectList.Count; i++) {
                            var row = GrossIncomeEffectList[i];
                            report_effect.Append(
                                Environment.NewLine + "    ", row
                            );
                        }
                    }
                    report_effect.Append(Environment.NewLine);
                }
                // Tax paid is stored as a positive amount and negated here so it shows as a
                // deduction.
                if (TaxPaidThisTick != 0) {
                    report_effect.Append($"{Environment.NewLine}Tax Paid", in_tag, "<av>")
                                 .Append(-1f * TaxPaidThisTick)
                                 .Append("</av>", end_in_tag);
                    if (TaxPaidThisTick != BaseTaxPaidThisTick) {
                        report_effect
                               .Append($"{Environment.NewLine}    Base Tax Paid (<av>")
                               .Append(-1f * BaseTaxPaidThisTick)
                               .Append("</av>)");
                        for (int i = 0; i < TaxPaidEffectList.Count; i++) {
                            var row = TaxPaidEffectList[i];
                            report_effect.Append(
                                Environment.NewLine + "    ", row
                            );
                        }
                    }
                    report_effect.Append(Environment.NewLine);
                }

                // This figure is already negative, as GetBureaucracyLostIncomeThisTick produces
                // it, and is appended unchanged.
                if (BureaucracyLostIncomeThisTick != 0) {
                    report_effect
                                 .Append(
                                     $"{Environment.NewLine}Cost of Too Many Direct Vassals", in_tag, "<av>"
                                  )
                                 .Append(BureaucracyLostIncomeThisTick)
                                 .Append("</av>", end_in_tag);
                    report_effect.Append(Environment.NewLine);
                }
            }
            if (InflationCostThisTick != 0) {
                report_effect
                             .Append(
                                 Environment.NewLine, new SimpleTextElement(
                                     "Cost of Inflation",
                                     LazyText.Get(
                                         "Inflation will hit your income if you hoard too much personal wealth - your local markets"
                                       + " will take advantage and raise their prices"
                                     )
                                 ),
                                 in_tag, "<av>"
                              )
                             .Append(InflationCostThisTick)
                             .Append("</av>", end_in_tag);
                report_effect.Append(Environment.NewLine);
            }
            // The total is skipped when it is zero or equals any one of the three stored figures
            // it is compared with.
            if (TotalExpensesThisTick != 0
             && TotalExpensesThisTick != TaxPaidThisTick
             && TotalExpensesThisTick != BureaucracyLostIncomeThisTick
             && TotalExpensesThisTick != InflationCostThisTick) {
                report_effect.Append($"{Environment.NewLine}Total Expenses", in_tag, "<cv>")
                             .Append(TotalExpensesThisTick)
                             .Append("</cv>", end_in_tag);
                report_effect.Append(Environment.NewLine);
            }
            //Personal income
            report_effect.Append(
                $"{Environment.NewLine}Personal Projects (Unused ", Cost.APIconElement,
                ")", in_tag, "<av>"
             )
                                 .Append(UnusedAPIncomeThisTick)
                                 .Append("</av>", end_in_tag);

            //totals
            report_effect.Append(Environment.NewLine);
            report_effect.Append($"{Environment.NewLine}Net Income", in_tag, "<cv>")
                         .Append(NetIncomeThisTick)
                         .Append("</cv>", end_in_tag);


            return report_effect;
        }

        /// <summary>
        /// Only NaN is reported; infinite or negative net income passes this check.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report) {
            if (float.IsNaN(NetIncomeThisTick))
                report.AddFailure($"Final income is NaN for {House})");
        }
        /// <summary>
        /// The comparer holds no state, so one shared instance serves every sort.
        /// </summary>
        private static readonly VassalOrderInAccountsReport VassalOrderInAccountsReportComparer =
            new VassalOrderInAccountsReport();

        private class VassalOrderInAccountsReport : IComparer<House> {
            public int Compare(House x, House y) {
                var x_total = x.Get<HouseEconomy>();
                var y_total = y.Get<HouseEconomy>();

                // Each amount is TaxSentThisTick added to itself, so the order is descending by
                // tax sent. For example, 30 against 10 returns -1 and puts the 30 vassal first.
                float x_amount = x_total.TaxSentThisTick + x_total.TaxSentThisTick;
                float y_amount = y_total.TaxSentThisTick + y_total.TaxSentThisTick;

                if (x_amount > y_amount) return -1;
                if (x_amount < y_amount) return  1;
                return 0;
            }
        }

        /// <summary>
        /// Pairs a house with a report row; both properties are persisted.
        /// </summary>
        private class RowByVassal : IPersistable {
            public RowByVassal(House house, IPersistableTextAppendable row) {
                House = house;
                Row   = row;
            }

            [PersistableProperty] public House House { get; private set; }
            [PersistableProperty] public IPersistableTextAppendable Row { get; private set; }
        }

        /// <summary>
        /// The order of steps matters. Tax is a fraction of gross, bureaucracy is a fraction of
        /// gross, expenses need tax and bureaucracy, and net needs expenses and unused action point
        /// income. Because taxIncome is added before TickGrossIncome, gross multipliers apply to
        /// vassal tax too: colony 100 plus tax 50 with a 0.2 flag bonus gives 180 gross.
        /// </summary>
        public void TickHouseEconomy(float taxIncome) {
            TickColonyIncome();
            TickUnusedAPIncome();
            BaseGrossIncomeThisTick = ColonyIncomeThisTick + taxIncome;
            TickGrossIncome();
            TickIdentifyTaxRate();
            TickPayTaxes();
            // Non-leading houses get 0 here; GetBureaucracyLostIncomeThisTick repeats the same
            // check.
            BureaucracyLostIncomeThisTick = House.IsLeading() ? GetBureaucracyLostIncomeThisTick() : 0;

            TickExpenses();

            TickNetIncome();
        }

        /// <summary>
        /// Replays TickPayTaxes' formula at another rate, using the last tick's gross and bonus
        /// fractions, without changing any state. Gross 200 at rate 0.1 gives 20; a 0.5 paid bonus
        /// makes 30, and a 0.2 sent bonus makes 36. When last tick's rate was 0 both fractions were
        /// zeroed, so the estimate is simply gross times rate.
        /// </summary>
        public float EstimateTaxSentAt(float newRate) {
            float baseA = GrossIncomeThisTick * newRate;
            float bonusA = baseA * TaxPaidBonusFractionThisTick;
            float taxPaidA = baseA + bonusA;
            float taxSentBonusA = taxPaidA * TaxSentBonusFractionThisTick;
            float taxSentA = taxPaidA + taxSentBonusA;
            return taxSentA;
        }

        /// <summary>
        /// Colony income is the home system's wealth plus an administration bonus on top; for
        /// example 80 generated with a 0.25 fraction gives 20 bonus and 100 colony income.
        /// A missing home system generates no wealth, as in the report.
        /// </summary>
        private void TickColonyIncome() {
            var home_system_eco         = House.HomeSystem?.Get<StarEconomy>();
            float wealth_generated      = home_system_eco != null ? home_system_eco.WealthGeneratedThisTick : 0;
            ColonyIncomeBonusFractionThisTick = EconomyDom.GetAdminColonyIncomeBonusFraction(House);
            ColonyIncomeBonusThisTick         = wealth_generated * ColonyIncomeBonusFractionThisTick;
            ColonyIncomeThisTick = wealth_generated + ColonyIncomeBonusThisTick;
        }

        /// <summary>
        /// Only the player house earns from unused action points. If it has no current head,
        /// UnusedAPIncomeThisTick keeps whatever value it last held.
        /// </summary>
        private void TickUnusedAPIncome() {
            if (House.IsPlayerHouse()) {
                var current_char = House.GetCurrentHead();
                if (current_char != null) {
                    var reset_ap = current_char.Get<ResetActionPointsTrigger>();
                    if (reset_ap != null) {
                        // The leftover points are recorded on the trigger before they are cleared
                        // below.
                        reset_ap.UnusedLastTurn = current_char.ActionPoints;
                    }
                    // The points are read before SetActionPoints(0). A second call in the same
                    // tick would therefore find 0 and yield no income.
                    UnusedAPIncomeThisTick = current_char.ActionPoints * UnusedAPIncomeMultiplier;
                    current_char.SetActionPoints(0);
                }
            }
            else {
                UnusedAPIncomeThisTick = 0;
            }
        }

        /// <summary>
        /// Gross is base times one plus the summed flag amounts. Those amounts are used as
        /// fractions directly, unlike the tax flags, which are divided by 100. Base 100 with flags
        /// of 0.1 and 0.2 gives a 30 bonus and 130 gross.
        /// </summary>
        private void TickGrossIncome() {
            GrossIncomeBonusFractionThisTick = GetGrossIncomeBonusFromOther();
            GrossIncomeBonusThisTick         = BaseGrossIncomeThisTick * GrossIncomeBonusFractionThisTick;
            GrossIncomeThisTick              = BaseGrossIncomeThisTick + GrossIncomeBonusThisTick;
        }

        /// <summary>
        /// The rate resets to 0 first, so house types other than ruling and leading pay nothing.
        /// Ruling houses use their own faction's tax level and need a non-null faction, because it
        /// is dereferenced without a check. Leading houses are taxed only when their faction has a
        /// League, and then at the master faction's level.
        /// </summary>
        private void TickIdentifyTaxRate() {
            TaxedAtRateThisTick = 0;
            var house_type = House.GetHouseType();
            if (house_type == HouseType.Ruling) {
                var faction = House.GetFaction();
                var fe      = faction.Get<FactionEconomy>();
                if (fe != null) {
                    TaxedAtRateThisTick = EconomyDom.GetTaxRate(fe.TaxLevel);
                }
            }
            else if (house_type == HouseType.Leading) {
                var faction = House.GetFaction();
                if (faction.League != null) {
                    var fe = faction.GetMasterFaction().Get<FactionEconomy>();
                    if (fe != null) {
                        TaxedAtRateThisTick = EconomyDom.GetTaxRate(fe.TaxLevel);
                    }
                }
            }
        }

        /// <summary>
        /// A zero rate zeroes every tax figure but leaves the effect lists as they were. The report
        /// shows those rows only when paid differs from base or sent differs from paid, which
        /// cannot happen when all are zero.
        /// </summary>
        private void TickPayTaxes() {
            //Determine taxes
            if (TaxedAtRateThisTick == 0) {
                TaxPaidBonusFractionThisTick = 0;
                BaseTaxPaidThisTick          = 0;
                TaxPaidBonusThisTick         = 0;
                TaxPaidThisTick              = 0;
                TaxSentBonusFractionThisTick = 0;
                TaxSentBonusThisTick         = 0;
                TaxSentThisTick              = 0;
            }
            else {
                // Paid is what this house loses, and sent is the figure its overlord's report
                // lists as tax income. Gross 200 at rate 0.1 gives base 20; a 0.5 paid fraction
                // gives 30 paid, and a 0.2 sent fraction gives 36 sent.
                TaxPaidBonusFractionThisTick = GetTaxPaidBonusFractionFromFlags();
                BaseTaxPaidThisTick          = GrossIncomeThisTick * TaxedAtRateThisTick;
                TaxPaidBonusThisTick         = BaseTaxPaidThisTick * TaxPaidBonusFractionThisTick;
                TaxPaidThisTick              = BaseTaxPaidThisTick + TaxPaidBonusThisTick;
                TaxSentBonusFractionThisTick = GetTaxSentBonusFraction();
                TaxSentBonusThisTick         = TaxPaidThisTick * TaxSentBonusFractionThisTick;
                TaxSentThisTick              = TaxPaidThisTick + TaxSentBonusThisTick;
            }
        }

        private float GetBureaucracyLostIncomeThisTick() {
            if (!House.IsLeading())
                return 0;

            // The result is negative. A 0.1 penalty fraction on 500 gross gives -50.
            return PoliticsDom.VassalLimit.GetFractionPenalty(House.GetFaction()) * GrossIncomeThisTick * -1;
        }

        /// <summary>
        /// Bureaucracy is already negative, so adding it subtracts. Gross 500, tax 30 and
        /// bureaucracy -50 leave 420.
        /// </summary>
        private void TickExpenses() {
            IncomeLessTaxAndBureaucracyThisTick = GrossIncomeThisTick
                                                - TaxPaidThisTick
                                                + BureaucracyLostIncomeThisTick;
            // The house must have a current head with a CharacterEconomy, because neither is
            // checked for null.
            var current_head = House.GetCurrentHead().Get<CharacterEconomy>();
            IsInPovertyThisTick = (current_head.Wealth + IncomeLessTaxAndBureaucracyThisTick) < 0;
            // The blend factor is (wealth - start) / (max - start), capped at 1. With start 1000
            // and max 3000, wealth 2000 gives 0.5, and any wealth above 3000 gives 1.
            float inflation_percentage = current_head.Wealth <= StartInflationAtWealthAmount
                ? 0
                : ExtraMath.Lerp
                (
                    0, MaxInflationCostAsPercentage,
                    Math.Min
                    (1, (current_head.Wealth - StartInflationAtWealthAmount)
                      / (MaxInflationAtWealthAmount
                       - StartInflationAtWealthAmount))
                );
            // The cost follows the sign of income after tax: 420 at 10% gives -42, while a
            // negative income would give a positive figure.
            InflationCostThisTick = -1 * IncomeLessTaxAndBureaucracyThisTick * inflation_percentage;
            // Tax is negated while bureaucracy and inflation are already negative, so for positive
            // income all three terms lower the total.
            TotalExpensesThisTick = -1 * TaxPaidThisTick
                                  + BureaucracyLostIncomeThisTick
                                  + InflationCostThisTick;
        }

        private void TickNetIncome() {
            // Unused action point income is added after inflation, so inflation is never charged
            // on it.
            NetIncomeThisTick = IncomeLessTaxAndBureaucracyThisTick + InflationCostThisTick + UnusedAPIncomeThisTick;
            var current_head = House.GetCurrentHead().Get<CharacterEconomy>();
            // Only the amount that keeps wealth at zero or above is added. Wealth 50 with net -80
            // adds -50 and leaves 0. Wealth -10 with net 5 adds 10, also leaving 0.
            float clamp = Math.Max(0, current_head.Wealth + NetIncomeThisTick) - current_head.Wealth;
            current_head.AddWealth(clamp);
        }

        private float GetGrossIncomeBonusFromOther() {
            float amount = 0f;
            // The list is cleared and refilled in place so the read-only view from OnAttach keeps
            // seeing it. Each flag adds one report row.
            _GrossIncomeEffectList.Clear();
            using (var flags = House.Get<EntityFlags>().GetAllFlagEffects<HouseGrossIncomeMultiplierFlagEffect>()) {
                for (int i = 0; i < flags.Count; i++){
                    amount += flags[i].Config.Amount;
                    _GrossIncomeEffectList.Add(flags[i].GetReportRow());
                }
            }
            return amount;
        }

        private float GetTaxPaidBonusFractionFromFlags() {
            float amount = 0f;
            _TaxPaidEffectList.Clear();
            using (var flags = House.Get<EntityFlags>().GetAllFlagEffects<TaxPaidByHouseBonusFlagEffect>()) {
                for (int i = 0; i < flags.Count; i++){
                    // Tax-paid flag amounts are percentages, so 25 becomes 0.25.
                    amount += flags[i].Config.Amount / 100f;
                    _TaxPaidEffectList.Add(flags[i].GetReportRow());
                }
            }
            return amount;
        }

        private float GetTaxSentBonusFraction() {
            float amount = 0f;
            _TaxSentEffectList.Clear();
            using (var flags = House.Get<EntityFlags>().GetAllFlagEffects<TaxCollectedFromHouseBonusFlagEffect>()) {
                for (int i = 0; i < flags.Count; i++){
                    // The amount comes from GetAmount() rather than Config, and is also read as a
                    // percentage.
                    amount += flags[i].GetAmount() / 100f;
                    _TaxSentEffectList.Add(flags[i].GetReportRow());
                }
            }
            return amount;
        }
    }

    /// <summary>
    /// Carries no data; it only types the event this component raises.
    /// </summary>
    internal class HouseEconomyTickedEventArgs {}
}
