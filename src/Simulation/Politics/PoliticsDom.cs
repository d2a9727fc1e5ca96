/*
 * Runs the political layer of the simulation as a game domain. Awake caches sibling domains,
 * builds the political event, script, utility and map-mode objects exposed as properties, and
 * registers hooks with other domains; Start then raises the vassal limit of any faction that
 * already holds more vassals than it may. Outside that start-up work, GetSuggestions warns the
 * player about vassal rulers and league leaders who dislike them, and two parallel title chains
 * (current and at-time) produce a character's title as a string or into a TextBuilder. Helpers
 * infer the owner of empty star systems from nearby populated ones, name factions and houses, pick
 * flags and find the highest-ranking vassal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Sex = Telmetra.StarDynasties.Engine.BiologicalSex;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    /// <summary>
    /// Domain that owns the political subsystems; its components are only usable after Awake has
    /// run.
    /// </summary>
    [After(typeof(TraitDom))]
    [After(typeof(Engine.Claims.ClaimsDom))]
    [After(typeof(CoreDom))]
    class PoliticsDom : Domain, ISuggestionGenerator
    {
        /// <summary>
        /// Head titles are read from Parameters once, when the type is first initialised, one
        /// string per tier and sex; only heads fall back to the aristocrat tier.
        /// </summary>
        private static readonly String TitleArchonMale = Parameters.GetString("Character.Title.Archon.Male");
        private static readonly String TitleArchonFemale = Parameters.GetString("Character.Title.Archon.Female");
        private static readonly String TitleLeaderMale = Parameters.GetString("Character.Title.Leader.Male");
        private static readonly String TitleLeaderFemale = Parameters.GetString("Character.Title.Leader.Female");
        private static readonly String TitleRulerMale = Parameters.GetString("Character.Title.Ruler.Male");
        private static readonly String TitleRulerFemale = Parameters.GetString("Character.Title.Ruler.Female");
        private static readonly String TitleAristocratMale = Parameters.GetString("Character.Title.Aristocrat.Male");
        private static readonly String TitleAristocratFemale = Parameters.GetString("Character.Title.Aristocrat.Female");

        /// <summary>
        /// Titles for the spouse of a legal archon, leader or ruler; there is no spouse title for a
        /// plain aristocrat, so such spouses fall through to the heir and child checks.
        /// </summary>
        private static readonly String TitleArchonMaleSpouse = Parameters.GetString("Character.Title.Archon.Spouse.Male");
        private static readonly String TitleArchonFemaleSpouse = Parameters.GetString("Character.Title.Archon.Spouse.Female");
        private static readonly String TitleLeaderMaleSpouse = Parameters.GetString("Character.Title.Leader.Spouse.Male");
        private static readonly String TitleLeaderFemaleSpouse = Parameters.GetString("Character.Title.Leader.Spouse.Female");
        private static readonly String TitleRulerMaleSpouse = Parameters.GetString("Character.Title.Ruler.Spouse.Male");
        private static readonly String TitleRulerFemaleSpouse = Parameters.GetString("Character.Title.Ruler.Spouse.Female");

        /// <summary>
        /// Titles for the child of a legal archon, leader or ruler, chosen through the parent
        /// picked as "upper" in the child checks.
        /// </summary>
        private static readonly String TitleArchonMaleChild = Parameters.GetString("Character.Title.Archon.Child.Male");
        private static readonly String TitleArchonFemaleChild = Parameters.GetString("Character.Title.Archon.Child.Female");
        private static readonly String TitleLeaderMaleChild = Parameters.GetString("Character.Title.Leader.Child.Male");
        private static readonly String TitleLeaderFemaleChild = Parameters.GetString("Character.Title.Leader.Child.Female");
        private static readonly String TitleRulerMaleChild = Parameters.GetString("Character.Title.Ruler.Child.Male");
        private static readonly String TitleRulerFemaleChild = Parameters.GetString("Character.Title.Ruler.Child.Female");

        /// <summary>
        /// Titles for an heir, keyed by the HouseType of the highest-ranking ruling house the
        /// character is heir to (Archon, Leading or Ruling).
        /// </summary>
        private static readonly String TitleArchonMaleHeir = Parameters.GetString("Character.Title.Archon.Heir.Male");
        private static readonly String TitleArchonFemaleHeir = Parameters.GetString("Character.Title.Archon.Heir.Female");
        private static readonly String TitleLeaderMaleHeir = Parameters.GetString("Character.Title.Leader.Heir.Male");
        private static readonly String TitleLeaderFemaleHeir = Parameters.GetString("Character.Title.Leader.Heir.Female");
        private static readonly String TitleRulerMaleHeir = Parameters.GetString("Character.Title.Ruler.Heir.Male");
        private static readonly String TitleRulerFemaleHeir = Parameters.GetString("Character.Title.Ruler.Heir.Female");

        /// <summary>
        /// Both favour factories are built in Awake as MoralActType.Favour acts, each with its own
        /// rule factory key.
        /// </summary>
        public MoralActFactory MakeHeadFavour { get; private set; }
        public MoralActFactory MakeLeaderFavour { get; private set; }

        /// <summary>
        /// Every property below has a private setter and is assigned only in Awake, so each stays
        /// null until Awake has run.
        /// </summary>
        public PoliticalBase PoliticalBase { get; private set; }
        public FactionMergePostEvent FactionMergePostEvent { get; private set; }
        public VassalLimitSuggestionGenerator VassalLimitSuggestions { get; private set; }

        public GenerateNew GenerateNew { get; private set; }
        public HeadManagement Head { get; private set; }
        public HouseManagement House { get; private set; }
        public FactionManagement Faction { get; private set; }
        public LeagueManagement League { get; private set; }
        public FormVassalFaction FormVassal { get; private set; }
        public ResurrectDeadFaction ResurrectDeadFaction { get; private set; }
        public DeposeRuler DeposeRuler { get; private set; }
        public Scripts.DeposeLeader DeposeLeader { get; private set; }
        public GiveSystem GiveSystem { get; private set; }
        public GiveVassal GiveVassal { get; private set; }
        public VassalageOffer OfferVassalage { get; private set; }
        public RaidSystem RaidSystem { get; private set; }
        public ChangeAllegianceEvent ChangeAllegiance { get; private set; }
        public ChangeFactionAllegiance ChangeFactionAllegiance { get; private set; }
        public SystemRebellionDom SystemRebellion { get; private set; }
        public RulerRebellionEvent RulerRebellion { get; private set; }
        public LeaderRebellion LeaderRebellion { get; private set; }
        public BorderRebalancer BorderRebalancer { get; private set; }
        public VassalLimit VassalLimit { get; private set; }
        public GrantIndependence GrantIndependence { get; private set; }
        public SurrenderFaction SurrenderFaction { get; private set; }
        public ChangeMasterSubject ChangeMasterSubject { get; private set; }

        public MasterRelationshipUtilityFactor MasterRelationshipUtilityFactor { get; private set; }
        public SystemOwnershipUtility SystemOwnershipUtility { get; private set; }
        public TerritoryChangeUtility TerritoryChangeUtility { get; private set; }
        public DomainTerritoryUtility DomainTerritoryUtility { get; private set; }
        public TakeSystemOpportunityUtility TakeSystemOpportunityUtility { get; private set; }
        public ExpansionOpportunityUtility ExpansionOpportunityUtility { get; private set; }
        public AllyValueUtilityFactor AllyValueUtilityFactor { get; private set; }
        public AllAlliesValueUtilityFactor AllAlliesValueUtilityFactor { get; private set; }
        public PoliticalComfortUtilityFactor PoliticalComfortUtilityFactor { get; private set; }
        public YearsSinceMasterUtilityFactor YearsSinceMasterUtilityFactor { get; private set; }
        public YearsSinceMajorChangeUtilityFactor YearsSinceMajorChangeUtilityFactor { get; private set; }
        public VassalLimitUtilityFactor VassalLimitUtilityFactor { get; private set; }

        public MaskRulerOrLeaderRebellion MaskRulerOrLeaderRebellion { get; private set; }

        /// <summary>
        /// References to sibling domains, fetched once in Awake so later calls need no domain
        /// lookup.
        /// </summary>
        CoreDom CoreDom;
        VisibilityDom Visibility;
        MilitaryDom Military;
        ProximityDom Proximity;
        MapDom Map;
        KinshipDom Kinship;
        EmotionDom Emotion;
        PersonalDom Personal;
        WarDom Wars;
        RolesDom RolesDom;
        /// <summary>
        /// Built in Awake, registered with the game's integrity checker there, and started at the
        /// top of Start.
        /// </summary>
        SystemFactionContainment SystemFactionContainment;

        /// <summary>
        /// Used by both SetName overloads to log each rename.
        /// </summary>
        ILog Log = LogManager.GetLogger(typeof(PoliticsDom));

        public override void Awake()
        {
            // Sibling domains are looked up before any component is built.
            CoreDom = Game.Domains.Get<CoreDom>();
            Visibility = Game.Domains.Get<VisibilityDom>();
            Military = Game.Domains.Get<MilitaryDom>();
            Proximity = Game.Domains.Get<ProximityDom>();
            Map = Game.Domains.Get<MapDom>();
            Kinship = Game.Domains.Get<KinshipDom>();
            Emotion = Game.Domains.Get<EmotionDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            Wars = Game.Domains.Get<WarDom>();
            RolesDom = Game.Domains.Get<RolesDom>();

            // The final argument of MoralRuleFactory is 2 for both favour rules, so they are
            // configured alike apart from their keys.
            MakeHeadFavour = new SimpleMoralActFactory(Game,
                "Politics.MakeHeadFavour",
                MoralActType.Favour,
                new MoralRuleFactory(Game, "Politics.MakeHeadFavourRule", 2)
            );

            MakeLeaderFavour = new SimpleMoralActFactory(Game,
                "Politics.MakeLeaderFavour",
                MoralActType.Favour,
                new MoralRuleFactory(Game, "Politics.MakeLeaderFavourRule", 2)
            );
            
            // This has to be accessible immediately for other utilities
            GenerateNew = new GenerateNew(Game);

            // Each management and script object gets the Game and is constructed in turn; their
            // order after GenerateNew is the order shown here.
            Head = new HeadManagement(Game);
            House = new HouseManagement(Game);
            Faction = new FactionManagement(Game);
            League = new LeagueManagement(Game);
            FormVassal = new FormVassalFaction(Game);
            ResurrectDeadFaction = new ResurrectDeadFaction(Game);
            DeposeRuler = new DeposeRuler(Game);
            DeposeLeader = new DeposeLeader(Game);
            GiveSystem = new GiveSystem(Game);
            GiveVassal = new GiveVassal(Game);
            RaidSystem = new RaidSystem(Game);
            BorderRebalancer = new BorderRebalancer(Game);
            VassalLimit = new VassalLimit(Game);
            GrantIndependence = new GrantIndependence(Game);
            // Unlike its neighbours, SystemRebellion is not constructed here; it is the
            // SystemRebellionDom instance fetched from the domain registry.
            SystemRebellion = Game.Domains.Get<SystemRebellionDom>();
            ChangeAllegiance = new ChangeAllegianceEvent(Game);
            ChangeFactionAllegiance = new ChangeFactionAllegiance(Game);
            RulerRebellion = new RulerRebellionEvent(Game);
            LeaderRebellion = new LeaderRebellion(Game);
            OfferVassalage = new VassalageOffer(Game);
            SurrenderFaction = new SurrenderFaction(Game);
            ChangeMasterSubject = new ChangeMasterSubject(Game);

            // The only component here constructed without the Game.
            FactionMergePostEvent = new FactionMergePostEvent();

            this.PoliticalBase = new Politics.PoliticalBase(Game);
            VassalLimitSuggestions = new VassalLimitSuggestionGenerator(Game);

            // Hands the initialisation domain a picker used when the player's faction is chosen.
            Game.Domains.Get<InitialisationDom>().AddPlayerFactionPicker(new PoliticsPlayerFactionPicker(Game));

            // Adds the default map mode; a second, betrayal map mode is added at the end of Awake.
            Game.Domains.Get<MapDom>().AddMapMode(new DefaultMapMode(Game, true, true, false));

            // Gives the murder domain a motive for eliminating a rival leader.
            Game.Domains.Get<Engine.MurderSys.MurderDom>().AddEliminationMotive(new EliminateRivalLeaderMotive());

            // The integrity checker receives the same instance that Start later starts.
            SystemFactionContainment = new SystemFactionContainment(Game);
            Game.IntegrityChecker.AddIntegrityChecker(SystemFactionContainment);

            // AI utility objects are exposed as properties so other systems can read them from
            // this domain.
            MasterRelationshipUtilityFactor = new MasterRelationshipUtilityFactor(Game);
            SystemOwnershipUtility = new SystemOwnershipUtility(Game);
            TerritoryChangeUtility = new TerritoryChangeUtility(Game);
            DomainTerritoryUtility = new DomainTerritoryUtility(Game);
            TakeSystemOpportunityUtility = new TakeSystemOpportunityUtility(Game);
            ExpansionOpportunityUtility = new ExpansionOpportunityUtility(Game);
            AllyValueUtilityFactor = new AllyValueUtilityFactor(Game);
            AllAlliesValueUtilityFactor = new AllAlliesValueUtilityFactor(Game);
            PoliticalComfortUtilityFactor = new PoliticalComfortUtilityFactor(Game);
            YearsSinceMajorChangeUtilityFactor = new YearsSinceMajorChangeUtilityFactor(Game);
            YearsSinceMasterUtilityFactor = new YearsSinceMasterUtilityFactor(Game);
            VassalLimitUtilityFactor = new VassalLimitUtilityFactor(Game);

            MaskRulerOrLeaderRebellion = new MaskRulerOrLeaderRebellion(Game);
            
            // Registered after all utilities exist, so the map mode can reach any of them through
            // the Game.
            Game.Domains.Get<MapDom>().AddMapMode(new Politics.MapModes.BetrayalMapMode(Game));

            // The cast selects the Func<Character, String> delegate type, so text templates can
            // call "title" on a character and get the string from GetTitle.
            Game.ParsingManager.AddDelegate("title", (Func<Character, String>)this.GetTitle);
        }

        private bool IsNewGame = false;
        public override void NewGameGenerated()
        {
            IsNewGame = true;
        }

        /// <summary>
        /// Start-up pass that brings over-limit factions back within their vassal limits.
        /// </summary>
        public override void Start()
        {
            SystemFactionContainment.Start();

            // The faction list is walked twice by index; disabled factions are skipped in both
            // passes.
            IList<Faction> factionList = Game.Galaxy.FactionList;

            // Recalculate the vassal limits
            for (int i = 0; i < factionList.Count; i++)
            {
                // Every enabled faction's tracker is recalculated in this first loop before any
                // faction is checked against its limit in the second.
                if (factionList[i].IsEnabled)
                    factionList[i].Get<VassalLimitTracker>().Recalculate();
            }

            for (int i = 0; i < factionList.Count; i++)
            {
                // Only factions whose vassal count is strictly above the maximum are adjusted; a
                // faction exactly at its limit is left alone.
                if (factionList[i].IsEnabled && VassalLimit.GetNumVassals(factionList[i]) > VassalLimit.GetMaxVassals(factionList[i]))
                {
                    // Make sure the leading house has an administrator with administration seats
                    House leadingHouse = factionList[i].GetLeadingHouse();
                    // An existing Administration council member of the leading house is used as
                    // is; otherwise a candidate is picked from the living members below.
                    Character administration = RolesDom.GetCouncilMember(leadingHouse, HouseRole.Administration);
                    if (administration == null)
                    {
                        // Starts at Single.MinValue so the first eligible member always replaces
                        // the null candidate.
                        float baseAdminLevel = Single.MinValue;
                        for (int h = 0; h < leadingHouse.LivingMemberList.Count; h++)
                        {
                            // Children and the house head are never chosen.
                            if (leadingHouse.LivingMemberList[h].IsAdult() && !leadingHouse.LivingMemberList[h].IsHead())
                            {
                                float adminLevel = leadingHouse.LivingMemberList[h].Get<CharacterRoles>().GetBaseSkillLevel(HouseRole.Administration);
                                // The first adult non-head is taken whether or not they sit on the
                                // council; later members replace them only if they are not council
                                // members and have a strictly higher base skill. Example: A
                                // (council, 40), B (no seat, 30), C (no seat, 50) gives A, keeps A
                                // over B, then takes C.
                                if (administration == null || (!RolesDom.IsCouncilMember(leadingHouse.LivingMemberList[h]) && adminLevel > baseAdminLevel))
                                {
                                    // The chosen member's skill becomes the bar that later members
                                    // must beat.
                                    administration = leadingHouse.LivingMemberList[h];
                                    baseAdminLevel = adminLevel;
                                }
                            }
                        }
                    }

                    // With no eligible adult the candidate stays null, no skill is changed, and
                    // the tracker is still recalculated below.
                    if (administration != null)
                        administration.Get<CharacterRoles>().SetBaseSkillLevel(HouseRole.Administration, Game.Random.NextFloat() * 10f + 65, false);

                    // Recalculate the vassal limits
                    factionList[i].Get<VassalLimitTracker>().Recalculate();
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the player's house has no faction or nobody dislikes the
        /// player; otherwise it returns one warning, whose wording depends on whether one or
        /// several characters are unhappy.
        /// </summary>
        public IEnumerable<IPlayerSuggestion> GetSuggestions()
        {
            // A fresh list is built on every call; nothing is cached between calls.
            List<IPlayerSuggestion> suggestions = new List<IPlayerSuggestion>();

            if (Game.PlayerHouse.GetFaction() != null)
            {
                Faction faction = Game.PlayerHouse.GetFaction();

                // A vassal ruler counts as unhappy only when their approval of the player
                // character is strictly below -0.2; exactly -0.2 is not enough.
                List<Character> unhappyList = faction.GetVassalCurrentRulers().Where(v => Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(v, Game.PlayerCharacter) < -0.2f).ToList();

                // A master faction also watches the leaders of the other factions in its league.
                if (faction.IsMasterFaction())
                {
                    // The player's own faction and factions with no current leader are skipped,
                    // and the same -0.2 threshold applies.
                    unhappyList.AddRange(faction.League.FactionList.Where(f => f != faction && f.GetCurrentLeader() != null && Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(f.GetCurrentLeader(), Game.PlayerCharacter) < -0.2f).Select(f => f.GetCurrentLeader()));
                }

                // A single unhappy character gets a named warning that links straight to that
                // character.
                if (unhappyList.Count == 1)
                {
                    suggestions.Add(
                        new SimplePlayerSuggestion(
                        Game,
                        "icon_revoltvassal",
                        SuggestionGenerator.IconWarning,
                        LazyText.Get(
                            "Keep an eye on your vassal, ", unhappyList[0], ", who does not like you"
                        ),
                        unhappyList[0],
                        new SuggestedInfo(unhappyList[0])
                    ));
                }
                else if (unhappyList.Count > 1)
                {
                    // Both multi-character warnings list the characters through {listAsList(0)},
                    // which reads index 0 of the parameter array, the unhappy list; the
                    // master-faction version also links to the league's vassal factions panel.
                    if (faction.IsMasterFaction())
                    {
                        suggestions.Add(
                            new SimplePlayerSuggestion(
                            Game,
                            "icon_revoltvassal",
                            SuggestionGenerator.IconWarning,
                            LazyText.Get(new ParamedScript(
                                Game,
                                "Keep an eye on the following vassals, who do not like you;" + Environment.NewLine + "{listAsList(0)}",
                                new object[] { unhappyList }
                            )),
                            new SuggestedInfo<RulersPanel>(faction),
                            new SuggestedInfo<VassalFactionsPanel>(faction.League)
                        ));
                    }
                    else
                    {
                        // A faction that is not a master only links to its rulers panel.
                        suggestions.Add(
                            new SimplePlayerSuggestion(
                            Game,
                            "icon_revoltvassal",
                            SuggestionGenerator.IconWarning,
                            LazyText.Get(new ParamedScript(
                                Game,
                                "Keep an eye on the following vassals, who do not like you;" + Environment.NewLine + "{listAsList(0)}",
                                new object[] { unhappyList }
                            )),
                            new SuggestedInfo<RulersPanel>(faction)
                        ));
                    }
                }
            }

            return suggestions;
        }

        /// <summary>
        /// Picks the first title that applies, in the order head, spouse, heir, child, and returns
        /// an empty string when none does. It is also the delegate behind "title" in parsed text.
        /// </summary>
        internal String GetTitle(Character character)
        {
            // Heads always get a title: archon, then leader, then ruler, else aristocrat, each
            // prefixed "Acting " when IsActing is true.
            if (character.IsHead())
            {
                if (character.IsArchon())
                    return (character.IsActing() ? "Acting " : "") + (character.Sex == Sex.Male ? TitleArchonMale : TitleArchonFemale);
                if (character.IsLeader())
                    return (character.IsActing() ? "Acting " : "") + (character.Sex == Sex.Male ? TitleLeaderMale : TitleLeaderFemale);
                if (character.IsRuler())
                    return (character.IsActing() ? "Acting " : "") + (character.Sex == Sex.Male ? TitleRulerMale : TitleRulerFemale);
                return (character.IsActing() ? "Acting " : "") + (character.Sex == Sex.Male ? TitleAristocratMale : TitleAristocratFemale);
            }

            // A spouse title needs a legal spouse who is an archon, leader or ruler; any other
            // spouse falls through to the heir check.
            Character spouse = Personal.GetSpouse(character);
            if (spouse != null && spouse.IsLegal())
            {
                if (spouse.IsArchon())
                    return character.Sex == Sex.Male ? TitleArchonMaleSpouse : TitleArchonFemaleSpouse;
                else if (spouse.IsLeader())
                    return character.Sex == Sex.Male ? TitleLeaderMaleSpouse : TitleLeaderFemaleSpouse;
                else if (spouse.IsRuler())
                    return character.Sex == Sex.Male ? TitleRulerMaleSpouse : TitleRulerFemaleSpouse;
            }

            // Only Archon, Leading and Ruling house types produce an heir title; any other type
            // falls through to the child check.
            CharacterInheritance inheritance = character.Get<CharacterInheritance>();
            if (inheritance != null)
            {
                House house = inheritance.HighestRankingRulingHouseWhereHeir;
                if (house != null)
                {
                    HouseType type = house.GetHouseType();
                    if (type == HouseType.Archon)
                        return character.Sex == Sex.Male ? TitleArchonMaleHeir : TitleArchonFemaleHeir;
                    else if (type == HouseType.Leading)
                        return character.Sex == Sex.Male ? TitleLeaderMaleHeir : TitleLeaderFemaleHeir;
                    else if (type == HouseType.Ruling)
                        return character.Sex == Sex.Male ? TitleRulerMaleHeir : TitleRulerFemaleHeir;
                }
            }

            // Picks the parent whose rank gives the child title. A legal father is used when the
            // mother is absent or not legal. When both parents are legal, the father is used if
            // one of the three clauses holds, otherwise the mother. Example: father ruler, mother
            // leader; the first two clauses fail, and the third fails because the mother is a
            // leader, so the mother is used and the child gets the leader child title.
            Character upper = null;
            if (character.Father != null && character.Father.IsLegal())
            {
                if (character.Mother == null || !character.Mother.IsLegal())
                    upper = character.Father;
                else if ((character.Father.IsArchon() || (character.Father.IsLeader() && !character.Mother.IsArchon()) || (character.Father.IsRuler() && !character.Mother.IsLeader())))
                    upper = character.Father;
                else
                    upper = character.Mother;
            }
            else if (character.Mother != null && character.Mother.IsLegal())
                upper = character.Mother;

            // A chosen parent who is none of archon, leader or ruler yields no child title.
            if (upper != null)
            {
                if (upper.IsArchon())
                    return character.Sex == Sex.Male ? TitleArchonMaleChild : TitleArchonFemaleChild;
                else if (upper.IsLeader())
                    return character.Sex == Sex.Male ? TitleLeaderMaleChild : TitleLeaderFemaleChild;
                else if (upper.IsRuler())
                    return character.Sex == Sex.Male ? TitleRulerMaleChild : TitleRulerFemaleChild;
            }

            // An empty string means no rule matched.
            return "";
        }

        /// <summary>
        /// Same precedence as GetTitle, but writes into the builder; true means text was appended,
        /// false means nothing was written.
        /// </summary>
        internal bool AppendTitle(TextBuilder text, Character character)
        {
            if (AppendTitleIfHead(text, character))
                return true;

            if (AppendTitleIfSpouseOfHead(text, character))
                return true;

            if (AppendTitleIfHeir(text, character))
                return true;

            if (AppendTitleIfChildOfHead(text, character))
                return true;

            return false;
        }

        /// <summary>
        /// Historical form of GetTitle: head, spouse, legality, heir and house-type checks are
        /// asked of CoreDom.Traversal as of atTime, while Father, Mother and Sex are read from the
        /// character as they are now.
        /// </summary>
        internal String GetTitleAtTime(Character character, WorldTime atTime)
        {
            // A head at atTime always gets a title, with "Acting " when they were acting then.
            if (CoreDom.Traversal.WasHead(character, atTime))
            {
                if (CoreDom.Traversal.WasArchon(character, atTime))
                    return (CoreDom.Traversal.WasActing(character, atTime) ? "Acting " : "") + (character.Sex == Sex.Male ? TitleArchonMale : TitleArchonFemale);
                if (CoreDom.Traversal.WasLeader(character, atTime))
                    return (CoreDom.Traversal.WasActing(character, atTime) ? "Acting " : "") + (character.Sex == Sex.Male ? TitleLeaderMale : TitleLeaderFemale);
                if (CoreDom.Traversal.WasRuler(character, atTime))
                    return (CoreDom.Traversal.WasActing(character, atTime) ? "Acting " : "") + (character.Sex == Sex.Male ? TitleRulerMale : TitleRulerFemale);
                return (CoreDom.Traversal.WasActing(character, atTime) ? "Acting " : "") + (character.Sex == Sex.Male ? TitleAristocratMale : TitleAristocratFemale);
            }

            // The spouse is the one Personal reports for atTime, not the current one.
            Character spouse = Personal.GetSpouseAtTime(character, atTime);
            if (spouse != null && CoreDom.Traversal.WasLegal(spouse, atTime))
            {
                if (CoreDom.Traversal.WasArchon(spouse, atTime))
                    return character.Sex == Sex.Male ? TitleArchonMaleSpouse : TitleArchonFemaleSpouse;
                else if (CoreDom.Traversal.WasLeader(spouse, atTime))
                    return character.Sex == Sex.Male ? TitleLeaderMaleSpouse : TitleLeaderFemaleSpouse;
                else if (CoreDom.Traversal.WasRuler(spouse, atTime))
                    return character.Sex == Sex.Male ? TitleRulerMaleSpouse : TitleRulerFemaleSpouse;
            }

            CharacterInheritance inheritance = character.Get<CharacterInheritance>();
            if (inheritance != null)
            {
                // Heir status and the heir house's type are both taken at atTime, so a house that
                // has since changed type gives its old title.
                House house = inheritance.GetHighestRankingRulingHouseWhereHeirAtTime(atTime);
                if (house != null)
                {
                    HouseType type = CoreDom.Traversal.GetHouseTypeAtTime(house, atTime);
                    if (type == HouseType.Archon)
                        return character.Sex == Sex.Male ? TitleArchonMaleHeir : TitleArchonFemaleHeir;
                    else if (type == HouseType.Leading)
                        return character.Sex == Sex.Male ? TitleLeaderMaleHeir : TitleLeaderFemaleHeir;
                    else if (type == HouseType.Ruling)
                        return character.Sex == Sex.Male ? TitleRulerMaleHeir : TitleRulerFemaleHeir;
                }
            }

            // Same parent choice as GetTitle, with legality and rank taken at atTime.
            Character upper = null;
            if (character.Father != null && CoreDom.Traversal.WasLegal(character.Father, atTime))
            {
                if (character.Mother == null || !CoreDom.Traversal.WasLegal(character.Mother, atTime))
                    upper = character.Father;
                else if ((CoreDom.Traversal.WasArchon(character.Father, atTime) || (CoreDom.Traversal.WasLeader(character.Father, atTime) && !CoreDom.Traversal.WasArchon(character.Mother, atTime)) || (CoreDom.Traversal.WasRuler(character.Father, atTime) && !CoreDom.Traversal.WasLeader(character.Mother, atTime))))
                    upper = character.Father;
                else
                    upper = character.Mother;
            }
            else if (character.Mother != null && CoreDom.Traversal.WasLegal(character.Mother, atTime))
                upper = character.Mother;

            if (upper != null)
            {
                if (CoreDom.Traversal.WasArchon(upper, atTime))
                    return character.Sex == Sex.Male ? TitleArchonMaleChild : TitleArchonFemaleChild;
                else if (CoreDom.Traversal.WasLeader(upper, atTime))
                    return character.Sex == Sex.Male ? TitleLeaderMaleChild : TitleLeaderFemaleChild;
                else if (CoreDom.Traversal.WasRuler(upper, atTime))
                    return character.Sex == Sex.Male ? TitleRulerMaleChild : TitleRulerFemaleChild;
            }

            // An empty string means nothing applied at that time.
            return "";
        }

        /// <summary>
        /// Historical form of AppendTitle; the time comes from context.AtTime, and the same head,
        /// spouse, heir, child order applies.
        /// </summary>
        internal bool AppendTitleAtTime(TextBuilder text, TextContext context, Character character)
        {
            if (AppendTitleIfHeadAtTime(text, context, character))
                return true;

            if (AppendTitleIfSpouseOfHeadAtTime(text, context, character))
                return true;

            if (AppendTitleIfHeirAtTime(text, context, character))
                return true;

            if (AppendTitleIfChildOfHeadAtTime(text, context, character))
                return true;

            return false;
        }

        /// <summary>
        /// Writes a head's title and returns true; a non-head leaves the builder untouched so
        /// AppendTitle can try the next rule.
        /// </summary>
        private bool AppendTitleIfHead(TextBuilder text, Character character)
        {
            if (character.IsHead())
            {
                if (character.IsArchon())
                    text.Append(character.IsActing() ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleArchonMale : TitleArchonFemale);
                else if (character.IsLeader())
                    text.Append(character.IsActing() ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleLeaderMale : TitleLeaderFemale);
                else if (character.IsRuler())
                    text.Append(character.IsActing() ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleRulerMale : TitleRulerFemale);
                else
                    text.Append(character.IsActing() ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleAristocratMale : TitleAristocratFemale);
                // Any head gets some title, so this branch always reports success.
                return true;
            }

            return false;
        }

        /// <summary>
        /// At-time version of the head rule; every role and acting check uses context.AtTime.
        /// </summary>
        private bool AppendTitleIfHeadAtTime(TextBuilder text, TextContext context, Character character)
        {
            if (CoreDom.Traversal.WasHead(character, context.AtTime))
            {
                if (CoreDom.Traversal.WasArchon(character, context.AtTime))
                    text.Append(CoreDom.Traversal.WasActing(character, context.AtTime) ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleArchonMale : TitleArchonFemale);
                else if (CoreDom.Traversal.WasLeader(character, context.AtTime))
                    text.Append(CoreDom.Traversal.WasActing(character, context.AtTime) ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleLeaderMale : TitleLeaderFemale);
                else if (CoreDom.Traversal.WasRuler(character, context.AtTime))
                    text.Append(CoreDom.Traversal.WasActing(character, context.AtTime) ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleRulerMale : TitleRulerFemale);
                else
                    text.Append(CoreDom.Traversal.WasActing(character, context.AtTime) ? "Acting " : "").Append(character.Sex == Sex.Male ? TitleAristocratMale : TitleAristocratFemale);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends a spouse title only for a legal spouse who is an archon, leader or ruler; a
        /// legal spouse of lower rank returns false so the heir rule runs next.
        /// </summary>
        private bool AppendTitleIfSpouseOfHead(TextBuilder text, Character character)
        {
            Character spouse = Personal.GetSpouse(character);
            if (spouse != null && spouse.IsLegal())
            {
                if (spouse.IsArchon())
                {
                    text.Append(character.Sex == Sex.Male ? TitleArchonMaleSpouse : TitleArchonFemaleSpouse);
                    return true;
                }
                else if (spouse.IsLeader())
                {
                    text.Append(character.Sex == Sex.Male ? TitleLeaderMaleSpouse : TitleLeaderFemaleSpouse);
                    return true;
                }
                else if (spouse.IsRuler())
                {
                    text.Append(character.Sex == Sex.Male ? TitleRulerMaleSpouse : TitleRulerFemaleSpouse);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// At-time spouse rule; both the spouse lookup and the spouse's rank use context.AtTime.
        /// </summary>
        private bool AppendTitleIfSpouseOfHeadAtTime(TextBuilder text, TextContext context, Character character)
        {
            Character spouse = Personal.GetSpouseAtTime(character, context.AtTime);
            if (spouse != null && CoreDom.Traversal.WasLegal(spouse, context.AtTime))
            {
                if (CoreDom.Traversal.WasArchon(spouse, context.AtTime))
                {
                    text.Append(character.Sex == Sex.Male ? TitleArchonMaleSpouse : TitleArchonFemaleSpouse);
                    return true;
                }
                else if (CoreDom.Traversal.WasLeader(spouse, context.AtTime))
                {
                    text.Append(character.Sex == Sex.Male ? TitleLeaderMaleSpouse : TitleLeaderFemaleSpouse);
                    return true;
                }
                else if (CoreDom.Traversal.WasRuler(spouse, context.AtTime))
                {
                    text.Append(character.Sex == Sex.Male ? TitleRulerMaleSpouse : TitleRulerFemaleSpouse);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends an heir title from the type of the highest-ranking ruling house the character is
        /// heir to; a missing inheritance component, no such house, or any other house type returns
        /// false.
        /// </summary>
        private bool AppendTitleIfHeir(TextBuilder text, Character character)
        {
            CharacterInheritance inheritance = character.Get<CharacterInheritance>();
            if (inheritance != null)
            {
                House house = inheritance.HighestRankingRulingHouseWhereHeir;
                if (house != null)
                {
                    HouseType type = house.GetHouseType();
                    if (type == HouseType.Archon)
                    {
                        text.Append(character.Sex == Sex.Male ? TitleArchonMaleHeir : TitleArchonFemaleHeir);
                        return true;
                    }
                    else if (type == HouseType.Leading)
                    {
                        text.Append(character.Sex == Sex.Male ? TitleLeaderMaleHeir : TitleLeaderFemaleHeir);
                        return true;
                    }
                    else if (type == HouseType.Ruling)
                    {
                        text.Append(character.Sex == Sex.Male ? TitleRulerMaleHeir : TitleRulerFemaleHeir);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// At-time heir rule; both the heir house and its type are taken at context.AtTime.
        /// </summary>
        private bool AppendTitleIfHeirAtTime(TextBuilder text, TextContext context, Character character)
        {
            CharacterInheritance inheritance = character.Get<CharacterInheritance>();
            if (inheritance != null)
            {
                House house = inheritance.GetHighestRankingRulingHouseWhereHeirAtTime(context.AtTime);
                if (house != null)
                {
                    HouseType type = CoreDom.Traversal.GetHouseTypeAtTime(house, context.AtTime);
                    if (type == HouseType.Archon)
                    {
                        text.Append(character.Sex == Sex.Male ? TitleArchonMaleHeir : TitleArchonFemaleHeir);
                        return true;
                    }
                    else if (type == HouseType.Leading)
                    {
                        text.Append(character.Sex == Sex.Male ? TitleLeaderMaleHeir : TitleLeaderFemaleHeir);
                        return true;
                    }
                    else if (type == HouseType.Ruling)
                    {
                        text.Append(character.Sex == Sex.Male ? TitleRulerMaleHeir : TitleRulerFemaleHeir);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Final rule of the chain. It chooses a parent as GetTitle does and appends the child
        /// title for that parent's rank; no legal parent or a parent of lower rank returns false.
        /// </summary>
        private bool AppendTitleIfChildOfHead(TextBuilder text, Character character)
        {
            Character upper = null;
            if (character.Father != null && character.Father.IsLegal())
            {
                if (character.Mother == null || !character.Mother.IsLegal())
                    upper = character.Father;
                else if ((character.Father.IsArchon() || (character.Father.IsLeader() && !character.Mother.IsArchon()) || (character.Father.IsRuler() && !character.Mother.IsLeader())))
                    upper = character.Father;
                else
                    upper = character.Mother;
            }
            else if (character.Mother != null && character.Mother.IsLegal())
                upper = character.Mother;

            if (upper != null)
            {
                if (upper.IsArchon())
                {
                    text.Append(character.Sex == Sex.Male ? TitleArchonMaleChild : TitleArchonFemaleChild);
                    return true;
                }
                else if (upper.IsLeader())
                {
                    text.Append(character.Sex == Sex.Male ? TitleLeaderMaleChild : TitleLeaderFemaleChild);
                    return true;
                }
                else if (upper.IsRuler())
                {
                    text.Append(character.Sex == Sex.Male ? TitleRulerMaleChild : TitleRulerFemaleChild);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// At-time child rule; parent links are current, while legality and ranks are taken at
        /// context.AtTime.
        /// </summary>
        private bool AppendTitleIfChildOfHeadAtTime(TextBuilder text, TextContext context, Character character)
        {
            Character upper = null;
            if (character.Father != null && CoreDom.Traversal.WasLegal(character.Father, context.AtTime))
            {
                if (character.Mother == null || !CoreDom.Traversal.WasLegal(character.Mother, context.AtTime))
                    upper = character.Father;
                else if ((CoreDom.Traversal.WasArchon(character.Father, context.AtTime) || (CoreDom.Traversal.WasLeader(character.Father, context.AtTime) && !CoreDom.Traversal.WasArchon(character.Mother, context.AtTime)) || (CoreDom.Traversal.WasRuler(character.Father, context.AtTime) && !CoreDom.Traversal.WasLeader(character.Mother, context.AtTime))))
                    upper = character.Father;
                else
                    upper = character.Mother;
            }
            else if (character.Mother != null && CoreDom.Traversal.WasLegal(character.Mother, context.AtTime))
                upper = character.Mother;

            if (upper != null)
            {
                if (CoreDom.Traversal.WasArchon(upper, context.AtTime))
                {
                    text.Append(character.Sex == Sex.Male ? TitleArchonMaleChild : TitleArchonFemaleChild);
                    return true;
                }
                else if (CoreDom.Traversal.WasLeader(upper, context.AtTime))
                {
                    text.Append(character.Sex == Sex.Male ? TitleLeaderMaleChild : TitleLeaderFemaleChild);
                    return true;
                }
                else if (CoreDom.Traversal.WasRuler(upper, context.AtTime))
                {
                    text.Append(character.Sex == Sex.Male ? TitleRulerMaleChild : TitleRulerFemaleChild);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the faction of this system. If this system is not populated, then this will
        /// look for populated systems the nearest bordering systems.
        /// </summary>
        public Faction GetFactionIfPopulatedOrInferIfEmpty(StarSystem starSystem)
        {
            // A populated system simply reports its own faction; inference only runs for empty
            // systems.
            if (starSystem.IsPopulated())
                return starSystem.Faction;

            // targetSystem and nearestFaction hold the current best candidate, and conflict marks
            // an unresolved tie between factions at the best distance.
            int targetDistance = int.MaxValue;
            StarSystem targetSystem = null;
            Faction nearestFaction = null;
            bool conflict = false;
            // With no populated neighbour the loop never runs, nearestFaction stays null and null
            // is returned.
            foreach (StarSystem nearbySystem in starSystem.Get<StarProximity>().NearbySystemList.Where(s => s.IsPopulated()))
            {
                int distance = starSystem.GetStepDistance(nearbySystem);

                if (distance < targetDistance)
                {
                    // A strictly nearer system replaces the best candidate and clears any earlier
                    // conflict.
                    targetDistance = distance;
                    targetSystem = nearbySystem;
                    nearestFaction = nearbySystem.Faction;
                    conflict = false;
                }
                else if (distance == targetDistance)
                {
                    // A tie with a system of the same faction changes nothing, so the first such
                    // system found is kept.
                    if (nearestFaction != nearbySystem.Faction)
                    {
                        League targetLeague = nearestFaction.League;
                        League nearbyLeague = nearbySystem.GetLeague();
                        // Tied factions outside a shared league cannot be resolved, so a conflict
                        // is recorded.
                        if (targetLeague == null || targetLeague != nearbyLeague)
                        {
                            conflict = true;
                        }
                        else if (targetLeague != null)
                        {
                            // Tied factions in the same league are resolved toward the lower
                            // system ID, so the answer does not depend on list order. Example: A
                            // (ID 10, faction X) and B (ID 7, faction Y) both two steps away in
                            // one league: B wins and Y is returned.
                            if (targetSystem.ID > nearbySystem.ID)
                            {
                                targetSystem = nearbySystem;
                                nearestFaction = nearbySystem.Faction;
                            }
                        }
                    }
                }
            }

            // The best distance must be below ProximityDom.MaxNearbyDistance and no conflict may
            // remain, or the system is treated as having no owner.
            if (targetDistance < ProximityDom.MaxNearbyDistance && !conflict)
                return nearestFaction;

            return null;
        }

        /// <summary>
        /// Gets this system if it is populated. Otherwise this will look for the nearest
        /// populated system among the bordering systems.
        /// </summary>
        public StarSystem GetNearestStarSystemIfEmpty(StarSystem starSystem)
        {
            // A populated system is its own answer.
            if (starSystem.IsPopulated())
                return starSystem;

            int targetDistance = int.MaxValue;
            StarSystem targetSystem = null;
            Faction nearestFaction = null;
            bool conflict = false;
            // Same scan as GetFactionIfPopulatedOrInferIfEmpty, but it returns the winning system
            // instead of its faction.
            foreach (StarSystem nearbySystem in starSystem.Get<StarProximity>().NearbySystemList.Where(s => s.IsPopulated()))
            {
                int distance = starSystem.GetStepDistance(nearbySystem);

                if (distance < targetDistance)
                {
                    // A strictly nearer system resets the candidate, the faction it is compared
                    // against, and the conflict flag.
                    targetDistance = distance;
                    targetSystem = nearbySystem;
                    nearestFaction = nearbySystem.Faction;
                    conflict = false;
                }
                else if (distance == targetDistance)
                {
                    // Ties are broken toward the lower system ID even within one faction, while
                    // nearestFaction stays the faction of the first system found at that distance.
                    if (nearbySystem.ID < targetSystem.ID)
                        targetSystem = nearbySystem;
                    if (nearestFaction != nearbySystem.Faction)
                    {
                        // A tie between different factions conflicts unless both sit in the same
                        // non-null league. Example: two systems three steps away owned by unallied
                        // factions make the result null unless a nearer system turns up later.
                        if (nearestFaction.League == null || nearestFaction.League != nearbySystem.Faction.League)
                        {
                            conflict = true;
                        }
                    }
                }
            }

            // Returns the lowest-ID system at the best distance only when that distance is within
            // the limit and no conflict remains.
            if (targetDistance < ProximityDom.MaxNearbyDistance && !conflict)
                return targetSystem;

            return null;
        }

        /// <summary>
        /// False for a house without a legal head; otherwise true when anyone genetically related
        /// to that head (searched with the argument 4) can be married according to
        /// Personal.CanBeMarried and is visible.
        /// </summary>
        public bool IsCloseKinOfLegalHeadUnmarriedAndVisible(House house)
        {
            if (house.LegalHead == null)
                return false;
            return Kinship.GetAllGeneticallyRelatedCharacters(house.LegalHead, 4).Any(c => Personal.CanBeMarried(c) && c.IsVisible());
        }

        internal void SetName(Faction faction)
        {
            // Name built from "the ", the legal leader's last name and an ending drawn at random
            // from FactionNameSet; for example last name Kade with ending E gives "the Kade E".
            string name = "the " + faction.GetLegalLeader().LastName + " " + FactionNameSet.FactionNameEndingList[Game.Random.Next(FactionNameSet.FactionNameEndingList.Count)];

            // The name is written through IFactionDataAccess, and the change is logged first.
            Log.Info("The name of " + faction.ToString() + " is now " + name);
            ((IFactionDataAccess)faction).SetName(name);
        }

        internal void UpdateNameFromMaster(Engine.Data.Entities.League league)
        {
            // A league takes the name of its master faction, so it has to be called again whenever
            // the master faction's name or the master itself changes.
            league.SetName(league.MasterFaction.GetName(true));
        }

        internal void SetName(House house)
        {
            string name;
            // A house without a legal head gets the placeholder "a new house" and skips the
            // uniqueness checks.
            if (house.LegalHead == null)
            {
                name = "a new house";
            }
            else
            {
                // The plain form "House <LastName>" is kept when no other enabled house already
                // uses it.
                name = "House " + house.LegalHead.LastName;

                // On a clash, a house without a home system adds the head's first name; one with a
                // home system first tries "House <LastName> of <system>". Example: a second Kade
                // house based at Sol becomes "House Kade of Sol".
                if (Game.Galaxy.HouseList.Where(h => h.IsEnabled).Any(h => h != house && h.GetName(true) == name))
                {
                    if (house.HomeSystem == null)
                        name = "House " + house.LegalHead.LastName + " " + house.LegalHead.FirstName;
                    else
                    {
                        name = "House " + house.LegalHead.LastName + " of " + house.HomeSystem.GetName(true);
                        // If the home-system form is also taken, the name falls back to last name
                        // plus first name.
                        if (Game.Galaxy.HouseList.Where(h => h.IsEnabled).Any(h => h != house && h.GetName(true) == name))
                            name = "House " + house.LegalHead.LastName + " " + house.LegalHead.FirstName;
                    }
                }
            }

            // The name is logged and then written through IHouseDataAccess.
            Log.Info("The name of " + house.ToString() + " is now " + name);
            ((IHouseDataAccess)house).SetName(name);
        }

        /// <summary>
        /// A faction's flag is its leading house's flag; a null faction or a faction without a
        /// leading house gives HouseFlag.Default.
        /// </summary>
        public HouseFlag GetFlag(Faction faction)
        {
            if (faction == null)
                return HouseFlag.Default;

            House leadingHouse = faction.GetLeadingHouse();
            if (leadingHouse == null)
                return HouseFlag.Default;
            return leadingHouse.Flag;
        }

        /// <summary>
        /// A league's flag is its archon house's flag, with HouseFlag.Default when there is no
        /// archon house.
        /// </summary>
        public HouseFlag GetFlag(League league)
        {
            if (league == null)
                return new HouseFlag();

            House archonHouse = league.GetArchonHouse();
            if (archonHouse == null)
                return HouseFlag.Default;
            return archonHouse.Flag;
        }

        /// <summary>
        /// Only the choice of house is historical; the flag returned is that house's Flag as it is
        /// now.
        /// </summary>
        public HouseFlag GetFlagAtTime(Faction faction, WorldTime atTime)
        {
            House leadingHouse = CoreDom.Traversal.GetLeadingHouseAtTime(faction, atTime);
            if (leadingHouse != null)
                return leadingHouse.Flag;
            return HouseFlag.Default;
        }

        /// <summary>
        /// The archon house is looked up at atTime, and its current Flag is returned, or Default
        /// when there was no archon house.
        /// </summary>
        public HouseFlag GetFlagAtTime(League league, WorldTime atTime)
        {
            House archonHouse = CoreDom.Traversal.GetArchonHouseAtTime(league, atTime);
            if (archonHouse != null)
                return archonHouse.Flag;
            return HouseFlag.Default;
        }

        /// <summary>
        /// Picks among the faction's legal vassal rulers, minus anyone in exceptionList, using
        /// MaxOrDefault with Personal.SortBySocialRankDesc; the filter is lazy, so exceptionList is
        /// read only when MaxOrDefault enumerates.
        /// </summary>
        public Character GetHighestRankingLegalVassal(Faction faction, List<Character> exceptionList = null)
        {
            IEnumerable<Character> vassals = faction.GetVassalLegalRulers();
            if (exceptionList != null)
                vassals = vassals.Where(c => !exceptionList.Contains(c));
            return vassals.MaxOrDefault(Personal.SortBySocialRankDesc);
        }

        /// <summary>
        /// Candidates are the legal leaders of every league faction except the master, filtered by
        /// exceptionList and ranked with the same social-rank comparer.
        /// </summary>
        public Character GetHighestRankingLegalVassalLeader(League league, List<Character> exceptionList = null)
        {
            IEnumerable<Character> vassals = league.FactionList.Where(f => f != league.MasterFaction).Select(f => f.GetLegalLeader());
            if (exceptionList != null)
                vassals = vassals.Where(c => !exceptionList.Contains(c));
            return vassals.MaxOrDefault(Personal.SortBySocialRankDesc);
        }
    }
}
