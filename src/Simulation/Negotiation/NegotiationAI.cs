/*
 * Runs one AI character's negotiation turn as a resumable scan over groups of possible
 * counterparties, one step per call, and turns analyzer verdicts into storylet outcomes.
 * ResetActing picks the actor and rewinds to the first group. Each ContinueActing call fills the
 * shared Responders list for the current group if it is empty, handles at most one responder from
 * the end of that list, and moves on when the list drains. NextResponderClass ends the scan after
 * the last group, or earlier when the actor's ID and tick count do not line up for the next group,
 * so later groups are visited less often.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    internal class NegotiationAI
    {
        private const bool IsTraceDebugEnabled = false;

        private static readonly ILog Log = LogManager.GetLogger(typeof(NegotiationAI));

        private static readonly int NumResponderClass = Enum.GetValues(typeof(ResponderClass)).Length;
        /// <summary>
        /// Visit period per responder class, indexed by class value: for a given actor, class k is
        /// reached on one tick in FreqByClass[k]. Every run starts at MasterAndEnemy, index 0, so
        /// its entry is never tested.
        /// </summary>
        private static readonly int[] FreqByClass = new[] { 1, 2, 4, 8, 16 };

        /// <summary>
        /// Handled in ascending value order; NextResponderClass relies on the values being
        /// consecutive and on OtherNonRuler being last.
        /// </summary>
        private enum ResponderClass
        {
            MasterAndEnemy = 0,
            Competitor = 1,
            Subject = 2,
            OtherRuler = 3,
            OtherNonRuler = 4
        }

        private enum State
        {
            Executing = 0,
            Finished = 1
        }

        private readonly Game Game;

        private readonly NegotiationDom NegotiationDom;
        private readonly CoreDom CoreDom;
        private readonly VisibilityDom VisibilityDom;

        /// <summary>
        /// Finished means this actor has nothing left to do until ResetActing is called again.
        /// </summary>
        private State CurrentState;
        /// <summary>
        /// Candidates for the current class only, consumed from the end, one per ContinueActing
        /// call. Entries are not de-duplicated, so a character added twice is negotiated with
        /// twice.
        /// </summary>
        private List<Character> Responders = new List<Character>();

        private Character Actor;
        /// <summary>
        /// The actor's tick count as read before ResetActing calls Tick; NextResponderClass
        /// compares it with Actor.ID.
        /// </summary>
        private int NumTicked;

        private ResponderClass CurrentResponderClass;

        public NegotiationAI(Game game)
        {
            this.Game = game;
            this.NegotiationDom = this.Game.Domains.Get<NegotiationDom>();
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
        }

        /// <summary>
        /// Must be called before the first ContinueActing for a character; it replaces the actor
        /// and discards any responders still queued from the previous one.
        /// </summary>
        public void ResetActing(Character character)
        {
            this.Actor = character;

            var ai = this.Actor.Get<CharacterNegotiation>();
            // Read before Tick, so this run's class schedule uses the count from before this call.
            this.NumTicked = ai.NumTicked;
            ai.Tick();

            this.CurrentResponderClass = ResponderClass.MasterAndEnemy;
            this.CurrentState = State.Executing;

            this.Responders.Clear();
        }

        /**
         * Returns 'true' if no more brains should be ticked this turn.
         * (showPlan is used for debugging purposes)
         */
        public bool ContinueActing(LazyText showPlan = null)
        {
            // Keeps filling and advancing until a class yields candidates or the run ends. A class
            // whose handler adds nothing is skipped within the same call rather than costing the
            // caller a turn.
            while (this.CurrentState != State.Finished && this.Responders.Count == 0)
            {
                if (this.CurrentResponderClass == ResponderClass.MasterAndEnemy)
                {
                    this.HandleMasterAndEnemyClass();
                }
                else if (this.CurrentResponderClass == ResponderClass.Competitor)
                {
                    this.HandleCompetitorClass();
                }
                else if (this.CurrentResponderClass == ResponderClass.Subject)
                {
                    this.HandleSubjectClass();
                }
                else if (this.CurrentResponderClass == ResponderClass.OtherRuler)
                {
                    this.HandleOtherRulerClass();
                }
                else if (this.CurrentResponderClass == ResponderClass.OtherNonRuler)
                {
                    this.HandleOtherNonRulerClass();
                }

                if (this.Responders.Count == 0)
                {
                    this.NextResponderClass();
                }
            }

            // Debug showing plan?
            if (this.CurrentState == State.Executing)
            {
                if (showPlan != null)
                {
                    // With showPlan set, the chosen deal is only described, not proposed, so
                    // nothing in the world changes.
                    this.FindAndShowTradeOrDemand(this.Actor, this.Responders[this.Responders.Count - 1], showPlan);
                }
                else
                {
                    // Real proposals are made inside Game.Events.ResolveEvent, against the last
                    // queued responder.
                    this.Game.Events.ResolveEvent(() => { this.FindAndMakeTradeOrDemand(this.Actor, this.Responders[this.Responders.Count - 1]); });
                }

                // Popping from the end keeps removal cheap. When the class empties, the next class
                // is chosen now, so the returned state already shows whether more work remains.
                this.Responders.RemoveAt(this.Responders.Count - 1);
                if (this.Responders.Count == 0)
                {
                    this.NextResponderClass();
                }
            }

            return this.CurrentState == State.Finished;
        }

        /// <summary>
        /// Writes the actor's whole plan as text by running the scan to completion in show mode. It
        /// still goes through ResetActing, so the actor's negotiation component is ticked as in a
        /// real turn.
        /// </summary>
        public void ShowDesiredList(Character character, LazyText text)
        {
            this.ResetActing(character);
            while (!this.ContinueActing(text));
        }

        /// <summary>
        /// Lets the analyzer choose both what to ask for and whether to attach a counter-request or
        /// a threat. If it finds nothing (request is null), nothing is proposed or logged.
        /// </summary>
        public void FindAndMakeTradeOrDemand(Character requester, Character responder, bool isTraceDebugEnabled = false)
        {
            Negotiable request, responseOrThreat;
            ResponseType responseType;
            ExpectedResponseOutcome outcome;
            this.NegotiationDom.Analyzer.FindTradeOrDemand(requester, responder, out request, out responseOrThreat, out responseType, out outcome, isTraceDebugEnabled);
            if (request != null)
            {
                Log.Debug(requester + " making trade/demand with " + responder +
                          " (request='" + request + "', responseOrThreat='" + (responseOrThreat == null ? "NULL" : responseOrThreat.ToString()) +
                          "', responseType=" + responseType + ", outcome=" + outcome + ")");

                this.MakeTradeOrDemand(requester, responder, request, responseOrThreat, responseType, outcome);
            }
        }

        /// <summary>
        /// Unlike FindAndMakeTradeOrDemand, the caller fixes the request; the analyzer only
        /// supplies the response or threat and the predicted result.
        /// </summary>
        public void RequestOrDemand(Character requester, Character responder, Negotiable request, bool isTraceDebugEnabled = false)
        {
            Negotiable responseOrThreat;
            ResponseType responseType;
            ExpectedResponseOutcome outcome;
            this.NegotiationDom.Analyzer.GetRequestOrDemand(requester, responder, request, out responseOrThreat, out responseType, out outcome, isTraceDebugEnabled);
            this.MakeTradeOrDemand(requester, responder, request, responseOrThreat, responseType, outcome);
        }

        /// <summary>
        /// A null threat marks a plain request or trade; any threat makes it a demand.
        /// </summary>
        public void Respond(Character requester, Character responder, Negotiable request, Negotiable threat)
        {
            if (threat == null)
            {
                this.RespondToRequest(requester, responder, request);
            }
            else
            {
                this.RespondToDemand(requester, responder, request, threat);
            }
        }

        /// <summary>
        /// Decides a trade the player offered. It weighs the requester's own accept and refuse
        /// values plus the player's, scaled by the relationship multiplier. Example: requester
        /// accept 3+1=4, player accept 2+2=4, multiplier 0.5 gives 4+2=6. Requester refuse 2+1=3,
        /// player refuse 3+3=6 gives 3+3=6. The tie is refused, because acceptance needs a strictly
        /// larger value.
        /// </summary>
        public void AcceptOrRefuseTradeWithPlayer(Character requester, Negotiable request, Negotiable response)
        {
            Character playerCharacter = this.Game.PlayerCharacter;
            float requesterToPlayerMultiplier = this.NegotiationDom.Analyzer.GetRelationshipMultiplier(requester, playerCharacter);

            float acceptValues = request.GetAcceptValue(playerCharacter) + response.GetAcceptValue(playerCharacter);
            float acceptValue = request.GetAcceptValue(requester) + response.GetAcceptValue(requester) + (acceptValues * requesterToPlayerMultiplier);
            float refuseValues = request.GetRefuseValue(playerCharacter) + response.GetRefuseValue(playerCharacter);
            float refuseValue = request.GetRefuseValue(requester) + response.GetRefuseValue(requester) + (refuseValues * requesterToPlayerMultiplier);

            // No one should ever need to randomly accept or refuse trades?
            if (acceptValue > refuseValue)
            {
                this.NegotiationDom.BakedStorylets.AcceptTrade(requester, playerCharacter, request, response);
            }
            else
            {
                this.NegotiationDom.BakedStorylets.RefuseTrade(requester, playerCharacter, request, response);
            }
        }

        /// <summary>
        /// Applies a decided proposal. After awareness is ensured and Proposed is called, a player
        /// responder is handed to the player-facing storylets to choose; for an AI responder the
        /// result is applied at once. Plain requests and demands follow responseType, while trades
        /// with a counter-request follow the expected outcome.
        /// </summary>
        private void MakeTradeOrDemand(Character requester, Character responder, Negotiable request, Negotiable responseOrThreat, ResponseType responseType, ExpectedResponseOutcome outcome)
        {
            // Since the 'responder' has been asked to make a trade or demand, they must be aware of 'requester'.
            this.VisibilityDom.EnsureAwarenessOf(responder, requester);

            request.Proposed();

            if (responder.IsPlayerCharacter())
            {
                this.NegotiationDom.Visualizer.DebugLogResult(requester, responder, request, responseOrThreat, responseType, outcome);

                if (request.NegotiableType == NegotiableType.FavourRequest)
                {
                    this.NegotiationDom.BakedStorylets.PlayerResponse.FavourRequestResponse(requester, request);
                }
                else if (responseOrThreat == null)
                {
                    this.NegotiationDom.BakedStorylets.PlayerResponse.TradeResponse(requester, request, true);
                }
                else
                {
                    if (responseOrThreat.NegotiableType == NegotiableType.Response)
                    {
                        // Handled exactly like the null case, so the analyzer's counter-request is
                        // not passed on and is disposed here.
                        responseOrThreat.Dispose();

                        this.NegotiationDom.BakedStorylets.PlayerResponse.TradeResponse(requester, request, true);
                    }
                    else
                    {
                        this.NegotiationDom.BakedStorylets.PlayerResponse.DemandResponse(requester, request, responseOrThreat);
                    }
                }
            }
            else
            {
                // Debug output is always written for a player responder, but for AI pairs only
                // when AI logging is on.
                if (this.Game.AI.IsLogging)
                {
                    this.NegotiationDom.Visualizer.DebugLogResult(requester, responder, request, responseOrThreat, responseType, outcome);
                }

                if (responseOrThreat == null)
                {
                    if (responseType == ResponseType.Accept)
                    {
                        this.NegotiationDom.BakedStorylets.AcceptRequest(requester, responder, request);

                        // The request is disposed only after an accepted plain request; on refusal
                        // it is left alone.
                        request.Dispose();
                    }
                    else
                    {
                        this.NegotiationDom.BakedStorylets.RefuseRequest(requester, responder, request);
                    }
                }
                else
                {
                    if (responseOrThreat.NegotiableType == NegotiableType.Response)
                    {
                        if (outcome == ExpectedResponseOutcome.Accept)
                        {
                            this.NegotiationDom.BakedStorylets.AcceptTrade(requester, responder, request, responseOrThreat);
                        }
                        else
                        {
                            this.NegotiationDom.BakedStorylets.RefuseTrade(requester, responder, request, responseOrThreat);
                        }
                    }
                    else
                    {
                        // DemandToAI runs before the verdict storylet, the same order as in
                        // RespondToDemand.
                        this.NegotiationDom.BakedStorylets.DemandToAI(requester, responder, request, responseOrThreat);

                        if (responseType == ResponseType.Accept)
                        {
                            this.NegotiationDom.BakedStorylets.AcceptDemand(requester, responder, request, responseOrThreat);
                        }
                        else
                        {
                            this.NegotiationDom.BakedStorylets.RefuseDemand(requester, responder, request, responseOrThreat);
                        }
                    }
                }
            }
        }

        private void FindAndShowTradeOrDemand(Character requester, Character responder, LazyText text, bool isTraceDebugEnabled = false)
        {
            Negotiable request, responseOrThreat;
            ResponseType responseType;
            ExpectedResponseOutcome outcome;
            this.NegotiationDom.Analyzer.FindTradeOrDemand(requester, responder, out request, out responseOrThreat, out responseType, out outcome, isTraceDebugEnabled);
            if (request != null)
            {
                Log.Debug(requester + " showing trade/demand with " + responder +
                          " (request='" + request + "', responseOrThreat='" + (responseOrThreat == null ? "NULL" : responseOrThreat.ToString()) +
                          "', responseType=" + responseType + ", outcome=" + outcome + ")");

                text.Append(Environment.NewLine, request.NegotiableType, " to ", responder, ": ", request);
                if (responseOrThreat == null)
                {
                    if (responseType == ResponseType.Accept)
                    {
                        text.Append(" (Will be Accepted)");
                    }
                    else
                    {
                        text.Append(" (Will be Refused)");
                    }
                }
                else
                {
                    if (responseOrThreat.NegotiableType == NegotiableType.Response)
                    {
                        text.Append(", expecting counter-request of ", responseOrThreat);
                        if (outcome == ExpectedResponseOutcome.Accept)
                        {
                            text.Append(" (I will Accept)");
                        }
                        else
                        {
                            text.Append(" (I will Refuse)");
                        }
                    }
                    else
                    {
                        text.Append(", on threat of ", responseOrThreat);
                        if (responseType == ResponseType.Accept)
                        {
                            text.Append(" (Will be Accepted)");
                        }
                        else
                        {
                            text.Append(" (Will be Refused)");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Answers a request sent to responder. Accept and Refuse settle it directly. Any other
        /// response type means responder counters with a trade. The requester's side of that trade
        /// is decided by the player if the requester is the player, and otherwise by the analyzer's
        /// expected outcome.
        /// </summary>
        private void RespondToRequest(Character requester, Character responder, Negotiable request)
        {
            Negotiable response;
            ResponseType responseType;
            ExpectedResponseOutcome outcome;
            this.NegotiationDom.Analyzer.GetResponse(requester, responder, request, out response, out responseType, out outcome);

            if (responseType == ResponseType.Accept)
            {
                this.NegotiationDom.BakedStorylets.AcceptRequest(requester, responder, request);

                request.Dispose();
            }
            else if (responseType == ResponseType.Refuse)
            {
                this.NegotiationDom.BakedStorylets.RefuseRequest(requester, responder, request);
            }
            else
            {
                // Which Response to actually use is determined here, by the 'responder'.
                if (requester.IsPlayerCharacter())
                {
                    this.NegotiationDom.BakedStorylets.PlayerAcceptOrRefuseTrade(responder, request, response);
                }
                else
                {
                    if (outcome == ExpectedResponseOutcome.Accept)
                    {
                        this.NegotiationDom.BakedStorylets.AcceptTrade(requester, responder, request, response);
                    }
                    else
                    {
                        this.NegotiationDom.BakedStorylets.RefuseTrade(requester, responder, request, response);
                    }
                }
            }
        }

        /// <summary>
        /// The demand storylet fires before the analyzer is asked, so it is shown whatever the
        /// verdict.
        /// </summary>
        private void RespondToDemand(Character requester, Character responder, Negotiable request, Negotiable threat)
        {
            this.NegotiationDom.BakedStorylets.DemandToAI(requester, responder, request, threat);

            ResponseType responseType;
            this.NegotiationDom.Analyzer.GetResponse(requester, responder, request, threat, out responseType);

            if (responseType == ResponseType.Accept)
            {
                this.NegotiationDom.BakedStorylets.AcceptDemand(requester, responder, request, threat);
            }
            else
            {
                this.NegotiationDom.BakedStorylets.RefuseDemand(requester, responder, request, threat);
            }
        }

        /// <summary>
        /// Adds the actor's master, if any. For a current faction leader only, it also adds the
        /// current leader of each faction the actor's faction is explicitly at war with.
        /// </summary>
        private void HandleMasterAndEnemyClass()
        {
            Character master = this.CoreDom.Traversal.GetMaster(this.Actor);
            if (master != null)
            {
                this.Responders.Add(master);
            }

            if (this.Actor.IsCurrent() && this.Actor.IsLeader())
            {
                FactionWars wars = this.Actor.GetFaction().Get<FactionWars>();
                if (wars != null)
                {
                    // The pooled list is returned by the using block; only the leaders copied into
                    // Responders outlive it.
                    using (PooledList<Faction> factions = PooledList<Faction>.Get())
                    {
                        wars.AppendFactionsExplictlyAtWarWith(factions);

                        for (int i = 0; i < factions.Count; ++i)
                        {
                            this.Responders.Add(factions[i].GetCurrentLeader());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Competitors depend on rank. A current leader gets known current leaders who are not the
        /// master, not at explicit war with the actor's faction, and not ones for which
        /// IsMaster(Actor, knownCharacter) holds; the master and enemies are reached in
        /// MasterAndEnemy instead. A current ruler who is not a leader gets the rulers of the
        /// faction's other systems, excluding home and capital. A current non-ruler gets the heads
        /// of other non-ruling houses in the home system.
        /// </summary>
        private void HandleCompetitorClass()
        {
            if (this.Actor.IsCurrent())
            {
                StarSystem homeSystem = this.Actor.House.HomeSystem;
                if (this.Actor.IsRuler())
                {
                    Faction faction = homeSystem.Faction;
                    if (this.Actor.IsLeader())
                    {
                        using (PooledList<Faction> warsList = faction.Get<FactionWars>().GetFactionsExplicitlyAtWarWith())
                        {
                            Character master = this.CoreDom.Traversal.GetMaster(this.Actor);

                            for (int i = 0; i < this.Actor.KnownCharacterList.Count; ++i)
                            {
                                Character knownCharacter = this.Actor.KnownCharacterList[i];
                                if (knownCharacter.IsCurrent() && knownCharacter.IsLeader() && knownCharacter != master &&
                                        !warsList.Contains(knownCharacter.GetFaction()) && !this.CoreDom.Traversal.IsMaster(this.Actor, knownCharacter))
                                {
                                    this.Responders.Add(knownCharacter);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < faction.SystemList.Count; ++i)
                        {
                            if (faction.SystemList[i] != homeSystem && faction.SystemList[i] != faction.CapitalSystem)
                            {
                                this.Responders.Add(faction.SystemList[i].GetCurrentRuler());
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < homeSystem.ResidentHouseList.Count; ++i)
                    {
                        House house = homeSystem.ResidentHouseList[i];
                        if (house != this.Actor.House && !house.IsRuling())
                        {
                            this.Responders.Add(house.GetCurrentHead());
                        }
                    }
                }
            }
            else
            {
                // A non-current actor treats living members of their house as competitors, apart
                // from the current head. The actor is removed as well, so the list never includes
                // the actor.
                MemoryHelper.AddFromList(this.Responders, this.Actor.House.LivingMemberList);

                this.Responders.Remove(this.Actor.House.GetCurrentHead());
                this.Responders.Remove(this.Actor);
            }
        }

        /// <summary>
        /// Only current actors have subjects; for anyone else the list stays empty and the class is
        /// skipped. A ruler adds vassal rulers when also a leader, then the heads of every other
        /// resident house in the home system. Every current actor then adds the living members of
        /// their own house, minus themselves.
        /// </summary>
        private void HandleSubjectClass()
        {
            if (this.Actor.IsCurrent())
            {
                if (this.Actor.IsRuler())
                {
                    if (this.Actor.IsLeader())
                    {
                        this.CoreDom.Traversal.AppendVassalRulers(this.Actor, this.Responders);
                    }

                    StarSystem homeSystem = this.Actor.House.HomeSystem;
                    for (int i = 0; i < homeSystem.ResidentHouseList.Count; ++i)
                    {
                        House house = homeSystem.ResidentHouseList[i];
                        if (house != this.Actor.House)
                        {
                            this.Responders.Add(house.GetCurrentHead());
                        }
                    }
                }

                MemoryHelper.AddFromList(this.Responders, this.Actor.House.LivingMemberList);

                // Removed after the member list is copied, so the actor's own entry from that list
                // is dropped.
                this.Responders.Remove(this.Actor);
            }
        }

        /// <summary>
        /// Adds known current rulers from other houses, narrowed by the actor's rank. A leader
        /// excludes anyone in a master or vassal relation with them, either way round. A ruler who
        /// is not a leader excludes rulers of the same faction. A current non-ruler excludes rulers
        /// whose home system is the actor's. A non-current actor applies no further filter.
        /// </summary>
        private void HandleOtherRulerClass()
        {
            if (this.Actor.IsCurrent())
            {
                StarSystem actorHomeSystem = this.Actor.House.HomeSystem;
                if (this.Actor.IsRuler())
                {
                    Faction faction = actorHomeSystem.Faction;
                    if (this.Actor.IsLeader())
                    {
                        for (int i = 0; i < this.Actor.KnownCharacterList.Count; ++i)
                        {
                            Character knownCharacter = this.Actor.KnownCharacterList[i];
                            if (knownCharacter.House != this.Actor.House && knownCharacter.IsCurrent() && knownCharacter.IsRuler() &&
                                    !this.CoreDom.Traversal.IsEitherMasterOfOther(this.Actor, knownCharacter))
                            {
                                this.Responders.Add(knownCharacter);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < this.Actor.KnownCharacterList.Count; ++i)
                        {
                            Character knownCharacter = this.Actor.KnownCharacterList[i];
                            if (knownCharacter.House != this.Actor.House && knownCharacter.GetFaction() != faction && knownCharacter.IsCurrent() && knownCharacter.IsRuler())
                            {
                                this.Responders.Add(knownCharacter);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.Actor.KnownCharacterList.Count; ++i)
                    {
                        Character knownCharacter = this.Actor.KnownCharacterList[i];
                        if (knownCharacter.House != this.Actor.House && knownCharacter.GetHomeSystem() != actorHomeSystem && knownCharacter.IsCurrent() && knownCharacter.IsRuler())
                        {
                            this.Responders.Add(knownCharacter);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.Actor.KnownCharacterList.Count; ++i)
                {
                    Character knownCharacter = this.Actor.KnownCharacterList[i];
                    if (knownCharacter.House != this.Actor.House && knownCharacter.IsCurrent() && knownCharacter.IsRuler())
                    {
                        this.Responders.Add(knownCharacter);
                    }
                }
            }
        }

        /// <summary>
        /// The complement of OtherRuler's base test: known characters from other houses who are
        /// either not current or not rulers, whatever the actor's rank.
        /// </summary>
        private void HandleOtherNonRulerClass()
        {
            for (int i = 0; i < this.Actor.KnownCharacterList.Count; ++i)
            {
                Character knownCharacter = this.Actor.KnownCharacterList[i];
                if (knownCharacter.House != this.Actor.House && (!knownCharacter.IsCurrent() || !knownCharacter.IsRuler()))
                {
                    this.Responders.Add(knownCharacter);
                }
            }
        }

        /// <summary>
        /// Ends the run after OtherNonRuler. Otherwise it steps to the next class and ends early
        /// unless Actor.ID and NumTicked agree modulo that class's period. Example: ID 7, NumTicked
        /// 3. Competitor: 7%2=1 and 3%2=1, continue. Subject: 7%4=3 and 3%4=3, continue.
        /// OtherRuler: 7%8=7 against 3, the run ends. Each period doubles, so passing one class
        /// implies the earlier checks passed too.
        /// </summary>
        private void NextResponderClass()
        {
            if (this.CurrentResponderClass == ResponderClass.OtherNonRuler)
            {
                this.CurrentState = State.Finished;
                return;
            }

            this.CurrentResponderClass += 1;
            if (this.Actor.ID % FreqByClass[(int)this.CurrentResponderClass] != this.NumTicked % FreqByClass[(int)this.CurrentResponderClass])
            {
                this.CurrentState = State.Finished;
            }
        }
    }
}
