/*
 * Handles the player character asking another character for something. It forecasts how the
 * responder will react and writes that forecast as rich text. It also turns a request into a
 * player decision offering a polite ask, an ask in repayment of favours, and one option for each
 * compatible threat. Predict and the Add*Choice methods use the same routes and gates, so the
 * forecast lines and the choice labels agree. A request is switched into favour form only around a
 * prediction or inside a chosen action, then switched back, so the shared Negotiable stays plain
 * for the next step.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation {
   internal class PlayerRequestOrDemand {
      private static readonly ILog Log = LogManager.GetLogger(typeof(PlayerRequestOrDemand));
      private readonly Game Game;
      private readonly NegotiationDom NegotiationDom;
      private readonly MoralityDom MoralityDom;

      public PlayerRequestOrDemand(Game game) {
         Game = game;
         NegotiationDom = Game.Domains.Get<NegotiationDom>();
         MoralityDom = Game.Domains.Get<MoralityDom>();
      }

      /// <summary>
      /// Writes up to three forecast lines (polite ask, favour repayment, threat) and returns the
      /// best chance overall. It returns Accept as soon as the polite or favour route accepts,
      /// Refuse only when every route refuses, and Uncertain otherwise. canOnlyNegotiateMoney only
      /// adds its note to a polite May Accept line.
      /// </summary>
      public ExpectedResponseOutcome Predict(Character responder, Negotiable request, LazyText text, bool canOnlyNegotiateMoney) {
         var base_result = NegotiationDom.Analyzer.PredictResponse(Game.PlayerCharacter, responder, request, 50, false);
         if (base_result == ExpectedResponseOutcome.Accept) {
            text.Append(" - <indent=4em><pv>Will Accept</pv> if you ask politely</indent>");
         } else if (base_result == ExpectedResponseOutcome.Refuse) {
            text.Append(" - <indent=4em><nv>Will Refuse</nv> if you ask politely</indent>");
         } else {
            text.Append(" - <indent=4em><v>May Accept</v> if you ask politely");
            if (canOnlyNegotiateMoney) {
               text.Append(". Note that while you have surprise, ", responder, " may only ask for money as compensation. You may find them more amenable if you ask them after you have lost the element of surprise.");
            }
            text.Append("</indent>");
         }

         // A polite ask that will be accepted needs no further routes, so no favour or threat
         // lines are written.
         if (base_result == ExpectedResponseOutcome.Accept) {
            return ExpectedResponseOutcome.Accept;
         }

         // If the request can be offered as a Favour Repayment

         var favour_result = ExpectedResponseOutcome.Refuse;
         // The favour route needs a plain request that may count as a favour, and enough callable
         // favours between the player and this responder to cover its strength. For example,
         // strength 3 with 2 callable leaves favour_result at Refuse and writes no favour line.
         if (request.NegotiableType == NegotiableType.Request
         && request.IsFavourIfOutrightAccept
         && MoralityDom.GetStrengthOfFavoursThatCanBeCalledInBy(Game.PlayerCharacter, responder) >= request.FavourStrength) {
            // The request is converted only for this prediction and restored before either return
            // below, because the caller's object is used again afterwards.
            request.RequestToFavourRequest();
            favour_result = NegotiationDom.Analyzer.PredictResponse(Game.PlayerCharacter, responder, request, 50, false);

            text.Append(Environment.NewLine);
            if (favour_result == ExpectedResponseOutcome.Accept) {
               text.Append(" - <indent=4em><pv>Will Accept</pv> if you make request in repayment of past favours</indent>");
            } else if (favour_result == ExpectedResponseOutcome.Refuse) {
               text.Append(" - <indent=4em><nv>Will Refuse</nv> if you make request in repayment of past favours</indent>");
            } else {
               text.Append(" - <indent=4em><v>May Accept</v> if you make request in repayment of past favours</indent>");
            }

            request.FavourRequestToRequest();
            if (favour_result == ExpectedResponseOutcome.Accept) {
               return ExpectedResponseOutcome.Accept;
            }
         }

         // If we have any threats that make the request compatible.
         var threat_result = ExpectedResponseOutcome.Refuse;
         using (var threat_list = NegotiationDom.Analyzer.GetThreats(Game.PlayerCharacter, responder)) {
            var has_compatible_threat = false;
            // A threat counts only when it and the request are compatible in both directions. The
            // best outcome seen is kept by enum order, and the scan stops as soon as any threat
            // gives Accept.
            for (int i = 0; i < threat_list.Count; i++) {
               if (request.IsCompatible(threat_list[i]) && threat_list[i].IsCompatible(request)) {
                  has_compatible_threat = true;
                  var prediction = PredictThreat(responder, request, threat_list[i]);
                  if (prediction > threat_result) threat_result = prediction;
                  if (threat_result == ExpectedResponseOutcome.Accept) break;
               }
            }

            // With no usable threat no threat line is written; a polite Refuse gives way to the
            // favour result, which stays Refuse when the favour route was not available.
            if (threat_list.Count == 0 || has_compatible_threat == false) return base_result == ExpectedResponseOutcome.Refuse ? favour_result : base_result;
            threat_list.DisposeContentsAndClear();
         }

         text.Append(Environment.NewLine);
         if (threat_result == ExpectedResponseOutcome.Accept) {
            text.Append(" - <indent=4em><pv>Will Accept</pv> if threatened</indent>");
         } else if (threat_result == ExpectedResponseOutcome.Refuse) {
            text.Append(" - <indent=4em><nv>Will Refuse</nv> if threatened</indent>");
         } else if (threat_result == ExpectedResponseOutcome.Uncertain) {
            text.Append(" - <indent=4em><v>May Accept</v> if threatened</indent>");
         }

         // Example: polite Uncertain, favour route unavailable and threats all Refuse gives
         // Uncertain. Only Refuse on all three routes gives Refuse.
         if (base_result == ExpectedResponseOutcome.Refuse && favour_result == ExpectedResponseOutcome.Refuse && threat_result == ExpectedResponseOutcome.Refuse) {
            return ExpectedResponseOutcome.Refuse;
         } else {
            return ExpectedResponseOutcome.Uncertain;
         }
      }

      /// <summary>
      /// Offers the player a decision on how to make the request, or sends it straight away when no
      /// decision is opened. potential_consequences holds the consequence built for each compatible
      /// threat, so they are disposed along with the lists at the end.
      /// </summary>
      public void Do(Character responder, Negotiable request, bool allowBacktrack) {
         using (var threat_list = NegotiationDom.Analyzer.GetThreats(Game.PlayerCharacter, responder))
         using (var request_consequence = NegotiableConsequence.Get(request))
         using (var potential_consequences = PooledList<NegotiableConsequence>.Get(threat_list.Count)) {
            // A decision is opened only when the request targets the player character and there is
            // more than a plain ask to choose from: a way to back out, a compatible threat, or a
            // request that can be made as a favour. Otherwise the plain request goes straight to
            // the responder.
            if (request.TargetCharacter == Game.PlayerCharacter && (allowBacktrack || AtLeastOneCompatibleThreat(request, threat_list) || request.IsFavourIfOutrightAccept)) {

               // The update carries the request and its consequence as parameters, and the choices
               // below take their parameters from it.
               EventUpdate decision_update = Game.Events.OpenUpdate("NegotiationDom.RequestOrThreatDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
               decision_update.SetLocation(responder.Location);
               decision_update.AddRelatedCharacter(responder);
               decision_update.SetParameter("Request", request);
               decision_update.SetParameter("RequestConsequence", request_consequence);
               request.ExtendRequestDecisionUpdate(decision_update);

               Decision decision = new Decision(Game.PlayerCharacter, null, null);
               if (allowBacktrack) AddDoNotRequestChoice(decision);
               // A request already in favour form is turned back into a plain one, so the ask
               // choice predicts and responds in plain form. The favour choice switches it again
               // only if that choice is picked.
               if (request.NegotiableType == NegotiableType.FavourRequest) {
                  request.FavourRequestToRequest();
               }
               AddAskChoice(responder, request, decision_update, decision);
               AddAskAsFavourChoice(responder, request, decision_update, decision);
               for (int i = 0; i < threat_list.Count; i++) {
                  if (request.IsCompatible(threat_list[i]) && threat_list[i].IsCompatible(request)) {
                     var this_threat = threat_list[i];
                     var this_threat_consequence = NegotiableConsequence.Get(threat_list[i]);
                     potential_consequences.Add(this_threat_consequence);
                     // Each threat choice gets its own action capturing this_threat. Picking it
                     // removes that threat from threat_list and answers the request as a demand
                     // backed by that threat.
                     AddThreatChoice(
                        responder,
                        request,
                        decision_update,
                        decision,
                        threat_list[i],
                        this_threat_consequence,
                        () => {
                           threat_list.Remove(this_threat);
                           NegotiationDom.RespondToDemand(Game.PlayerCharacter, responder, request, this_threat);
                        });
                  }
               }
               Game.Events.CloseAsDecision(decision_update, decision);
            } else {
               NegotiationDom.RespondToRequest(Game.PlayerCharacter, responder, request);
            }
            threat_list.DisposeContentsAndClear();
            potential_consequences.DisposeContentsAndClear();
         }
      }

      /// <summary>
      /// Public form that fetches the player's current threats against responder itself; the list
      /// is released when the using block ends.
      /// </summary>
      public bool AtLeastOneCompatibleThreat(Character responder, Negotiable request) {
         using (var threat_list = NegotiationDom.Analyzer.GetThreats(Game.PlayerCharacter, responder)) {
            // Ensure that the request is actually compatible.
            return AtLeastOneCompatibleThreat(request, threat_list);
         }
      }

      /// <summary>
      /// Returns true on the first threat compatible with the request in both directions; an empty
      /// list gives false.
      /// </summary>
      bool AtLeastOneCompatibleThreat(Negotiable request, IList<Negotiable> threatList) {
         for (int i = 0; i < threatList.Count; i++) {
            if (request.IsCompatible(threatList[i]) && threatList[i].IsCompatible(request)) return true;
         }
         return false;
      }

      /// <summary>
      /// Lets the player back out; the empty action means no request is made.
      /// </summary>
      void AddDoNotRequestChoice(Decision decision) {
         decision.AddChoice(new DecisionChoice(
            Game,
            "NegotiationDom.DoNotRequestChoice",
            () => { }));
      }

      /// <summary>
      /// Adds the polite ask, labelled by the same prediction as Predict's first line. Accept gives
      /// suffix .WillAccept, Refuse gives .WontAccept and anything else gives .MayAccept, e.g.
      /// NegotiationDom.AskChoice.WontAccept. The moral outcomes shown are those of the player's
      /// accept acts for the request.
      /// </summary>
      void AddAskChoice(Character responder, Negotiable request, EventUpdate update, Decision decision) {
         using (var act_list = PooledList<MoralAct>.Get(32)) {
            request.AppendAcceptMoralActs(Game.PlayerCharacter, act_list);

            var prediction = NegotiationDom.Analyzer.PredictResponse(Game.PlayerCharacter, responder, request, 50, false);
            string key_append;
            if (prediction == ExpectedResponseOutcome.Accept) {
               key_append = ".WillAccept";
            } else if (prediction == ExpectedResponseOutcome.Refuse) {
               key_append = ".WontAccept";
            } else {
               key_append = ".MayAccept";
            }

            decision.AddChoice(new DecisionChoice(
               Game,
               "NegotiationDom.AskChoice" + key_append,
               () => NegotiationDom.RespondToRequest(Game.PlayerCharacter, responder, request),
               new DecisionChoice.Config { ParameterDictionary = update.GetParameterDictionary(), MoralActOutcomeList = MoralityDom.GetOutcomes(act_list) }));
         }
      }

      /// <summary>
      /// Uses the same favour gate as Predict but without the type check, since Do has already made
      /// the request plain. Accept moral acts are gathered while the request is plain. The
      /// prediction runs in favour form and the request is restored at once, so the threat choices
      /// added later see a plain request.
      /// </summary>
      void AddAskAsFavourChoice(Character responder, Negotiable request, EventUpdate update, Decision decision) {
         if (request.IsFavourIfOutrightAccept
         && MoralityDom.GetStrengthOfFavoursThatCanBeCalledInBy(Game.PlayerCharacter, responder) >= request.FavourStrength) {
            using (var act_list = PooledList<MoralAct>.Get(32)) {
               request.AppendAcceptMoralActs(Game.PlayerCharacter, act_list);

               request.RequestToFavourRequest();
               var prediction = NegotiationDom.Analyzer.PredictResponse(Game.PlayerCharacter, responder, request, 50, false);
               request.FavourRequestToRequest();

               string key_append;
               if (prediction == ExpectedResponseOutcome.Accept) {
                  key_append = ".WillAccept";
               } else if (prediction == ExpectedResponseOutcome.Refuse) {
                  key_append = ".WontAccept";
               } else {
                  key_append = ".MayAccept";
               }

               decision.AddChoice(new DecisionChoice(
                  Game,
                  "NegotiationDom.FavourRequestChoice" + key_append,
                  () => {
                     // The conversion is repeated here because the request was restored after
                     // predicting; picking this choice answers the request in favour form.
                     request.RequestToFavourRequest();
                     NegotiationDom.RespondToRequest(Game.PlayerCharacter, responder, request);
                  },
                  new DecisionChoice.Config { ParameterDictionary = update.GetParameterDictionary(), MoralActOutcomeList = MoralityDom.GetOutcomes(act_list) }));
            }
         }
      }

      /// <summary>
      /// Labels the threat choice by weighing two totals. Refusing costs the request's refuse value
      /// plus the values of making and of carrying out the threat; accepting adds only the value of
      /// making it. The player's values on each side are scaled by the analyzer's relationship
      /// multiplier and added to the responder's. E.g. responder refuse 10, player refuse 4 and
      /// multiplier 0.5 give a refuse total of 12; responder accept 6 and player accept 8 give an
      /// accept total of 10.
      /// </summary>
      void AddThreatChoice(Character responder, Negotiable request, EventUpdate update, Decision decision, Negotiable threat, NegotiableConsequence threatConsequence, System.Action action) {
         var player_refuse_value = request.GetRefuseValue(Game.PlayerCharacter) + threat.GetMakeThreatValue(Game.PlayerCharacter) + threat.GetDoThreatValue(Game.PlayerCharacter);
         var responder_refuse_value = request.GetRefuseValue(responder) + threat.GetMakeThreatValue(responder) + threat.GetDoThreatValue(responder);
         var player_rel_multiplier = NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, Game.PlayerCharacter);
         var responder_total_refuse_value = responder_refuse_value + player_refuse_value * player_rel_multiplier;

         var player_accept_value = request.GetAcceptValue(Game.PlayerCharacter) + threat.GetMakeThreatValue(Game.PlayerCharacter);
         var responder_accept_value = request.GetAcceptValue(responder) + threat.GetMakeThreatValue(responder) + player_accept_value * player_rel_multiplier;

         var prediction = PlayerResponse.GetExpectedResponseOutcome(responder_accept_value, responder_total_refuse_value);
         string key_append;
         if (prediction == ExpectedResponseOutcome.Accept) {
            key_append = ".WillAccept";
         } else if (prediction == ExpectedResponseOutcome.Refuse) {
            key_append = ".WontAccept";
         } else {
            key_append = ".MayAccept";
         }

         // The moral outcomes for this choice cover both accepting the request and making the
         // threat.
         using (var act_list = PooledList<MoralAct>.Get(32)) {
            request.AppendAcceptMoralActs(Game.PlayerCharacter, act_list);
            threat.AppendMakeThreatMoralActs(Game.PlayerCharacter, act_list);

            // Threat and ThreatConsequence are added to a new copy of the update's parameters, so
            // the dictionary the ask choices read does not gain them.
            decision.AddChoice(new DecisionChoice(
               Game,
               "NegotiationDom.ThreatChoice" + key_append,
               action,
               new DecisionChoice.Config {
                  ParameterDictionary = new Dictionary<string, object>(update.GetParameterDictionary())
                     .ChainAdd("ThreatConsequence", threatConsequence)
                     .ChainAdd("Threat", threat),
                  MoralActOutcomeList = MoralityDom.GetOutcomes(act_list)
               }));
         }
      }

      /// <summary>
      /// Repeats AddThreatChoice's calculation for Predict; the two must stay matched so the
      /// forecast line and the choice label agree.
      /// </summary>
      ExpectedResponseOutcome PredictThreat(Character responder, Negotiable request, Negotiable threat) {
         var player_refuse_value = request.GetRefuseValue(Game.PlayerCharacter) + threat.GetMakeThreatValue(Game.PlayerCharacter) + threat.GetDoThreatValue(Game.PlayerCharacter);
         var responder_refuse_value = request.GetRefuseValue(responder) + threat.GetMakeThreatValue(responder) + threat.GetDoThreatValue(responder);
         var player_rel_multiplier = NegotiationDom.Analyzer.GetRelationshipMultiplier(responder, Game.PlayerCharacter);
         var responder_total_refuse_value = responder_refuse_value + player_refuse_value * player_rel_multiplier;

         var player_accept_value = request.GetAcceptValue(Game.PlayerCharacter) + threat.GetMakeThreatValue(Game.PlayerCharacter);
         var responder_accept_value = request.GetAcceptValue(responder) + threat.GetMakeThreatValue(responder) + player_accept_value * player_rel_multiplier;

         var prediction = PlayerResponse.GetExpectedResponseOutcome(responder_accept_value, responder_total_refuse_value);

         return prediction;
      }
   }
}
