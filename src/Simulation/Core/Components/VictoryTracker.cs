/*
 * Tracks the player's dynasty as a list of reigns, one per legal head of the player house, each
 * holding statistics for every character who actually led under that head. Pre- and post-tick
 * handlers accumulate happiness, opinion, illness, action points and ticks led, while faction,
 * league and master-faction events adjust a running count of systems gained. Once the player side
 * holds VictoryThreshold systems, leaders are scored for awards and a victory decision is shown,
 * with Steam stats set at the milestones on the way. ShowDefeat shows a defeat decision and
 * restarts tracking. The tick and event handlers all go through UpdateGetLeader, which opens new
 * reign and leader records as the head changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Steam;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components
{
    [AttachOnCreate(typeof(Galaxy), false)]
    class VictoryTracker : GalaxyComponent, IPersistable, IPreTickEventHandler, ISimulationTriggerHandler,
        IIdentifiesIfEnabled, IPostTickEventHandler, IEntityEventSubscriber<PlayerCharacterChangedEventArgs>,
        IEntityEventSubscriber<PlayerHouseChangedEventArgs>, IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>, IEntityEventSubscriber<MasterFactionChangedEventArgs>
    {
        /// <summary>
        /// Number of systems the player side must hold to win; the funnel stats fire at 10, 25, 50
        /// and 75 percent of it, rounded up: 6, 15, 29 and 44 systems.
        /// </summary>
        public const int VictoryThreshold = 58;

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(typeof (VictoryTracker));

        /// <summary>
        /// Constant weights shared by the victory and defeat decisions, each of which adds exactly
        /// two choices.
        /// </summary>
        private static readonly List<ICalculationNode> DecisionWeightsList = new List<ICalculationNode>()
        {new ConstantValue(0), new ConstantValue(1)};

        /// <summary>
        /// Filled once by the static constructor; GiveAwards walks it in this order, so an award's
        /// position decides where it appears in a leader's award list.
        /// </summary>
        private static List<Award> AwardList = new List<Award>();

        private CoreDom CoreDom;
        private OpinionDom OpinionDom;
        private VisibilityDom VisibilityDom;

        /// <summary>
        /// Start of the tracked period, used for the NumYear parameter; it is reset on creation,
        /// when the game starts and after a defeat.
        /// </summary>
        [PersistableField]
        private WorldTime StartTime;


        /// <summary>
        /// Persistence wrapper for ReignList; the setter copies the loaded sequence into a new List
        /// so later Add and Clear calls work on a list owned here.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Reign> ReignPersistence
        {
            get { return ReignList; }
            set
            {
                ReignList = new List<Reign>(value);
            }
        }

        /// <summary>
        /// Reigns in order of creation; the last entry is the current one, which UpdateGetLeader
        /// reads with LastOrDefault.
        /// </summary>
        private List<Reign> ReignList = new List<Reign>();

        static VictoryTracker()
        { 
            AwardList.Add(new Award("Longest Reign", 0, r => r.PostTicksAsLeader));
            // The score shrinks as reign length grows, so the shortest reign wins: 40 ticks led
            // scores 9960 and beats 120 ticks at 9880.
            AwardList.Add(new Award("Shortest Reign", 0, r => 10000 - r.PostTicksAsLeader));
            AwardList.Add(new Award("Most Successful", 1, r => r.GainedSystems));
            // Negated, so only a leader whose net GainedSystems is below zero can score above the
            // zero floor GiveAwards uses; -3 systems scores 3.
            AwardList.Add(new Award("Most Disastrous", -1, r => -1 * r.GainedSystems));
            AwardList.Add(new Award("Most Popular", 1, r => r.SumGeneralOpinion));
            AwardList.Add(new Award("Most Hated", -1, r => -1 * r.SumGeneralOpinion));
            AwardList.Add(new Award("Most Happy", 1, r => r.SumHappiness));
            AwardList.Add(new Award("Most Unhappy", -1, r => -1 * r.SumHappiness));
            // The negative Value only colours the award as bad when displayed; the score itself is
            // the count of ill ticks.
            AwardList.Add(new Award("Most Ill", -1, r => r.PostTicksIll));
            AwardList.Add(new Award("Most Busy", 0, r => r.UsedAP));
        }

        /// <summary>
        /// Caches the domain lookups used by later handlers and hooks GameStarting so StartTime is
        /// reset when play begins.
        /// </summary>
        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();

            Game.GameStarting += Game_GameStarting;
        }

        public override void OnCreate()
        {
            StartTime = Game.Galaxy.CurrentTime;
        }

        /// <summary>
        /// Subscribes to the five event kinds handled below; the closing call opens the first reign
        /// and leader record at once instead of waiting for the first tick.
        /// </summary>
        public override void OnStart()
        {
            CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Subscribe(this);
            CoreDom.PlayerManagement.PlayerHouseChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);

            UpdateGetLeader();
        }

        /// <summary>
        /// Adds the leader's happiness from the previous tick; unlike PostTickEvent, this keeps
        /// running after IsNoLongerWinnable is set.
        /// </summary>
        public void PreTickEvent()
        {
            if (Game.PlayerCharacter != null)
            {
                var reign = UpdateGetLeader();

                reign.SumHappiness += reign.Leader.Get<CharacterEmotion>().LastTickHappiness;
            }
        }

        /// <summary>
        /// Per-tick bookkeeping and the victory check; it stops entirely once IsNoLongerWinnable is
        /// true, which freezes every stat except SumHappiness.
        /// </summary>
        public void PostTickEvent()
        {
            if (Game.PlayerCharacter != null &&
                !Game.IsNoLongerWinnable)
            {
                var reign = UpdateGetLeader();

                reign.PostTicksAsLeader++;
                // Opinion is summed per tick; BuildStatsTooltipText later divides by
                // PostTicksAsLeader to show an average.
                reign.SumGeneralOpinion += OpinionDom.GetGeneralOpinion(reign.Leader);
                reign.UsedAP += reign.Leader.Get<ResetActionPointsTrigger>().GetUsedThisTurn();
                if (reign.Leader.Get<Engine.HealthSys.CharacterHealth>().IsIll)
                    reign.PostTicksIll++;

                if (Game.PlayerCharacter.GetFaction() != null)
                {
                    // A master faction sums SystemList over its league's FactionList, otherwise
                    // only the player's own faction counts; a league listing factions with 10, 20
                    // and 30 systems counts 60, past the threshold of 58.
                    var systemCount = Game.PlayerCharacter.GetFaction().IsMasterFaction()
                        ? Game.PlayerCharacter.GetFaction().League.FactionList.Sum(f => f.SystemList.Count())
                        : Game.PlayerCharacter.GetFaction().SystemList.Count();

                    // Each milestone compares against a rounded-up share, so 14 systems miss the
                    // 25 percent mark of 15; the stats are set again on every later tick while the
                    // count stays high.
                    if (systemCount >= Math.Ceiling(VictoryThreshold * .1f))
                        Main.SteamWrapper.SetStat(SteamStatBoolKey.Funnel_Victory10Percent, true);

                    if (systemCount >= Math.Ceiling(VictoryThreshold * .25f))
                        Main.SteamWrapper.SetStat(SteamStatBoolKey.Funnel_Victory25Percent, true);

                    if (systemCount >= Math.Ceiling(VictoryThreshold * .5f))
                        Main.SteamWrapper.SetStat(SteamStatBoolKey.Funnel_Victory50Percent, true);

                    if (systemCount >= Math.Ceiling(VictoryThreshold * .75f))
                        Main.SteamWrapper.SetStat(SteamStatBoolKey.Funnel_Victory75Percent, true);

                    // Awards are handed out right before the decision is shown, so the event text
                    // lists them. IsNoLongerWinnable is set here so this happens only once.
                    if (systemCount >= VictoryThreshold)
                    {
                        Game.IsNoLongerWinnable = true;
                        Main.SteamWrapper.SetStat(SteamStatBoolKey.Funnel_Victory, true);
                        PrepForUpdate();
                        VictoryUpdateDecision();
                    }
                }
            }
        }

        /// <summary>
        /// A player character or house change can start a new reign or leader record, so the
        /// current leader is resolved again straight away.
        /// </summary>
        public void HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            UpdateGetLeader();
        }

        public void HandleEvent(Entity entity, PlayerHouseChangedEventArgs eventArgs)
        {
            UpdateGetLeader();
        }

        /// <summary>
        /// Keeps GainedSystems as a net count: a system entering the player's faction or a league
        /// it masters adds one, and leaving one subtracts one. A transfer between two factions that
        /// are both on the player side runs both branches and nets zero.
        /// </summary>
        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            if (eventArgs.NewFaction != null)
            {
                if (eventArgs.NewFaction.IsPlayerFaction() ||
                    (eventArgs.NewFaction.League != null && eventArgs.NewFaction.League.MasterFaction.IsPlayerFaction()))
                {
                    var leader = UpdateGetLeader();
                    // UpdateGetLeader returns null while the player house is not leading, and the
                    // change then goes uncounted.
                    if (leader != null)
                        leader.GainedSystems++;
                }
            }
            if (eventArgs.PrevFaction != null)
            {
                if (eventArgs.PrevFaction.IsPlayerFaction() ||
                    (eventArgs.PrevFaction.League != null && eventArgs.PrevFaction.League.MasterFaction.IsPlayerFaction()))
                {
                    var leader = UpdateGetLeader();
                    if (leader != null)
                        leader.GainedSystems--;
                }
            }
        }

        /// <summary>
        /// A faction joining or leaving a league mastered by the player's faction moves all its
        /// systems at once, so joining with 3 systems adds 3; the player's own faction is excluded
        /// from both branches.
        /// </summary>
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLeague != null &&
                eventArgs.NewLeague.MasterFaction != null &&
                eventArgs.NewLeague.MasterFaction.IsPlayerFaction() &&
                Game.PlayerCharacter.GetFaction() != eventArgs.Faction)
            {
                var leader = UpdateGetLeader();
                if (leader != null)
                    leader.GainedSystems += eventArgs.Faction.SystemList.Count();
            }
            if (eventArgs.PrevLeague != null &&
                eventArgs.PrevLeague.MasterFaction != null &&
                eventArgs.PrevLeague.MasterFaction.IsPlayerFaction() &&
                Game.PlayerCharacter.GetFaction() != eventArgs.Faction)
            {
                var leader = UpdateGetLeader();
                if (leader != null)
                    leader.GainedSystems -= eventArgs.Faction.SystemList.Count();
            }
        }

        /// <summary>
        /// When the player's faction becomes master of a league, the systems of every other league
        /// member count as gained; losing the master role removes them again.
        /// </summary>
        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
            if (eventArgs.NewMasterFaction != null &&
                eventArgs.NewMasterFaction.IsPlayerFaction())
            {
                var leader = UpdateGetLeader();
                if (leader != null)
                    leader.GainedSystems +=
                        eventArgs.League.FactionList.Where(f => !f.IsPlayerFaction()).Sum(f => f.SystemList.Count());
            }
            if (eventArgs.PrevMasterFaction != null &&
                eventArgs.PrevMasterFaction.IsPlayerFaction())
            {
                var leader = UpdateGetLeader();
                if (leader != null)
                    leader.GainedSystems -=
                        eventArgs.League.FactionList.Where(f => !f.IsPlayerFaction()).Sum(f => f.SystemList.Count());
            }
        }

        /// <summary>
        /// Shows the defeat decision first, then empties ReignList and moves StartTime to now, so
        /// any later play is tracked from scratch.
        /// </summary>
        public void ShowDefeat()
        {
            DefeatUpdateDecision();
            ReignList.Clear();
            StartTime = Game.Galaxy.CurrentTime;
        }

        /// <summary>
        /// Awards the reigns and opens the victory decision at once, as reaching the victory
        /// threshold does.
        /// </summary>
        public void WinTheGame()
        {
            // Unlike the threshold path, this does not set IsNoLongerWinnable here; EndGame or
            // ContinuePlaying sets it once the player picks a choice.
            PrepForUpdate();
            VictoryUpdateDecision();
        }

        /// <summary>
        /// Moves StartTime to the galaxy time at game start, replacing the value OnCreate stored.
        /// </summary>
        private void Game_GameStarting(object sender, GameStartingEventArgs e)
        {
            StartTime = Game.Galaxy.CurrentTime;
        }

        /// <summary>
        /// Resolves the ReignLeader record for whoever currently heads the player house, creating
        /// records as needed, and returns null unless the player house exists, has a legal head and
        /// is leading.
        /// </summary>
        private ReignLeader UpdateGetLeader()
        {
            ReignLeader leaderReign = null;

            var playerHouseRealm = Game.PlayerHouse;
            if (playerHouseRealm != null &&
                playerHouseRealm.LegalHead != null &&
                playerHouseRealm.IsLeading())
            {
                // A new Reign starts only when the legal head differs from that of the last reign,
                // so an earlier head who returns still opens a new entry.
                var currentReign = ReignList.LastOrDefault();
                if (currentReign == null ||
                    currentReign.LegalLeader != playerHouseRealm.LegalHead)
                {
                    //new legal leader
                    currentReign = new Reign(playerHouseRealm.LegalHead);
                    ReignList.Add(currentReign);
                }

                // The current head can differ from the legal head; each distinct current head gets
                // one ReignLeader inside the reign, found by a linear search.
                var currentLeader = playerHouseRealm.GetCurrentHead();
                for(int i=0; i<currentReign.LeaderList.Count; i++)
                {
                    if (currentReign.LeaderList[i].Leader == currentLeader)
                    {
                        //the leader is in the reign
                        leaderReign = currentReign.LeaderList[i];
                        break;
                    }
                }
                if (leaderReign == null)
                {
                    //new character
                    leaderReign = new ReignLeader(currentLeader);
                    currentReign.LeaderList.Add(leaderReign);
                }
            }

            return leaderReign;
        }

        /// <summary>
        /// Makes the player character aware of every recorded leader in every reign, then scores
        /// the awards.
        /// </summary>
        private void PrepForUpdate()
        {
            foreach (var reign in ReignList)
            {
                foreach (var leader in reign.LeaderList)
                {
                    VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, leader.Leader);
                }
            }

            GiveAwards();
        }

        /// <summary>
        /// For each award, the highest-scoring leader across all reigns receives it. maxScore
        /// starts at 0, so a leader needs a strictly positive score, and if no leader is above 0
        /// the award goes to nobody.
        /// </summary>
        private void GiveAwards()
        {
            var tieList = new List<ReignLeader>();
            for (int i = 0; i < AwardList.Count; i++)
            {
                var award = AwardList[i];

                var maxScore = 0f;
                tieList.Clear();
                for (int j = 0; j < ReignList.Count; j++)
                {
                    var reign = ReignList[j];
                    for (int k = 0; k < reign.LeaderList.Count; k++)
                    {
                        var leader = reign.LeaderList[k];

                        // The comparison is strict, so a later leader whose score only equals the
                        // current maximum is not added, and tieList holds at most one leader per
                        // award.
                        if (award.GetScore(leader) > maxScore)
                        {
                            maxScore = award.GetScore(leader);
                            tieList.Clear();
                            tieList.Add(leader);
                        }
                    }
                }

                for (int x = 0; x < tieList.Count; x++)
                {
                    var reignLeader = tieList[x];
                    // AwardList stays null until a leader's first award, so it is created here on
                    // demand.
                    if (reignLeader.AwardList == null)
                        reignLeader.AwardList = new List<Award>();
                    reignLeader.AwardList.Add(award);
                }
            }
        }

        /// <summary>
        /// Opens the victory event with the player house, elapsed years, number of legal reigns and
        /// the reigns themselves, then closes it as a two-choice decision: end the game or keep
        /// playing.
        /// </summary>
        private void VictoryUpdateDecision()
        {
            var eventUpdate = Game.Events.OpenUpdate("General.VictoryUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(Game.PlayerCharacter.Location, null);
            eventUpdate.AddRelatedCharacter(Game.PlayerCharacter, MinimumImportance.Lowest);
            eventUpdate.SetParameter("PlayerHouse", Game.PlayerHouse);
            // Ticks since StartTime, converted to years and truncated to a whole number by the int
            // cast.
            eventUpdate.SetParameter("NumYear", (int) TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - StartTime.Tick));
            eventUpdate.SetParameter("NumLegal", ReignList.Count);
            // The live ReignList is passed here, while the defeat path passes a copy.
            eventUpdate.SetParameter("Reigns", ReignList);

            var decision = new Decision(Game.PlayerCharacter, DecisionWeightsList, null);
            decision.AddChoice(new DecisionChoice(Game, "Victory.EndGameChoice", EndGame, null));
            decision.AddChoice(new DecisionChoice(Game, "Victory.ContinuePlayingChoice", ContinuePlaying, null));

            Game.Events.CloseAsDecision(eventUpdate, decision);
        }

        private void DefeatUpdateDecision()
        {
            var eventUpdate = Game.Events.OpenUpdate("General.DefeatUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(Game.PlayerCharacter.Location, null);
            eventUpdate.AddRelatedCharacter(Game.PlayerCharacter, MinimumImportance.Lowest);
            eventUpdate.SetParameter("PlayerHouse", Game.PlayerHouse);
            eventUpdate.SetParameter("NumYear",
                (int) TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - StartTime.Tick));
            eventUpdate.SetParameter("NumLegal", ReignList.Count);
            // A copy, because ShowDefeat clears ReignList right after this method returns.
            eventUpdate.SetParameter("Reigns", new List<Reign>(ReignList));

            var decision = new Decision(Game.PlayerCharacter, DecisionWeightsList, null);
            decision.AddChoice(new DecisionChoice(Game, "Defeat.EndGameChoice", EndGame, null));
            decision.AddChoice(new DecisionChoice(Game, "Defeat.ContinuePlayingChoice", ContinuePlayingAsAnotherLeader,
                null));

            Game.Events.CloseAsDecision(eventUpdate, decision);
        }

        /// <summary>
        /// Marks the game as no longer winnable, which stops PostTickEvent's tracking, before
        /// ending it.
        /// </summary>
        private void EndGame()
        {
            Game.IsNoLongerWinnable = true;
            Game.EndGame();
        }

        private void ContinuePlaying()
        {
            Game.IsNoLongerWinnable = true;
        }

        /// <summary>
        /// Follows the defeat with a second decision that offers every known character who is
        /// current and a leader, nearest first by step distance from the player's location, each
        /// choice weighted 1.
        /// </summary>
        private void ContinuePlayingAsAnotherLeader()
        {
            Game.IsNoLongerWinnable = true;

            var eventUpdate = Game.Events.OpenUpdate("General.Defeat.ChooseNewLeaderUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(Game.PlayerCharacter.Location, null);
            var decision = new Decision(Game.PlayerCharacter, null, null);

            foreach (var knownCharacter in Game.PlayerCharacter.KnownCharacterList.OrderBy(c=>c.Location.GetStepDistance(Game.PlayerCharacter.Location)))
            {
                if (knownCharacter.IsCurrent() && knownCharacter.IsLeader())
                {
                    // Picking a choice hands the player that character's house through
                    // ContinuePlayingAs; the character is also passed to the text as the Leader
                    // parameter.
                    decision.AddChoice(new DecisionChoice(Game, "Defeat.ChooseNewLeaderSpecificChoice", () => ContinuePlayingAs(knownCharacter),
                        new DecisionChoice.Config()
                        {
                            RelatedCharacter = knownCharacter,
                            ParameterDictionary = new Dictionary<string, object>()
                            {
                                {"Leader", knownCharacter}
                            },
                            WeightCalculation = new ConstantValue(1)
                        }));
                }
            }

            Game.Events.CloseAsDecision(eventUpdate, decision);
        }

        private void ContinuePlayingAs(Character knownCharacter)
        {
            CoreDom.PlayerManagement.SetPlayerHouse(knownCharacter.House);
        }

        /// <summary>
        /// Statistics for one character who headed the player house during a reign, kept as running
        /// sums and turned into averages only when displayed.
        /// </summary>
        class ReignLeader : IPersistable, ITextAppendable
        {
            [PersistableProperty]
            private IEnumerable<Award> AwardPersistence
            {
                get { return AwardList; }
                set
                {
                    AwardList = new List<Award>(value);
                }
            }

            /// <summary>
            /// Null until GiveAwards assigns the first award; both GiveAwards and AppendTo check
            /// for that.
            /// </summary>
            public List<Award> AwardList;

            [PersistableField]
            public Character Leader;

            [PersistableField]
            public int PostTicksAsLeader;

            [PersistableField]
            public int GainedSystems;
            [PersistableField]
            public float SumGeneralOpinion;

            [PersistableField]
            public float SumHappiness;

            [PersistableField]
            public int PostTicksIll;

            [PersistableField]
            public int UsedAP;

            public ReignLeader(Character leader)
            {
                Leader = leader;
            }

            void ITextAppendable.AppendTo(LazyText text, TextContext context)
            {
                // Renders the leader's name, a [Stats] tooltip and any awards in parentheses, each
                // award coloured negative, positive or neutral by the sign of its Value.
                text.Append(Leader, " - ").AppendWithTooltipText("[Stats]", BuildStatsTooltipText());
                if (AwardList != null && AwardList.Count > 0)
                {
                    text.Append(" (");
                    for (int j = 0; j < AwardList.Count; j++)
                    {
                        if (j>0)
                            text.Append(", ");
                        if(AwardList[j].Value < 0)
                            text.AppendNegative(AwardList[j].Name);
                        else if(AwardList[j].Value > 0)
                            text.AppendPositive(AwardList[j].Name);
                        else
                            text.AppendNeutral(AwardList[j].Name);
                    }
                    text.Append(")");
                }
            }

            /// <summary>
            /// Averages divide by PostTicksAsLeader floored at 1, so a leader with no ticks shows
            /// the raw sums. Happiness and opinion are scaled by 100, so 12 summed over 20 ticks
            /// shows 60. AP per turn uses integer division, so 25 AP over 10 ticks shows 2.
            /// </summary>
            private LazyText BuildStatsTooltipText()
            {
                return LazyText.Get().Append("Stats for ", Leader)
                    .Append(Environment.NewLine, "Years as Leader: ")
                    .AppendNeutral(TimeDom.TicksToYears(PostTicksAsLeader), 1)
                    .Append(Environment.NewLine, "Gained Systems: ")
                    .AppendColorCoded(GainedSystems)
                    .Append(Environment.NewLine, "Average Happiness: ")
                    .AppendColorCoded((SumHappiness / Math.Max(1, PostTicksAsLeader))*100, 0)
                    .Append(Environment.NewLine, "Average General Opinion: ")
                    .AppendColorCoded((SumGeneralOpinion / Math.Max(1, PostTicksAsLeader))*100, 0)
                    .Append(Environment.NewLine, "Turns Spent Ill: ")
                    .AppendNeutral(PostTicksIll)
                    .Append(Environment.NewLine, "Total AP Used: ")
                    .AppendNeutral(UsedAP).Append(" (").AppendNeutral(UsedAP / Math.Max(1, PostTicksAsLeader))
                    .Append(" per turn)");
            }
        }

        /// <summary>
        /// One legal head of the player house, together with everyone who actually led under that
        /// head.
        /// </summary>
        class Reign : IPersistable, ITextAppendable
        {
            [PersistableProperty]
            private IEnumerable<ReignLeader> LeaderPersistence
            {
                get { return LeaderList; }
                set
                {
                    LeaderList = new List<ReignLeader>(value);
                }
            }

            public List<ReignLeader> LeaderList;

            [PersistableField]
            public Character LegalLeader;

            /// <summary>
            /// The constructor puts the legal head first in LeaderList, the entry AppendTo prints
            /// as the headline.
            /// </summary>
            public Reign(Character legalLeader)
            {
                LegalLeader = legalLeader;
                LeaderList = new List<ReignLeader>();
                LeaderList.Add(new ReignLeader(LegalLeader));
            }

            void ITextAppendable.AppendTo(LazyText text, TextContext context)
            {
                // The first leader prints as the main line; later leaders follow indented, each on
                // its own line.
                text.Append(LeaderList[0]);
                for (int i = 1; i < LeaderList.Count; i++)
                {
                    text.Append(Environment.NewLine, "    - ", LeaderList[i]);
                }
            }
        }

        /// <summary>
        /// A named award with a display sign in Value and a scoring function; only Name and Value
        /// carry persistence attributes, GetScoreDelegate does not.
        /// </summary>
        class Award : IPersistable
        {

            [PersistableProperty]
            public int Value { get; private set; }

            [PersistableProperty]
            public string Name { get; private set; }

            private Func<ReignLeader, float> GetScoreDelegate;

            public Award(string name, int value, Func<ReignLeader, float> getScoreDelegate)
            {
                Name = name;
                Value = value;
                GetScoreDelegate = getScoreDelegate;
            }

            /// <summary>
            /// Higher is better; GiveAwards compares these scores across all leaders of all reigns.
            /// </summary>
            public float GetScore(ReignLeader reign)
            {
                return GetScoreDelegate.Invoke(reign);
            }
        }
    }
}
