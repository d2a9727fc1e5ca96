/*
 * Runs the economy part of the simulation: it builds starting star-system economies for a new
 * game, answers economic questions (tax rates, house running costs, admin bonuses, spending
 * prudence) and decides who may invest, rebuild colonies or change taxes. Awake must run first,
 * because it caches the roles and visibility domains, creates the event logic objects and
 * registers the helpers that other domains call back into. The tunable constants are static and
 * read once from Parameters, so all games share them. Player suggestions are built lazily from the
 * same validity checks the actions use, so a suggestion is only offered when its action would
 * pass.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.EconomySys {
    /// <summary>
    /// The After attributes order this domain after the map, core and trait domains, whose data
    /// Awake and NewGameGenerated depend on.
    /// </summary>
    [After(typeof (MapDom))]
    [After(typeof(CoreDom))]
    [After(typeof(TraitDom))]
    class EconomyDom :  Domain, ISuggestionGenerator {
        #region Administration

        /// <summary>
        /// Cached in Awake; it stays null until then, and GetVassalTaxBonusFromOther and the role
        /// lines use it.
        /// </summary>
        private RolesDom RolesDom;

        /// <summary>
        /// Cached in Awake and used only by the abandoned-colony suggestion.
        /// </summary>
        private VisibilityDom VisibilityDom;

        #endregion

        internal EconomyTelemetry Telemetry { get; private set; }

        internal TaxationEventLogic TaxationEventLogic { get; private set; }

        internal CollapseEventLogic CollapseEventLogic { get; private set; }

        internal RebuildEventLogic RebuildEventLogic { get; private set; }

        #region Money utility

        /// <summary>
        /// Holds the factors summed by GetMoneyPrudencyPoint; AddMoneyPrudencyFactor keeps it free
        /// of nulls and duplicates.
        /// </summary>
        private List<IMoneyPrudencyFactor> MoneyPrudenceFactorList = new List<IMoneyPrudencyFactor>();

        internal WealthUtilityFactor WealthUtilityFactor { get; private set; }

        internal HomeSystemEconomyUtilityFactor HomeSystemEconomyUtilityFactor { get; private set; }

        #endregion

        /// <summary>
        /// Wires the domain into the rest of the engine: the cached domains, the three event
        /// logics, telemetry, the "cr" parse delegate, four prudency factors and four assignment
        /// factories. The properties set here stay null until this runs.
        /// </summary>
        public override void Awake()
        {
            RolesDom = Game.Domains.Get<RolesDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            TaxationEventLogic = new TaxationEventLogic(Game);
            CollapseEventLogic = new CollapseEventLogic(Game);
            RebuildEventLogic = new RebuildEventLogic(Game);

            Game.Domains.Get<InitialisationDom>().AddPlayerFactionPicker(new EconomyPlayerFactionPicker(Game));
            Game.Domains.Get<StateDom>().AddChecker(new EconomyStateChecker(Game));


            Game.Telemetry.RegisterTelemetrySource(Telemetry = new EconomyTelemetry(Game));

            // Each role line returns null for roles other than Administration. For those roles the
            // formatter shows a fraction as a whole percent, so 0.5 is shown as "+50%".
            RolesDom.AddHouseRoleLine(
                (h, r, s) => r == HouseRole.Administration ? "<cv>+" + (GetAdminColonyIncomeBonusFraction(h)*100f).ToString("n0") + "%</cv> Colony Income Bonus" : null);

            RolesDom.AddHouseRoleLine(
                (h, r, s) => r == HouseRole.Administration ? "<cv>+" + (GetAdminTaxIncomeBonusFraction(h)*100f).ToString("n0") + "%</cv> Tax Income Bonus" : null);

            // Registration order sets the summation order in GetMoneyPrudencyPoint, but the result
            // is a plain sum, so the order does not change the total.
            AddMoneyPrudencyFactor(new BasicPrudencyFactor());
            AddMoneyPrudencyFactor(new AtWarPrudencyFactor());
            AddMoneyPrudencyFactor(new TraitPrudencyFactor());
            AddMoneyPrudencyFactor(new CanRebuildColonyPrudencyFactor());

            Game.IntegrityChecker.AddIntegrityChecker(new EconomyIntegrityChecker(Game));

            // Lets parsed text turn a number tagged "cr" into a Cost through AsCost.
            Game.ParsingManager.AddDelegate("cr", AsCost);

            WealthUtilityFactor = new WealthUtilityFactor(Game);
            HomeSystemEconomyUtilityFactor = new HomeSystemEconomyUtilityFactor(Game);

            Game.Domains.Get<AssignmentDom>().RegisterFactory(new MaintainColonyAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new ImproveTaxAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new RebuildColonyAssignmentFactory(Game));
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new SupportAdministrationAssignmentFactory(Game));
        }

        #region Generation

        /// <summary>
        /// All of these static fields are read once from Parameters by key when the type is first
        /// initialised, not once per game.
        /// </summary>
        private readonly static float AdministrationAbilityToEconomyBonusConversionRate =
            Parameters.GetFloat("EconomySys.AdministrationAbilityToEconomyBonusConversionRate");

        private readonly static float HouseRunCostPerMember = Parameters.GetFloat("EconomySys.HouseRunCostPerMember");
        private readonly static float HouseRunCostPerExternallyHostedMember =
            Parameters.GetFloat("EconomySys.HouseRunCostPerExternallyHostedMember");
        private readonly static float TaxLevelLowRate = Parameters.GetFloat("EconomySys.TaxLevelLowRate");
        private readonly static float TaxLevelMediumRate = Parameters.GetFloat("EconomySys.TaxLevelMediumRate");
        private readonly static float TaxLevelHighRate = Parameters.GetFloat("EconomySys.TaxLevelHighRate");
        private readonly static string TaxLevelLowName = Parameters.GetString("EconomySys.TaxLevelLowName");
        private readonly static string TaxLevelMediumName = Parameters.GetString("EconomySys.TaxLevelMediumName");
        private readonly static string TaxLevelHighName = Parameters.GetString("EconomySys.TaxLevelHighName");
        private readonly static float MinMaxEconomySize = Parameters.GetFloat("EconomySys.MinMaxEconomySize");
        internal readonly static float MaxMaxEconomySize = Parameters.GetFloat("EconomySys.MaxMaxEconomySize");
        private readonly static float MinInitialEconomyRatio = Parameters.GetFloat("EconomySys.MinInitialEconomyRatio");
        private readonly static float MaxInitialEconomyRatio = Parameters.GetFloat("EconomySys.MaxInitialEconomyRatio");

        /// <summary>
        /// Only colonized systems get a StarEconomy. Systems that are not colonized have none, so
        /// callers that read StarEconomy must know the system was colonized.
        /// </summary>
        public override void NewGameGenerated()
        {
            // Iterate over colonized systems generating star economies
            foreach (StarSystem colonizedSystem in
                Game.Galaxy.AllStarSystemList.Where(s => s.IsColonized))
            {
                Game.Random.NextFloat();

                // The base level is 5 for a capital and 4 otherwise, plus the random draw. With
                // the same draw of 2, a capital starts at level 7 and any other colony at level 6.
                StarEconomy se = colonizedSystem.Add<StarEconomy>();
                se.SetInfrastructureLevel(Game.Random.Next(4) +
                                          (colonizedSystem.IsCapitalSystem() ? 5 : 4));
                se.SetLootLevel(Game.Random.Next(11));
            }
        }

        #region Parsing

        /// <summary>
        /// Wraps the parsed amount as the second value of a Cost whose first value is zero.
        /// </summary>
        private object AsCost(float amount)
        {
            return new Cost(0, amount);
        }

        #endregion

        #region Suggestions

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates it. The LINQ queries
        /// inside are deferred too, which means each Count, First or Any call re-evaluates the
        /// query against the current state.
        /// </summary>
        public IEnumerable<IPlayerSuggestion> GetSuggestions() {
            Character playerCharacter = Game.PlayerCharacter;
            StarSystem starSystem = CoreEntityExtensions.GetStarSystem(playerCharacter);
            // The weak-economy warning uses the same threshold of 4 that NewGameGenerated uses as
            // the base level for non-capital colonies.
            if (starSystem != null && starSystem.Get<StarEconomy>().InfrastructureLevel <= 4) {
                yield return
                    new SimplePlayerSuggestion(Game, "icon_economywarning", SuggestionGenerator.IconWarning,
                                               LazyText.Get("Your system's economy is not very strong.  You should invest more of your wealth into it."),
                                               starSystem,
                                               new SuggestedInfo(starSystem));

            }

            // Later checks depend on the faction of the system the player is in, so when there is
            // no faction the enumeration stops after the first warning.
            Faction playerFaction = CoreEntityExtensions.GetFaction(starSystem);

            if (playerFaction == null) {
                yield break;
            }

            IEnumerable<StarSystem> crickingSystems = from s in playerFaction.SystemList
                                                      where s.Get<StarEconomy>().InfrastructureLevel == 1
                                                      select s;
            // With exactly one system at infrastructure level 1, the suggestion names that system
            // and links to it. With two or more, they are shown together as one list message
            // without a link target.
            if (crickingSystems.Count() == 1) {
                yield return
                    new SimplePlayerSuggestion(Game, "icon_economywarningurgent", SuggestionGenerator.IconUrgent,
                                               LazyText.Get(crickingSystems.First(),
                                                            "'s infrastructure is very poor and the colony is close to collapse"),
                                               crickingSystems.First(),
                                               new SuggestedInfo(crickingSystems.First()));
            } else if (crickingSystems.Any()) {
                yield return
                    new SimplePlayerSuggestion(Game, "icon_economywarningurgent", SuggestionGenerator.IconUrgent,
                                               LazyText.Get(new ParamedScript(
                                                                Game,
                                                                "The infrastructure of these systems in your faction is very poor and they are close to collapse;" + Environment.NewLine + "{listAsList(0)}",
                                                                new object[] {crickingSystems})));
            }

            // Rebuild suggestions are only considered when the player holds more than half the
            // rebuild investment. For example, if WealthInvested is 1000, the player needs wealth
            // above 500.
            if (Game.PlayerCharacter.Get<CharacterEconomy>().Wealth > RebuildColonyAction.WealthInvested/2f) {
                // A system counts as abandoned when it was colonized but is no longer populated,
                // the player can see it, and CanRebuildColony accepts the player for it, so the
                // suggestion matches the action's own rules.
                IEnumerable<StarSystem> abandonedSystems = from s in Game.Galaxy.AllStarSystemList
                                                           where
                                                               s.IsColonized && !s.IsPopulated() && VisibilityDom.IsVisible(s) &&
                                                               CanRebuildColony(Game.PlayerCharacter, s)
                                                           select s;
                if (abandonedSystems.Count() == 1) {
                    yield return
                        new SimplePlayerSuggestion(Game, "icon_abandonedcolony", SuggestionGenerator.IconInfo,
                                                   LazyText.Get(
                                                       "You have an opportunity to rebuild the colony in ",
                                                       abandonedSystems.First(),
                                                       " and make it part of your faction"),
                                                   abandonedSystems.First(),
                                                   new SuggestedInfo(abandonedSystems.First()));
                } else if (abandonedSystems.Any()) {
                    yield return
                        new SimplePlayerSuggestion(Game, "icon_abandonedcolony", SuggestionGenerator.IconInfo,
                                                   LazyText.Get(new ParamedScript(
                                                                    Game,
                                                                    "You have an opportunity to rebuild the colony in the following systems;" + Environment.NewLine + "{listAsList(0)}", abandonedSystems))
                            );
                }
            }

            // The checks of more than one ruler and more than one league faction come before each
            // Average, because LINQ Average throws on an empty sequence. The league average leaves
            // out the player's own faction.
            if (playerFaction.IsMasterFaction()) {
                // A master faction gets the tax-raise hint only when the tax level is Low and both
                // its vassal rulers and the leaders of the other league factions average above 0.5
                // approval of the player.
                if (playerFaction.Get<FactionEconomy>().TaxLevel == TaxLevel.Low && playerFaction.GetVassalCurrentRulers().Count() > 1
                    && playerFaction.GetVassalCurrentRulers().Average(v => Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(v, Game.PlayerCharacter)) > 0.5f
                    && playerFaction.League.FactionList.Count() > 1
                    && playerFaction.League.FactionList.Where(f => f != playerFaction).Average(v => Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(v.GetCurrentLeader(), Game.PlayerCharacter)) > 0.5f) {
                    yield return
                        new SimplePlayerSuggestion(Game, "icon_taxraise", SuggestionGenerator.IconInfo,
                                                   LazyText.Get("You are quite popular amongst your vassals.  Perhaps its time to consider raising their taxes."),
                                                   new SuggestedInfo<RulersPanel>(playerFaction),
                                                   new SuggestedInfo<VassalFactionsPanel>(playerFaction.League));
                }
            } else {
                // A faction that is not a master only needs its vassal rulers' average approval
                // above 0.5, and it points the player only to the rulers panel.
                if (playerFaction.Get<FactionEconomy>().TaxLevel == TaxLevel.Low && playerFaction.GetVassalCurrentRulers().Count() > 1
                    && playerFaction.GetVassalCurrentRulers().Average(v => Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(v, Game.PlayerCharacter)) > 0.5f) {
                    yield return
                        new SimplePlayerSuggestion(Game, "icon_taxraise", SuggestionGenerator.IconInfo,
                                                   LazyText.Get("You are quite popular amongst your rulers.  Perhaps its time to consider raising their taxes."),
                                                   new SuggestedInfo<RulersPanel>(playerFaction));
                }
            }
        }

        #endregion

        #region GetMoneyPrudencyPoint

        /// <summary>
        /// Null factors and factors already in the list (by Contains equality) are ignored, so
        /// registering a factor twice does not count it twice.
        /// </summary>
        public void AddMoneyPrudencyFactor(IMoneyPrudencyFactor factor) {
            if (factor != null && !MoneyPrudenceFactorList.Contains(factor))
                MoneyPrudenceFactorList.Add(factor);
        }

        /// <summary>
        /// Sums each factor's delta for the character and clamps the total at zero. For example,
        /// deltas of +3 and -5 sum to -2, which is returned as 0.
        /// </summary>
        public float GetMoneyPrudencyPoint(Character character) {
            float mpp = 0;
            for (int i = 0; i < MoneyPrudenceFactorList.Count; i++)
                mpp += MoneyPrudenceFactorList[i].GetPrudencyPointDelta(character);
            return Math.Max(0, mpp);
        }

        #endregion

        #endregion

        #region GetMaxPossibleEconomySize

        internal float GetMaxPossibleEconomySize() {
            return MaxMaxEconomySize;
        }

        #endregion

        /// <summary>
        /// Adds up tax-collection bonus flags from three sources: the house itself, its current
        /// head and its Administration council member. Each flag amount is a percent converted to a
        /// fraction, so flags of 10 and 5 give 0.15. Each flag also appends a report row, so
        /// reportRow must be non-null whenever flags exist. A null house returns 0 and adds no
        /// rows.
        /// </summary>
        internal float GetVassalTaxBonusFromOther(House house, IList<IPersistableTextAppendable> reportRow) {
            float division = 0;
            if (house != null) {
                // The pooled list is disposed when the using block ends, so it must not be kept
                // beyond the loop.
                using (PooledList<TaxCollectedByHouseBonusFlagEffect> allFlags = house.Get<EntityFlags>().GetAllFlagEffects<TaxCollectedByHouseBonusFlagEffect>()) {
                    for (int index = 0; index < allFlags.Count; index++) {
                        division += allFlags[index].Config.Amount/100f;
                        reportRow.Add(allFlags[index].GetReportRow());
                    }
                }

                Character currentHead = house.GetCurrentHead();
                if (currentHead != null) {
                    using (PooledList<TaxCollectedByCharacterBonusFlagEffect> allFlags = currentHead.Get<EntityFlags>().GetAllFlagEffects<TaxCollectedByCharacterBonusFlagEffect>()) {
                        for (int index = 0; index < allFlags.Count; index++) {
                            division += allFlags[index].Config.Amount/100f;
                            reportRow.Add(allFlags[index].GetReportRow());
                        }
                    }
                }

                // If the head also sits on the Administration council, that character's flags are
                // read a second time here and counted again.
                Character administrationCouncilMember = RolesDom.GetCouncilMember(house, HouseRole.Administration);
                if (administrationCouncilMember != null) {
                    using (PooledList<TaxCollectedByCharacterBonusFlagEffect> allFlags = administrationCouncilMember.Get<EntityFlags>().GetAllFlagEffects<TaxCollectedByCharacterBonusFlagEffect>()) {
                        for (int index = 0; index < allFlags.Count; index++) {
                            division += allFlags[index].Config.Amount/100f;
                            reportRow.Add(allFlags[index].GetReportRow());
                        }
                    }
                }
            }
            return division;
        }

        /// <summary>
        /// Each living member costs the per-member rate when this house hosts them, and the
        /// externally hosted rate otherwise. For example, three members at home and one hosted
        /// elsewhere cost 3×HouseRunCostPerMember + HouseRunCostPerExternallyHostedMember.
        /// </summary>
        internal float GetRunningCost(House house)
        {
            return house.LivingMemberList.Sum(m => m.Get<CharacterCore>().HostingHouse == house ? HouseRunCostPerMember : HouseRunCostPerExternallyHostedMember);
        }

        internal IEnumerable<TaxLevel> GetTaxLevels()
        {
            // Returns every declared TaxLevel value in the order Enum.GetValues gives them.
            return (TaxLevel[]) Enum.GetValues(typeof (TaxLevel));
        }

        /// <summary>
        /// Any level that is neither Low nor Medium falls through to the High rate, as it does for
        /// the display name below.
        /// </summary>
        public float GetTaxRate(TaxLevel taxLevel) {
            return taxLevel == TaxLevel.Low ? TaxLevelLowRate :
                taxLevel == TaxLevel.Medium ? TaxLevelMediumRate :
                    TaxLevelHighRate;
        }

        public string GetTaxLevelDisplayName(TaxLevel taxLevel) {
            return taxLevel == TaxLevel.Low ? TaxLevelLowName :
                taxLevel == TaxLevel.Medium ? TaxLevelMediumName :
                    TaxLevelHighName;
        }

        /// <summary>
        /// A null house is taken to mean there is no player character, and an explanatory message
        /// is returned instead of a report.
        /// </summary>
        public LazyText ShowEconomyWorkingForThisTick(House house) {
            if (house == null) {
                return LazyText.Get("No player character is currently defined");
            }
            return house.Get<HouseEconomy>().GetEconomyReport();
        }

        /// <summary>
        /// The boolean form passes a null reason, so only validity is checked.
        /// </summary>
        internal bool CanEconomyBeInvestedIn(Character actor, StarSystem starSystem) {
            return CanEconomyBeInvestedIn(actor, starSystem, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Every failure here returns InvalidHide without writing a reason. The actor must be a
        /// current ruler. An archon leader may invest anywhere in their own league, any other
        /// leader only in their own faction, and a ruler who is not a leader only in the system
        /// they currently rule.
        /// </summary>
        internal VisibleValidity CanEconomyBeInvestedIn(Character actor, StarSystem starSystem, LazyText invalidReason) {
            if (actor == null || starSystem == null) {
                return VisibleValidity.InvalidHide;
            }

            if (!actor.IsCurrent() || !actor.IsRuler()) {
                return VisibleValidity.InvalidHide;
            }

            if (actor.IsLeader()) {
                if (actor.IsArchon()) {
                    if (starSystem.GetLeague() != actor.GetLeague()) {
                        return VisibleValidity.InvalidHide;
                    }
                }

                else if (starSystem.Faction != actor.GetFaction()) {
                    return VisibleValidity.InvalidHide;
                }
            }
            else if (starSystem.GetCurrentRuler() != actor) {
                return VisibleValidity.InvalidHide;
            }

            return VisibleValidity.Valid;
        }

        internal bool CanRebuildColony(Character actor, StarSystem starSystem) {
            return CanRebuildColony(actor, starSystem, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Rebuilding needs a current leader who has a faction and a system that was colonized but
        /// is now unpopulated and near the actor's territory. A reason is appended only for the
        /// never-colonized and not-nearby cases, and only when invalidReason is non-null.
        /// </summary>
        internal VisibleValidity CanRebuildColony(Character actor, StarSystem starSystem, LazyText invalidReason) {
            if (actor == null || starSystem == null) {
                return VisibleValidity.InvalidHide;
            }

            if (!actor.IsCurrent() || !actor.IsLeader()) {
                return VisibleValidity.InvalidHide;
            }

            if (starSystem.IsPopulated()) {
                return VisibleValidity.InvalidHide;
            }

            if (!starSystem.IsColonized) {
                if (invalidReason != null) {
                    invalidReason.Append(starSystem, " was never colonized and we do not have the technology to build a colony from scratch");
                }
                return VisibleValidity.InvalidHide;
            }

            Faction faction = actor.GetFaction();
            if (faction == null) {
                return VisibleValidity.InvalidHide;
            }
            // Check proximity to faction or league
            if (faction.IsMasterFaction()) {
                if (!faction.League.Get<LeagueProximity>().IsNearbyTo(starSystem)) {
                    if (invalidReason != null) {
                        invalidReason.Append(starSystem, " is not near to any of the systems owned by ", faction.League);
                    }
                    return VisibleValidity.InvalidHide;
                }
            }
            else if (!faction.Get<FactionProximity>().IsNearbyTo(starSystem)) {
                if (invalidReason != null) {
                    invalidReason.Append(starSystem, " is not near to any of the systems owned by ", faction);
                }
                return VisibleValidity.InvalidHide;
            }

            return VisibleValidity.Valid;
        }

        internal bool CanSetTaxLevel(Character actor, TaxLevel taxLevel) {
            return CanSetTaxLevel(actor, taxLevel, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// The actor must be a current leader whose faction either holds more than one system or is
        /// a master faction, and the requested level must differ from the current one. For example,
        /// a non-master faction with a single system can never change its tax level.
        /// </summary>
        internal VisibleValidity CanSetTaxLevel(Character actor, TaxLevel? taxLevel, LazyText invalidReason) {
            if (actor == null) {
                return VisibleValidity.InvalidHide;
            }

            if (taxLevel == null) {
                return VisibleValidity.InvalidHide;
            }

            if (!actor.IsCurrent() || !actor.IsLeader()) {
                return VisibleValidity.InvalidHide;
            }

            Faction faction = actor.GetFaction();
            if (faction == null) {
                return VisibleValidity.InvalidHide;
            }

            if (faction.SystemList.Count() <= 1 && !faction.IsMasterFaction()) {
                return VisibleValidity.InvalidHide;
            }

            if (taxLevel == faction.Get<FactionEconomy>().TaxLevel) {
                return VisibleValidity.InvalidHide;
            }

            return VisibleValidity.Valid;
        }

        #region GetAdminTaxIncomeBonusFraction

        /// <summary>
        /// Maps the Administration role score linearly from the 0–250 range onto a 0–1 bonus. A
        /// score of 125 gives 0.5, shown as +50% colony income.
        /// </summary>
        public float GetAdminColonyIncomeBonusFraction(House house) {
            float roleScore = house.Get<HouseAreaScores>().GetRoleScore(HouseRole.Administration);

            return ExtraMath.LinearMap(roleScore, 0, 250, 0, 1);
        }


        /// <summary>
        /// Uses the same 0–250 score range but maps it onto 0–0.5, so a score of 125 gives a 0.25
        /// tax income bonus, half the colony bonus.
        /// </summary>
        public float GetAdminTaxIncomeBonusFraction(House house) {
            float roleScore = house.Get<HouseAreaScores>().GetRoleScore(HouseRole.Administration);

            return ExtraMath.LinearMap(roleScore, 0, 250, 0, 0.5f);
        }

        /// <summary>
        /// Reads the diminishing-returns table with linear interpolation between neighbouring
        /// entries. A score of 10.25 gives table[10]×0.75 + table[11]×0.25. Scores whose whole part
        /// reaches the last index return the last entry, so the value stops growing there.
        /// </summary>
        internal float GetAdminScoreDiminishing(House house) {
            float adminScore = house.Get<HouseAreaScores>().GetRoleScore(HouseRole.Administration);

            int integerAdminPart = (int)Math.Floor(adminScore);

            if (integerAdminPart >= AdminScoreMapping.Length - 1)
                return AdminScoreMapping[AdminScoreMapping.Length - 1];

            float fractionalAdminPart = ((adminScore - (float)Math.Truncate(adminScore)));

            return AdminScoreMapping[integerAdminPart] * (1-fractionalAdminPart) + AdminScoreMapping[integerAdminPart + 1] * (fractionalAdminPart);
        }

        /// <summary>
        /// Built once per type, with GetDiminishingReturnsLookupTable called with 500 and 0.996,
        /// and shared by all houses.
        /// </summary>
        private static float[] AdminScoreMapping = ExtraMath.GetDiminishingReturnsLookupTable(500, 0.996f);

        #endregion

        /// <summary>
        /// Systems that are unpopulated or have no faction pay 0. A capital pays only when its
        /// faction is a vassal, and then at its master faction's tax level. Any other system pays
        /// at its own faction's tax level. So an independent faction's capital pays 0, while its
        /// other colonies pay the faction's rate.
        /// </summary>
        internal float GetEffectiveTaxRate(StarSystem starSystem) {
            float effectiveTaxRate = 0;
            if (starSystem.IsPopulated() && starSystem.Faction != null) {
                Faction faction = starSystem.Faction;
                if (starSystem.IsCapitalSystem()) {
                    if (faction.IsVassalFaction()) {
                        Faction masterFaction = faction.GetMasterFaction();
                        if (masterFaction != null) {
                            FactionEconomy factionEconomy = masterFaction.Get<FactionEconomy>();
                            if (factionEconomy != null) {
                                effectiveTaxRate = GetTaxRate(factionEconomy.TaxLevel);
                            }
                        }
                    }
                }
                else {
                    FactionEconomy factionEconomy = faction.Get<FactionEconomy>();
                    if (factionEconomy != null) {
                        effectiveTaxRate = GetTaxRate(factionEconomy.TaxLevel);
                    }
                }
            }

            return effectiveTaxRate;
        }
    }
}
