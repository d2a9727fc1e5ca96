/*
 * Represents one war between an attacking and a defending faction, possibly under a parent war,
 * and persists its ticks, last action time, moral act, grievance, championed claim and the systems
 * each side gained. Callers record progress through ActionOccurred, PeaceOffered and
 * TrackGainedSystem, swap a side with ReplaceFaction and drop a lost claim with ValidateClaim. The
 * public End first removes the war from both factions inside an event update, then scores gains
 * and queues celebration gatherings. After loading, Initialize restores the game and domain
 * references, which are not persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
    class War : IPersistable, IInitializable
    {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(War));
        private Game Game;
        private ClaimsDom ClaimsDom;
        private WarDom WarsDom;
        private GatheringsDom GatheringsDom;

        /// <summary>
        /// These backing lists are exposed read-only through the public properties and persisted
        /// through the private _Persistence properties, whose setters copy a loaded sequence into a
        /// new XList.
        /// </summary>
        private XList<StarSystem> _AttackerGainedList = new XList<StarSystem>();
        private XList<StarSystem> _DefenderGainedList = new XList<StarSystem>();

        public enum EndCelebration
        {
            Major,
            MajorIfMostGains,
            Minor,
            MinorIfMostGains,
            None
        }

        [PersistableProperty]
        public int StartedTick { get; private set; }
        [PersistableProperty]
        public int LastPeaceOfferTick { get; private set; }
        [PersistableProperty]
        internal WorldTime LastActionTime { get; private set; }

        [PersistableProperty]
        internal MoralActOutcome AttackerMoralAct { get; private set; }
        [PersistableProperty]
        internal SocialDebt DefenderGrievance { get; private set; }
        [PersistableProperty]
        public Faction AttackingFaction { get; private set; }
        [PersistableProperty]
        public Faction DefendingFaction { get; private set; }

        /// <summary>
        /// A war is enabled only while its attacker is alive and the attacker's FactionWars still
        /// lists it as an explicit war.
        /// </summary>
        public bool IsEnabled => this.AttackingFaction.IsAlive() && this.AttackingFaction.Get<FactionWars>().ExplicitWars.Contains(this);


        [PersistableProperty]
        public Claim ChampionedClaim { get; private set; }

        [PersistableProperty]
        public War ParentWar { get; private set; }

        /// <summary>
        /// True when there is a parent war.
        /// </summary>
        public bool IsSubsidiary => this.ParentWar != null;

        public IList<StarSystem> AttackerGainedList => _AttackerGainedList.AsReadOnlyReuse();
        public IList<StarSystem> DefenderGainedList => _DefenderGainedList.AsReadOnlyReuse();

        [PersistableProperty]
        private IEnumerable<StarSystem> AttackerGainedList_Persistence { get { return _AttackerGainedList; } set { _AttackerGainedList = new XList<StarSystem>(value); } }
        [PersistableProperty]
        private IEnumerable<StarSystem> DefenderGainedList_Persistence { get { return _DefenderGainedList; } set { _DefenderGainedList = new XList<StarSystem>(value); } }

        internal War(Game game, War parentWar, Faction attackingFaction, Faction defendingFaction, MoralActOutcome attackerMoralAct, SocialDebt defenderGrievance, Claim championedClaim)
        {
            this.Game = game;
            this.ParentWar = parentWar;
            this.AttackerMoralAct = attackerMoralAct;
            this.DefenderGrievance = defenderGrievance;
            this.AttackingFaction = attackingFaction;
            this.DefendingFaction = defendingFaction;
            this.ChampionedClaim = championedClaim;
            this.StartedTick = this.Game.Galaxy.CurrentTime.Tick;
            // The last peace offer is set ten ticks before the start, so a new war behaves as if
            // an offer had been made ten ticks earlier.
            this.LastPeaceOfferTick = this.Game.Galaxy.CurrentTime.Tick - 10;
            this.LastActionTime = this.Game.Galaxy.CurrentTime;
            this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
            this.WarsDom = this.Game.Domains.Get<WarDom>();
            this.GatheringsDom = this.Game.Domains.Get<GatheringsDom>();
        }

        public void Initialize(Game game)
        {
            // The game and domain references are not persistable properties, so they are set again
            // here, and the gained lists are recreated only if loading left them null.
            this.Game = game;
            this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
            this.WarsDom = this.Game.Domains.Get<WarDom>();
            this.GatheringsDom = this.Game.Domains.Get<GatheringsDom>();

            if (this._AttackerGainedList == null)
            {
                this._AttackerGainedList = new XList<StarSystem>();
            }
            if (this._DefenderGainedList == null)
            {
                this._DefenderGainedList = new XList<StarSystem>();
            }
        }

        public Faction GetOpposingFaction(Faction faction)
        {
            // Each side maps to the other side. Any other faction is matched through its master
            // faction, so a vassal of the attacker gets the defender. A faction that is neither a
            // side nor a vassal of one raises ArgumentException.
            if (faction == this.AttackingFaction)
            {
                return this.DefendingFaction;
            }
            else if (faction == this.DefendingFaction)
            {
                return this.AttackingFaction;
            }
            else
            {
                var masterFaction = faction.GetMasterFaction();
                if (masterFaction == this.AttackingFaction)
                {
                    return this.DefendingFaction;
                }
                else if (masterFaction == this.DefendingFaction)
                {
                    return this.AttackingFaction;
                }
                else
                {
                    throw new ArgumentException("faction");
                }
            }
        }

        public void ActionOccurred()
        {
            this.LastActionTime = this.Game.Galaxy.CurrentTime;
        }

        public void PeaceOffered()
        {
            this.LastPeaceOfferTick = this.Game.Galaxy.CurrentTime.Tick;
        }

        public override string ToString()
        {
            return "{" + this.AttackingFaction + "} -> {" + this.DefendingFaction + "}";
        }

        /// <summary>
        /// Shifts the recorded start tick; a negative delta makes the war look as if it started
        /// earlier.
        /// </summary>
        public void ModifyStartedTickDebug(int delta)
        {
            this.StartedTick += delta;
        }

        public void ReplaceFaction(Faction faction, Faction replacingFaction)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Replacing " + faction + " with " + replacingFaction + " in the war against " + this.GetOpposingFaction(faction));
            }
            // Only the attacker is matched explicitly, and any other faction passed in replaces
            // the defender. The war then moves from the old faction's FactionWars to the new one's
            // and counts as a fresh action.
            if (faction == this.AttackingFaction)
            {
                this.AttackingFaction = replacingFaction;
            }
            else
            {
                this.DefendingFaction = replacingFaction;
            }
            faction.Get<FactionWars>().RemoveWar(this);
            replacingFaction.Get<FactionWars>().AddWar(this);
            this.ActionOccurred();
        }

        public void End(Faction definedWinner = null, EndCelebration winnerCelebration = EndCelebration.None, EndCelebration loserCelebration = EndCelebration.None)
        {
            // The private End runs first and takes the war out of both factions. Celebrations are
            // worked out afterwards, and only when at least one celebration type is not None.
            this.End();

            Log.Debug($"War between {this.AttackingFaction} and {this.DefendingFaction} ended (definedWinner={(definedWinner == null ? "NULL" : definedWinner.ToString())}, winnerCelebration={winnerCelebration}, loserCelebration={loserCelebration})");

            if (winnerCelebration != EndCelebration.None || loserCelebration != EndCelebration.None)
            {
                Faction mostGains = null;
                int attackerGains = 0;
                int defenderGains = 0;
                // A gained system counts only if the side that gained it still owns it. Example:
                // the attacker gained 3 and still holds 2, and the defender gained and holds 1, so
                // attackerGains is 2, mostGains is the attacker and gainDelta is 1.
                for (int i = 0; i < this._AttackerGainedList.Count; ++i)
                {
                    if (this._AttackerGainedList[i].Faction == this.AttackingFaction)
                    {
                        attackerGains++;
                    }
                }
                for (int i = 0; i < this._DefenderGainedList.Count; ++i)
                {
                    if (this._DefenderGainedList[i].Faction == this.DefendingFaction)
                    {
                        defenderGains++;
                    }
                }
                if (attackerGains > defenderGains)
                {
                    mostGains = this.AttackingFaction;
                }
                else if (defenderGains > attackerGains)
                {
                    mostGains = this.DefendingFaction;
                }
                else
                {
                    // If the held gains are equal, the raw list lengths decide, and if those are
                    // equal too, mostGains stays null. gainDelta is always taken from the held
                    // counts.
                    if (this._AttackerGainedList.Count > this._DefenderGainedList.Count)
                    {
                        mostGains = this.AttackingFaction;
                    }
                    else if (this._DefenderGainedList.Count > this._AttackerGainedList.Count)
                    {
                        mostGains = this.DefendingFaction;
                    }
                }
                int gainDelta = Math.Abs(attackerGains - defenderGains);

                // A defined winner overrides the gains result, and the loser is celebrated before
                // the winner. With no winner either way, both sides get the loser celebration,
                // defender first.
                var actualWinner = (definedWinner == null ? mostGains : definedWinner);
                if (actualWinner != null)
                {
                    this.Celebrate(loserCelebration, mostGains, gainDelta, this.GetOpposingFaction(actualWinner));
                    this.Celebrate(winnerCelebration, mostGains, gainDelta, actualWinner);
                }
                else
                {
                    this.Celebrate(loserCelebration, mostGains, gainDelta, this.DefendingFaction);
                    this.Celebrate(loserCelebration, mostGains, gainDelta, this.AttackingFaction);
                }
            }
        }

        private void End()
        {
            // begin event
            var endWarUpdate = this.Game.Events.OpenUpdate("Politics.Wars.EndWarUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            // The update is placed at the attacker's capital, names both current leaders and
            // passes each side through GetLeagueIfMaster.
            endWarUpdate.SetLocation(this.AttackingFaction.CapitalSystem, null);
            endWarUpdate.AddRelatedCharacter(this.AttackingFaction.GetCurrentLeader(), MinimumImportance.Medium, null);
            endWarUpdate.AddRelatedCharacter(this.DefendingFaction.GetCurrentLeader(), MinimumImportance.Medium, null);
            endWarUpdate.SetParameter("AttackingEntity", this.AttackingFaction.GetLeagueIfMaster());
            endWarUpdate.SetParameter("DefendingEntity", this.DefendingFaction.GetLeagueIfMaster());

            // end the war
            this.AttackingFaction.Get<FactionWars>().RemoveWar(this);
            // Both factions drop the war between OpenUpdate and CloseUpdate, so the removal
            // happens inside the end-war update.
            this.DefendingFaction.Get<FactionWars>().RemoveWar(this);

            // end event
            this.Game.Events.CloseUpdate(endWarUpdate);
        }

        public void DisassociateClaim()
        {
            this.ChampionedClaim = null;
        }

        public void ValidateClaim()
        {
            // A claim without a ClaimantController is never dropped here. Otherwise the claim is
            // disassociated when its controller is dead, or when it can neither be achieved in
            // this war nor pressed. CanPress receives the defender's leader and the attacker's
            // leader, in that order.
            if (this.ChampionedClaim != null && this.ChampionedClaim.ClaimantController != null)
            {
                if (!this.ChampionedClaim.ClaimantController.IsAlive() ||
                    (!this.ChampionedClaim.CanAchieveInWar(this) && !this.ClaimsDom.Pressing.CanPress(this.ChampionedClaim, this.DefendingFaction.GetCurrentLeader(), this.AttackingFaction.GetCurrentLeader(), true, true)))
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Disassociating {" + this.ChampionedClaim + "} from {" + this + "}");
                    }
                    this.DisassociateClaim();
                }
            }
        }

        public void TrackGainedSystem(Faction faction, StarSystem starSystem)
        {
            // Each system is recorded at most once per side. A faction that is neither side is
            // ignored, so gains by vassals are not tracked here.
            if (faction == this.AttackingFaction)
            {
                if (!this._AttackerGainedList.Contains(starSystem))
                {
                    this._AttackerGainedList.Add(starSystem);
                }
            }
            else if (faction == this.DefendingFaction)
            {
                if (!this._DefenderGainedList.Contains(starSystem))
                {
                    this._DefenderGainedList.Add(starSystem);
                }
            }
        }

        private void Celebrate(EndCelebration celebrationType, Faction mostGains, int gainDelta, Faction faction)
        {
            // Null or disabled factions get nothing. Major gives a major gathering only when this
            // faction has the most gains by more than 1, and MajorIfMostGains only when it leads
            // by more than 2; otherwise both still queue a minor gathering. Example: a gainDelta
            // of 2 is major under Major and minor under MajorIfMostGains.
            if (faction != null && faction.IsEnabled)
            {
                Log.Debug($"Triggering celebration {celebrationType} for {faction} (mostGains={mostGains}, gainDelta={gainDelta})");

                if (celebrationType == EndCelebration.Major)
                {
                    this.Game.Events.QueueEvent(() => TriggerGathering(faction, mostGains == faction && gainDelta > 1));
                }
                else if (celebrationType == EndCelebration.MajorIfMostGains)
                {
                    this.Game.Events.QueueEvent(() => TriggerGathering(faction, mostGains == faction && gainDelta > 2));
                }
                else if (celebrationType == EndCelebration.Minor)
                {
                    this.Game.Events.QueueEvent(() => TriggerGathering(faction, false));
                }
                else if (celebrationType == EndCelebration.MinorIfMostGains && mostGains == faction)
                {
                    this.Game.Events.QueueEvent(() => TriggerGathering(faction, false));
                }
            }
        }

        private void TriggerGathering(Faction faction, bool isMajor)
        {
            // IsEnabled is checked again because the queued call runs later than Celebrate, when
            // the faction may no longer be enabled.
            if (faction.IsEnabled)
            {
                var house = faction.GetLeadingHouse();
                using (var occurredPeopleList = PooledList<Character>.Get(1))
                {
                    // The leading house's current head is the only person recorded as present.
                    // Both gathering kinds use the same EndWarOccasion script, with this faction
                    // and its opponent as parameters.
                    occurredPeopleList.Add(house.GetCurrentHead());
                    if (isMajor)
                    {
                        this.GatheringsDom.DoMajor(
                            house,
                            new ParamedKeyedScript(this.Game, "War.EndWarOccasion", faction, this.GetOpposingFaction(faction)),
                            GatheringsDom.ExpectedHousePattern.Vassals,
                            occurredPeopleList,
                            "EndWar");
                    }
                    else
                    {
                        this.GatheringsDom.DoMinor(
                            house,
                            new ParamedKeyedScript(this.Game, "War.EndWarOccasion", faction, this.GetOpposingFaction(faction)),
                            occurredPeopleList,
                            "EndWar");
                    }
                }
            }
        }
    }
}
