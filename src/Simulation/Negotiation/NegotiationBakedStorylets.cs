/*
 * Carries out the outcomes of negotiations: the player's accept-or-refuse decision on a trade,
 * accepting or refusing requests and trades, and issuing, accepting and refusing demands backed by
 * threats. Each outcome that is shown opens an event update, fills in its location, related
 * characters and parameters, and lets the negotiables add their own content. It then marks the
 * negotiables accepted or refused before closing the update. When a negotiable's ShowRefusedUpdate
 * is false, the refusal still happens, but no update is opened. Sibling domains are looked up once
 * in the constructor, and NegotiationDom builds this class in its own Awake.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    /// <summary>
    /// Class to contain the content of various storylets I've decided to manually implement rather than
    /// writing a baked storylet for. These aren't automatically evaluated during simulations, but the method
    /// is explicitly invoked.
    /// </summary>
    internal class NegotiationBakedStorylets
    {
        /// <summary>
        /// Handles the player's side of responses. It is built here with the same Game so that
        /// NegotiationDom can reach it through BakedStorylets.
        /// </summary>
        public readonly PlayerResponse PlayerResponse;

        private readonly Game Game;
        private readonly NegotiationDom NegotiationDom;
        private readonly MoralityDom MoralityDom;
        private readonly EmotionDom EmotionDom;

        /// <summary>
        /// Sibling domains are cached here, so the Game's domain registry must already hold
        /// NegotiationDom, MoralityDom and EmotionDom when this runs.
        /// </summary>
        public NegotiationBakedStorylets(Game game)
        {
            Game = game;
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();

            PlayerResponse = new PlayerResponse(Game);
        }

        internal void PlayerAcceptOrRefuseTrade(Character responder, Negotiable request, Negotiable response)
        {
            // The consequences and the moral act list are pooled and disposed at the end of the
            // block, after the decision has been handed to the event system.
            using (var requestConsequence = NegotiableConsequence.Get(request))
            using (var responseConsequence = NegotiableConsequence.Get(response))
            using (var moralActList = PooledList<MoralAct>.Get())
            {
                // The key depends on who is giving: when the request's actor is the player, the
                // player is accepting an offer of their own to trade; otherwise they are granting
                // the other side's request.
                var update = Game.Events.OpenUpdate(ReferenceEquals(request.Actor, Game.PlayerCharacter) ? "Negotiation.AcceptOfferTradeDecisionUpdate" : "Negotiation.AcceptRequestTradeDecisionUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);

                update.SetLocation(responder.Location);
                update.AddRelatedCharacter(responder, "Responder");
                update.SetParameter("Request", request);
                update.SetParameter("Response", response);
                update.SetParameter("RequestConsequence", requestConsequence);
                update.SetParameter("ResponseConsequence", responseConsequence);
                // Debug data is built as a counter-response, with the player as the one responding
                // to the responder.
                update.SetParameter("DebugFactors", NegotiationDom.Visualizer.GetDebugDataToChoiceDescription(Game.PlayerCharacter, responder, request, response, ResponseType.Counter));

                var decision = new Decision(Game.PlayerCharacter);
                // The accept choice shows the moral outcomes of carrying out both halves of the
                // trade, so both negotiables add into the same list.
                request.AppendAcceptMoralActs(Game.PlayerCharacter, moralActList);
                response.AppendAcceptMoralActs(Game.PlayerCharacter, moralActList);

                // Only the accept choice gets the update's parameter dictionary, so only its text
                // can refer to Request, Response and their consequences.
                decision.AddChoice(new DecisionChoice(Game, "Negotiation.AcceptTradeChoice",
                        () => AcceptTrade(Game.PlayerCharacter, responder, request, response),
                        new DecisionChoice.Config
                        {
                            ParameterDictionary = update.GetParameterDictionary(),
                            MoralActOutcomeList = MoralityDom.GetOutcomes(moralActList)
                        })
                    );

                // The list is shared between both choices, so it must be cleared here. Otherwise
                // the refuse choice would also count the accept acts.
                moralActList.Clear();
                // Refusing is judged only by the request's refuse acts. The response adds none.
                request.AppendRefuseMoralActs(Game.PlayerCharacter, moralActList);

                decision.AddChoice(new DecisionChoice(Game, "Negotiation.RefuseTradeChoice",
                        () => RefuseTrade(Game.PlayerCharacter, responder, request, response),
                        new DecisionChoice.Config
                        {
                            MoralActOutcomeList = MoralityDom.GetOutcomes(moralActList),
                        })
                    );

                moralActList.Clear();

                // This closes the update as a player decision. The chosen lambda later runs
                // AcceptTrade or RefuseTrade with the player as requester.
                Game.Events.CloseAsDecision(update, decision);
            }
        }

        /// <summary>Assumes that every single thing responder or requester wanted to do had to do with getting each other to do something.
        /// Not particularly well designed for weird future cases.</summary>
        public void AcceptRequest(Character requester, Character responder, Negotiable request)
        {
            // A one-sided request is granted as a gift. No event update is opened.
            request.Accepted(GiveContext.Gift);
        }

        public void RefuseRequest(Character requester, Character responder, Negotiable request)
        {
            // Refused is called exactly once on either branch. When an update is shown, it runs
            // before CloseUpdate, so the refusal's effects land while the update is open.
            if (request.ShowRefusedUpdate)
            {
                var update = Game.Events.OpenUpdate(ReferenceEquals(request.Actor, requester) ? "Negotiation.RefuseOfferUpdate" : "Negotiation.RefuseRequestUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
                update.SetLocation(requester.Location);
                update.AddRelatedCharacter(responder, "Responder");
                update.AddRelatedCharacter(requester, "Requester");
                update.SetParameter("Request", request);
                request.ExtendRefused(update);

                // The trade view is added only when the player made the request, showing the
                // responder as the other party.
                if (requester.IsPlayerCharacter())
                    NegotiationDom.Visualizer.AddTradeVisualization(update, request, null, responder);

                ApplyStandardRefusedEmotion(update, requester, responder, request);

                // Only refusing a favour request is treated as a moral act against the requester.
                if (request.NegotiableType == NegotiableType.FavourRequest)
                    MoralityDom.TriggerMoralAct(update, NegotiationDom.RefuseFavourRequestCrime.GetMoralAct(requester, responder, request));

                request.Refused();
                Game.Events.CloseUpdate(update);
            }
            else
                request.Refused();
        }

        public void AcceptTrade(Character requester, Character responder, Negotiable request, Negotiable response)
        {
            var update = Game.Events.OpenUpdate(ReferenceEquals(request.Actor, requester) ? "Negotiation.AcceptOfferTradeUpdate" : "Negotiation.AcceptRequestTradeUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
            update.SetLocation(requester.Location);
            // Each character's minimum importance is the larger of its visibility as actor in one
            // negotiable and as target in the other. For example, a request ActorVisibility of 1
            // and a response TargetVisibility of 3 give the requester 3.
            update.AddRelatedCharacter(requester, (Evaluator.MinimumImportance)Math.Max((int)request.ActorVisibility, (int)response.TargetVisibility), "Requester");
            update.AddRelatedCharacter(responder, (Evaluator.MinimumImportance)Math.Max((int)response.ActorVisibility, (int)request.TargetVisibility), "Responder");
            update.SetParameter("Request", request);
            update.SetParameter("Response", response);
            request.ExtendAccepted(update);
            response.ExtendAccepted(update);

            // The visualization names whichever party is not the player. When neither party is the
            // player, no visualization is added.
            if (responder.IsPlayerCharacter() && !requester.IsPlayerCharacter())
                NegotiationDom.Visualizer.AddTradeVisualization(update, request, response, requester);
            else if (requester.IsPlayerCharacter())
                NegotiationDom.Visualizer.AddTradeVisualization(update, request, response, responder);


            // Both halves are accepted as a trade while the update is still open.
            request.Accepted(GiveContext.Trade);
            response.Accepted(GiveContext.Trade);

            Game.Events.CloseUpdate(update);
        }

        public void RefuseTrade(Character requester, Character responder, Negotiable request, Negotiable response)
        {
            if (request.ShowRefusedUpdate)
            {
                var update = Game.Events.OpenUpdate(ReferenceEquals(request.Actor, requester) ? "Negotiation.RefuseOfferTradeUpdate" : "Negotiation.RefuseRequestTradeUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
                update.SetLocation(requester.Location);
                update.AddRelatedCharacter(requester, "Requester");
                update.AddRelatedCharacter(responder, "Responder");
                update.SetParameter("Request", request);
                update.SetParameter("Response", response);
                request.ExtendRefused(update);

                // The view is added only when the player is not the requester, showing the
                // requester as the other party.
                if (!requester.IsPlayerCharacter())
                    NegotiationDom.Visualizer.AddTradeVisualization(update, request, response, requester);

                ApplyStandardRefusedEmotion(update, requester, responder, request);

                // Only the request is marked refused. The response is passed to the update as a
                // parameter only.
                request.Refused();
                Game.Events.CloseUpdate(update);
            }
            else
                request.Refused();
        }

        public void DemandToAI(Character requester, Character responder, Negotiable request, Negotiable threat)
        {
            using (var moralActList = PooledList<MoralAct>.Get())
            using (var responseConsequence = NegotiableConsequence.Get(request))
            using (var requestConsequence = NegotiableConsequence.Get(request))
            {
                // The demand event is placed at the requester's location and uses the threat's
                // visibilities, because the threat decides how widely the demand is seen.
                var update = Game.Events.OpenUpdate("Negotiation.DemandUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
                update.SetLocation(requester.Location);
                update.AddRelatedCharacter(requester, threat.ActorVisibility, "Requester");
                update.AddRelatedCharacter(responder, threat.TargetVisibility, "Responder");
                update.SetParameter("Request", request);
                update.SetParameter("Threat", threat);
                // A threat that is not public hides the whole demand event.
                update.IsHidden = !threat.IsPublicThreat;
                // The threat adds its own content to the update before it is closed.
                threat.MakeThreat(update);

                Game.Events.CloseUpdate(update);
            }
        }

        public void AcceptDemand(Character requester, Character responder, Negotiable demand, Negotiable threat)
        {
            // A yielded demand is accepted in the Forced context, which sets it apart from gifts
            // and trades.
            demand.Accepted(GiveContext.Forced);
            // The threat is refused here because the negotiation has concluded.
            threat.Refused();
        }

        public void RefuseDemand(Character requester, Character responder, Negotiable demand, Negotiable threat)
        {
            if (demand.ShowRefusedUpdate)
            {
                var update = Game.Events.OpenUpdate("Negotiation.RefusedDemandUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
                // Unlike the other refusals, this event is placed at the responder's location.
                update.SetLocation(responder.Location);
                update.AddRelatedCharacter(responder, "Responder");
                update.AddRelatedCharacter(requester, "Requester");
                update.SetParameter("Request", demand);
                demand.Refused();
                Game.Events.CloseUpdate(update);
            }
            else
                demand.Refused();
            // The threat is carried out after the refusal on both branches, even when no refusal
            // update was shown.
            threat.DoThreat();
        }

        /// <summary>
        /// Does nothing when update is null. Otherwise the requester gets a refusal emotion with
        /// the responder held solely responsible. The emotion key is the offer variant when the
        /// requester was the one giving.
        /// </summary>
        public void ApplyStandardRefusedEmotion(EventUpdate update, Character requester, Character responder, Negotiable request)
        {
            if (update != null)
            {
                update.SetParameter("RequestInEmotion", request);
                EmotionDom.AddEventEmotion(update, ReferenceEquals(request.Actor, requester) ? "Negotiation.OfferRefusedEmotion" : "Negotiation.RequestRefusedEmotion", requester, ResponsibleParty.Solely(responder));
            }
        }
    }
}
